/*
 * Handles a backup request: it reads the project name from the "name" parameter and, when a
 * current master exists, asks the master manager to back it up under that name.
 */
using jp.co.belnoria.ios.master;
using System.Linq;

namespace jp.co.belnoria.impl.ios {
	using jp.co.belnoria.ws;
	using jp.co.belnoria.ws.controller;

	[Module(Name = "MasterBackup")]
	public class MasterBackupAction : HttpAction {

		void HttpAction.Proceed(RequestParser request, System.Security.Principal.IPrincipal user, System.Net.HttpListenerResponse response) {

			string projectName = "";
			projectName = request.Parameter.FirstOrDefault(n => n.Key == "name").Value;
			// An empty name ends the request and nothing is backed up.
			if (string.IsNullOrEmpty(projectName)) {
				return;
			}

			MasterManagerFactory factory = MasterManagerFactory.newFactory(null);
			IMasterManager manager = factory.newManager();
			if (manager.Current == null) {
				// With no current master, the response carries only this content type as the
				// signal.
				response.ContentType = "application/x-inspector-nomaster";
				return;
			}
			manager.Backup(projectName);
		}
	}
}
