/*
 * Launches iOSInspector.exe from the program directory as a child process without a window, and
 * returns without waiting for it.
 */
using System.Diagnostics;
using System.IO;
using Util;

namespace jp.co.belnoria.impl.ios {
	using jp.co.belnoria.ws;
	using jp.co.belnoria.ws.controller;

	[Module(Name = "StartInspector")]
	public class StartInspector : HttpAction {

		#region HttpAction メンバ

		void HttpAction.Proceed(RequestParser request, System.Security.Principal.IPrincipal user, System.Net.HttpListenerResponse response) {
			string dir = Application.GetProgramDirectory();
			string file = Path.Combine(dir, "iOSInspector.exe");
			// The working directory is the program directory, so relative paths in the started
			// program resolve there.
			ProcessStartInfo self = new ProcessStartInfo {
				FileName = file,
				WorkingDirectory = dir,
				UseShellExecute = false,
				CreateNoWindow = true,
			};
			Process.Start(self);
		}

		#endregion

	}
}
