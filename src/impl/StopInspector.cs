/*
 * Stops the inspector by running taskkill by image name, first for iOSInspector.exe and then for
 * plutil.exe, with /T so their child processes end too.
 */
using System.Diagnostics;

namespace jp.co.belnoria.impl.ios {
	using jp.co.belnoria.ws;
	using jp.co.belnoria.ws.controller;

	[Module(Name = "StopInspector")]
	public class StopInspector : HttpAction {

		#region HttpAction メンバ

		void HttpAction.Proceed(RequestParser request, System.Security.Principal.IPrincipal user, System.Net.HttpListenerResponse response) {
			ProcessStartInfo self = new ProcessStartInfo();

			self.FileName = "taskkill.exe";
			self.CreateNoWindow = true;
			self.UseShellExecute = false;
			self.Arguments = @"/IM iOSInspector.exe /T";
			Process.Start(self);

			// The same start info is reused and only the arguments change, and neither call is
			// waited on.
			self.Arguments = @"/IM plutil.exe /T";
			Process.Start(self);
		}

		#endregion

	}
}
