/*
 * Handles the CheckAllDevs request by reading an optional enablelist parameter and running a check
 * over every device, either with the checker's current list or without one. Nothing is written to
 * the response.
 */
using System.Linq;
using System.Net;
using System.Security.Principal;

using jp.co.belnoria.ios.check;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.master;

using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios
{
    [Module      (Name="CheckAllDevs")]
    public class CheckAllDevsAction : HttpAction
    {
#region HttpAction (継承)
        void HttpAction.Proceed( RequestParser request, IPrincipal user, HttpListenerResponse response )
        {
            var mf = MasterManagerFactory.newFactory();
            var mm = mf.newManager();
            // Without a current master nothing is checked and the response is left empty.
            if( mm.Current == null )
            {
                return;
            }
            bool enablelist = false;
            var param = request.Parameter;
            // Only the first enablelist entry counts. A value that bool.TryParse rejects, such as
            // "yes" or "1", leaves enablelist false, so the disabled path runs.
            if( param.Any( n => n.Key == "enablelist" ) )
            {
                var val = param.First( (n) => n.Key == "enablelist" ).Value;
                bool.TryParse( val, out enablelist );
            }
            var df = DeviceManagerFactory.newFactory();
            var dm = df.newManager();
            var cf = CheckerManagerFactory.newFactory();
            var cm = cf.newChecker();
            // When enabled, the checker's current list is passed to CheckAll and the checker is
            // saved afterwards. When disabled, CheckAll gets null and nothing is saved.
            if( enablelist )
            {
                cm.Enable();
                dm.CheckAll( cm.Current );
                cm.Save();
            }
            else
            {
                cm.Disable();
                dm.CheckAll( null );
            }
        }
#endregion

    }
}
