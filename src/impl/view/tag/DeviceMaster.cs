/*
 * Renders the device and master status panel: it loads device, master and checker state, then
 * fills the DeviceMaster.html template, read relative to the working directory, with seven values
 * through string.Format.
 */
using System;
using System.IO;
using System.Text;
using System.Xml.XPath;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.master;
using jp.co.belnoria.ios.check;

namespace jp.co.belnoria.impl.ios.view.tag {
	using jp.co.belnoria.ws;
	using jp.co.belnoria.ws.view.tag;

	[Module(Name = "DeviceMaster")]
	public class DeviceMasterHelper : ITagHelper {
        #region ITagHelper メンバ

        object ITagHelper.Process(object obj) {
			DeviceManagerFactory df = DeviceManagerFactory.newFactory(null);
			IDeviceManager d = df.newManager();
			d.UpdateAll(false);

			MasterManagerFactory mf = MasterManagerFactory.newFactory(null);
			IMasterManager m = mf.newManager();

			CheckerManagerFactory cf = CheckerManagerFactory.newFactory(null);
			ICheckerManager c = cf.newChecker();
			c.Load();

			StringBuilder SB = new StringBuilder();
			string html = File.ReadAllText(@".\htdocs\helper\DeviceMaster.html");

			// Placeholders {0} to {6} hold the script, last collation, device count,
			// checked/total, unmatched count, NG count and checkbox state; a LastCollation of
			// MinValue shows - or nothing.
			SB.AppendFormat(html,
				m.Current.Exists  ? "checkDev(true)" : "alert('マスター設定デバイスが登録されていません。\\r\\n登録後、突合を実行して下さい。');",
				d.LastCollation == DateTime.MinValue ? "-" : d.LastCollation.ToString("F"),
				d.CountDevice(),
				c.Exists ? string.Format("{0}/{1}", c.Current.CheckedCount, c.Current.Count) : "-",
				d.LastCollation == DateTime.MinValue ? "" : d.CountUnmatchDevice() + "台",
				c.Exists ? c.Current.NGCount + "台" : "",
				c.Exists ? "checked" : "disabled");

			return SB.ToString();
		}
		#endregion
	}
}
