/*
 * Returns a device-manager factory found by PluginManager under the given name; subclasses build
 * the IDeviceManager in newManager.
 */
using jp.co.belnoria.ws;

namespace jp.co.belnoria.ios.device
{
    public abstract class DeviceManagerFactory
    {
        protected DeviceManagerFactory()
        {
        }

        public abstract IDeviceManager newManager();

        public static DeviceManagerFactory newFactory(string name = null)
        {
            PluginManager<DeviceManagerFactory>.FindPlugins(false);
            return PluginManager<DeviceManagerFactory>.GetInstance(name);
        }
    }
}
