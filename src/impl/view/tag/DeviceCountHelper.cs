/*
 * Tag helper that calls UpdateAll(false) and returns the device count with current-culture group
 * separators, e.g. 1234 gives "1,234" where commas group digits.
 */
using System.Web;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.ws.view;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.diff;
using jp.co.belnoria.ios.Validation;

namespace jp.co.belnoria.impl.ios.view.tag
{
    [Module( Name="DeviceCount" )]
    public class DeviceCountHelper : ITagHelper
    {
	    object ITagHelper.Process( object obj )
        {
			var f = DeviceManagerFactory.newFactory();
		    var m = f.newManager();
		    m.UpdateAll( false );
		    return m.CountDevice().ToString("#,0");
        }
    }
}
