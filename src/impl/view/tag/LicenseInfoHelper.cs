/*
 * Fills the LicenseInfo HTML template with licence figures: the expiry date, days remaining,
 * allowed devices, devices counted and remaining allowance.
 */
using System;
using System.Dynamic;
using System.IO;
using System.Net.NetworkInformation;
using System.Text;
using System.Xml.XPath;
using System.Xml.Xsl;
using jp.co.belnoria.ios.component;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.logging;
using jp.co.belnoria.ios.master;
using jp.co.belnoria.impl.ios.device;
using jp.co.belnoria.impl.ios.util;
using jp.co.belnoria.ios.util;
using Util;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.view.tag;
using jp.co.belnoria.ios.diff;
using System.Diagnostics;
using jp.co.belnoria.impl.ios.license;

namespace jp.co.belnoria.impl.ios.view.tag {
    [Module(Name = "LicenseInfo")]
    public class LicenseInfoHelper : ITagHelper {
        object ITagHelper.Process(object obj) {
            LicenseReader lr = new LicenseReader();
            lr.Initialize();
            var exp = lr.Expire;
            int num = lr.NumberOfDevices;

            var df = DeviceManagerFactory.newFactory(null);
            var dm = df.newManager();
            dm.UpdateAll(false);
            int totnum = lr.TotalNumberOfDevices;

            // リソース
            string html = File.ReadAllText(@".\htdocs\helper\LicenseInfo.html");

            // 今日の日付との差分を取得する

            StringBuilder sb = new StringBuilder();

            // Year 9999 marks no expiry and a device limit of 0 marks no limit. For example, a
            // limit of 10 with 7 counted shows 3, and expiry five days after today shows 5日.
            sb.AppendFormat(
                html,

                exp.Year != 9999 ? exp.Date.ToString("D") : "無期限",
                exp.Year != 9999 ? string.Format("{0}日", (int)(exp.Date - DateTime.Now.Date).TotalDays) : "-",
                num != 0 ? num.ToString() : "無制限",
                totnum,
                num != 0 ? (num - totnum).ToString() : "-");

            return sb.ToString();
        }
    }
}
