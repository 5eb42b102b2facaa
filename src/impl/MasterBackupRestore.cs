/*
 * Restores the master from the backup named by the request's name parameter. A request without a
 * non-empty name returns at once. The result of Restore is not written to the response.
 */
using System.Linq;
using System.Net;
using System.Security.Principal;
using jp.co.belnoria.ios;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.impl.ios.device;
using jp.co.belnoria.ios.master;
using jp.co.belnoria.impl.ios.master;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws;
using jp.co.belnoria.impl.ios.app;
using Util;

namespace jp.co.belnoria.impl.ios {
    [Module(Name = "MasterBackupRestore")]
    public class MasterBackupRestoreAction : HttpAction {

        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response) {

            string targetMasterName = "";

            var pars = request.Parameter;
            targetMasterName = pars.FirstOrDefault(
                n => n.Key == "name").Value;

            // A missing or empty name ends the action with no content type or body set.
            if (string.IsNullOrEmpty(targetMasterName)) {
                return;
            }

            var fact = MasterManagerFactory.newFactory(null);
            var mm = fact.newManager();
            mm.Restore(targetMasterName);

        }
    }
}
