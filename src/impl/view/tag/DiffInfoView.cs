/*
 * Builds an HTML table that compares the selected device with the current master: device name and
 * registration time, master name and modification time, and the device's count of unmatched items.
 */
using System.Text;
using jp.co.belnoria.ios.view.semantic;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.master;

namespace jp.co.belnoria.impl.ios.view.tag {
	using jp.co.belnoria.ws;
	using jp.co.belnoria.ws.view.tag;

	[Module(Name = "DiffInfo")]
	public class DiffInfoHelper : ITagHelper {
		#region ITagHelper メンバ

		object ITagHelper.Process(object obj) {
			// obj should be the request; for any other object, as yields null.
			RequestParser request = obj as RequestParser;

			string sDevice = request.GetParameter("SelectedDevice");

			DeviceManagerFactory dfactory = DeviceManagerFactory.newFactory(null);
			IDeviceManager dmanager = dfactory.newManager();
			dmanager.UpdateAll(false);
			// The device is looked up by the SelectedDevice parameter after UpdateAll.
			IDeviceInfo dinfo = dmanager.Get(sDevice);

                        MasterManagerFactory mfactory
                                = MasterManagerFactory.newFactory(null);
                        IMasterManager mmanager = mfactory.newManager();
                        IMasterInfo minfo = mmanager.Current;


			StringBuilder buffer = new StringBuilder();
			// Times use the F pattern, the full date and long time of the current culture.
			buffer.AppendFormat(
"<table class=\"console\">\r\n" +
"<tr>\r\n" +
"<th width=\"100px\">デバイス名 / 取得日時</th><td width=\"100px\">{0} / {1}</td>\r\n" +
"</tr><tr>\r\n" +
"<th>マスター設定デバイス名 / 最終更新日時</th><td>{2} / {3}</td>\r\n" +
"</tr><tr>\r\n" +
"<th>差異がある項目数</th><td>{4}</td>\r\n" +
"</tr></table>",
						  dinfo.Name, dinfo.Registered.ToString("F"),
						  minfo.Name, minfo.Modified.ToString("F"),
						  dinfo.UnMatchCount);

			return buffer.ToString();
		}

		#endregion
	}
}
