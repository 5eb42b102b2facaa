/*
 * Backs up the current master setting through the manager of the plugin-selected master factory,
 * under a fixed label. When no master is current it does nothing, and it never writes a response
 * body.
 */
using System.Net;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using System.Security.Principal;
using jp.co.belnoria.ios.master;

namespace jp.co.belnoria.impl.ios
{
    [Module(Name = "Backup")]
    public class BackupAction : HttpAction
    {
        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {

            MasterManagerFactory f = MasterManagerFactory.newFactory(null);
            IMasterManager masterm = f.newManager();
            if (masterm.Current != null)
                masterm.Backup("test");
        }
    }
}
