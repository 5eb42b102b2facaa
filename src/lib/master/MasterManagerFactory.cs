/*
 * Abstract factory for master managers: newFactory runs a plugin scan, then returns the factory
 * that PluginManager holds for the given name, which every caller shown passes as null.
 */
using jp.co.belnoria.ws;
using jp.co.belnoria.impl.ios.master;

namespace jp.co.belnoria.ios.master
{
    public abstract class MasterManagerFactory
    {
        protected MasterManagerFactory()
        {
        }

        public abstract IMasterManager newManager();

        public static MasterManagerFactory newFactory(string name = null)
        {
            PluginManager<MasterManagerFactory>.FindPlugins(false);
            return PluginManager<MasterManagerFactory>.GetInstance(name);
        }
    }

    
}
