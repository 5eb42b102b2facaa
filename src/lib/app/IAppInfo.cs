/*
 * Declares no members; IDeviceInfo.Apps returns its instances.
 */
namespace jp.co.belnoria.impl.ios.app
{
	public interface IAppInfo
	{
	}
}
