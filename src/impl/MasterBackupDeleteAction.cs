/*
 * Deletes one master backup, named by the request's name parameter, using the manager of the
 * plugin-selected master factory.
 */
using System.Linq;
using System.Net;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using System.Security.Principal;
using jp.co.belnoria.ios.master;

namespace jp.co.belnoria.impl.ios
{
    [Module(Name = "MasterBackupDelete")]
    public class MasterBackupDeleteAction : HttpAction
    {
        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {
            string targetName = "";
            targetName = request.Parameter.FirstOrDefault(n => n.Key == "name").Value;
            // A missing or empty name returns before any manager is created.
            if (string.IsNullOrEmpty(targetName))
            {
                return;
            }

            MasterManagerFactory f = MasterManagerFactory.newFactory(null);
            IMasterManager m = f.newManager();
            m.DeleteBackup(targetName);
        }
    }
}
