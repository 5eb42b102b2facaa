/*
 * Finds checker-manager factories through PluginManager and returns one by name.
 * DefaultCheckerManagerFactory, marked as module "Default", builds a DefaultCheckerManager.
 */
using jp.co.belnoria.ws;

namespace jp.co.belnoria.ios.check
{
    public abstract class CheckerManagerFactory
    {
        protected CheckerManagerFactory()
        {
        }

        public abstract ICheckerManager newChecker();

        public static CheckerManagerFactory newFactory(string name = null)
        {
            // Plugins are searched on every call, before the instance is looked up by name.
            PluginManager<CheckerManagerFactory>.FindPlugins(false);
            return PluginManager<CheckerManagerFactory>.GetInstance(name);
        }
    }

    [Module(Name = "Default")]
    public class DefaultCheckerManagerFactory : CheckerManagerFactory
    {
        public override ICheckerManager newChecker()
        {
            return new DefaultCheckerManager();
        }
    }
}
