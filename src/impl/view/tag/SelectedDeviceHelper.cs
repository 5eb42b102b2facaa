/*
 * Returns the selected device as a query fragment of the form SelectedDevice=value.
 */
using System.Xml.XPath;
using System.Xml.Serialization;
using Util;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.view.semantic;
using jp.co.belnoria.xupnp.semantic;
using Util.Text;
using jp.co.belnoria.ios.master;


namespace jp.co.belnoria.impl.ios.view.tag {
	using jp.co.belnoria.ws;
	using jp.co.belnoria.ws.view.tag;

	[Module(Name = "SelectedDevice")]
	public class SelectedDeviceHelper : ITagHelper {
		#region ITagHelper Members

		object ITagHelper.Process(object obj) {
			RequestParser request = obj as RequestParser;

			string sDevice = request.GetParameter("SelectedDevice");
			// A missing parameter becomes an empty value, and EscapeDataString percent-encodes the
			// rest, so "a b" becomes a%20b.
			string ret = string.Format("SelectedDevice={0}", System.Uri.EscapeDataString(sDevice ?? ""));

			return ret;
		}

		#endregion
	}
}
