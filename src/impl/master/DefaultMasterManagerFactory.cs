/*
 * Registered as the Default plugin, this factory returns a new DefaultMasterManager on every
 * newManager call.
 */
using jp.co.belnoria.impl.ios.master;
using jp.co.belnoria.ios.master;

namespace jp.co.belnoria.impl.ios.master
{
    [jp.co.belnoria.ws.ModuleAttribute(Name = "Default")]
    public class DefaultMasterManagerFactory : MasterManagerFactory
    {
        public override IMasterManager newManager()
        {
            return new DefaultMasterManager();
        }
    }
}
