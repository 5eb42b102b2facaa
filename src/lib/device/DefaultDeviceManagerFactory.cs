/*
 * Factory registered under the name Default that creates a new DefaultDeviceManager on every
 * newManager call.
 */
using jp.co.belnoria.ath;
using jp.co.belnoria.ws;

namespace jp.co.belnoria.ios.device
{
    [Module(Name="Default")]
    public class DefaultDeviceManagerFactory : DeviceManagerFactory
    {
		public override IDeviceManager newManager()
		{
		    return new DefaultDeviceManager();
		}
    }
}
