/*
 * Two tag helpers that return HTML for page templates. TopMenu fills four placeholders in its
 * template and disables the middle two when no current master exists. DeviceDiff looks up the
 * device selected on the previous screen and runs Compare on its document. It returns the result
 * as raw XML, or as transformed HTML when the stylesheet exists.
 */
using System.Dynamic;
using System.IO;
using System.Net.NetworkInformation;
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

namespace jp.co.belnoria.impl.ios.view.tag {
    [Module(Name = "TopMenu")]
    public class TopMenuHelper : ITagHelper {
        object ITagHelper.Process(object obj) {
            string html = "";

            //マスター情報取得
            var mf = MasterManagerFactory.newFactory(null);
            var mm = mf.newManager();
            
            // リソース
            html = File.ReadAllText(@".\htdocs\helper\TopMenu.html");

            if (mm.Current.Exists) {
                html = string.Format(html, "", "", "", "");
            } else {
                
                
                // With no master, placeholders {1} and {2} receive "disabled"; {0} and {3} stay
                // empty in both cases.
                html = string.Format(html, "", "disabled", "disabled", "");

            }

            return html;
        }
    }

    [Module(Name = "DeviceDiff")]
    public class DeviceDiffHelper : ITagHelper {
        public object Process(object obj) {
            string html = ""; 
            var request = (RequestParser)obj;
            // 画面間のプロパティ引継ぎ
            string uuid = request.GetParameter("SelectedDevice");

            DeviceManagerFactory fact = DeviceManagerFactory.newFactory(null);
            IDeviceManager dm = fact.newManager();
            dm.UpdateAll(false);
            var info = dm.Get(uuid);

            MemoryStream msst;
            using (Stream st = info.OpenStream()) {
                
                msst = DiffManager.Compare(st);
                msst.Position = 0;
                StreamReader rdr = new StreamReader(msst);
                html = rdr.ReadToEnd();

                // Rewound after ReadToEnd so the same stream can feed the XSLT below. The reader
                // is not disposed, which keeps msst open.
                msst.Position = 0;


                st.Close();
            }


            // XSLを通す。
            File.WriteAllText("difftest.xml", html);
            string xslpath = @".\xslt\devicediffhelper.xsl";
            if(File.Exists(xslpath)) {
                // If the stylesheet is missing, the raw comparison XML read earlier is returned
                // instead.
                html = Util.XML.XslTransformToString(msst, xslpath, null);
            }

            msst.Close();

            


            return html;



        }
    }
}
