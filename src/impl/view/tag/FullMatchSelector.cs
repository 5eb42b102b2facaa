/*
 * Renders the full-match selector by running FullMatchSelector.xslt over XML from the current
 * master when no device is selected, or from the selected device otherwise.
 */
using jp.co.belnoria.ios.view.semantic;
using System.IO;
using Util;


using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.master;

namespace jp.co.belnoria.impl.ios.view.tag
{
	using jp.co.belnoria.ws;
	using jp.co.belnoria.ws.view.tag;

	[Module(Name = "FullMatchSelector")]
	public class FullMatchSelectorHelper : ITagHelper
	{
		#region ITagHelper メンバ

		public object Process(object obj)
		{
			string ret = "";
			RequestParser request = obj as RequestParser;

			string sDevice = request.GetParameter("SelectedDevice");

			Stream stream;
			if(string.IsNullOrEmpty(sDevice))
			{
				MasterManagerFactory masterfactory
					= MasterManagerFactory.newFactory(null);
				IMasterManager mastermanager = masterfactory.newManager();

				stream = mastermanager.Current.OpenStream();
			}
			else
			{
				DeviceManagerFactory factory = DeviceManagerFactory.newFactory(null);
				IDeviceManager manager = factory.newManager();
				manager.UpdateAll(false);
				IDeviceInfo info = manager.Get(sDevice);

				stream = info.OpenStream();
			}

			string path = @".\xslt\FullMatchSelector.xslt";
			// A missing stylesheet yields an empty string; the path resolves against the process
			// working directory.
			if(File.Exists(path)) {
				ret = XML.XslTransformToString(stream, path, null);
			}

			// The source stream is closed whether or not the transform ran.
			stream.Close();

			return ret;
		}
		#endregion
	}
}
