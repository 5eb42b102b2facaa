/*
 * Writes an inventory CSV of all devices to exportlist.csv in the temp directory and answers with
 * only the suggested download name. After refreshing the devices, it appends a header and a master
 * row. Both come from conf\master.xml through their own stylesheets, and each is skipped if a file
 * is missing. It then appends one row per device, transformed from the device's own stored
 * document, in order of registration date. No counters or comparisons are computed, and devices
 * are processed one at a time.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Xml.XPath;
using System.Xml.Xsl;
using jp.co.belnoria.ios;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.master;
using jp.co.belnoria.impl.ios.device;
using jp.co.belnoria.impl.ios.util;
using jp.co.belnoria.impl.ios.master;
using Util;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;

namespace jp.co.belnoria.impl.ios {
    [Module(Name = "ExportInventory")]
    public class ExportInventory : HttpAction, IExportAction {
        /// <summary>
        /// Path of the last written CSV. It shares its file name with ExportAllOne, so either
        /// export replaces the other's file.
        /// </summary>
        private string _path;
        public string FileName { get { return _path; } }

        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response) {
            DateTime dt = DateTime.Now;
            string dtfilename = dt.ToString("_yyyyMMdd_HHmmss");
            // ファイル格納ディレクトリ
            string tempPath = FileUtil.GetTempPath();
            Directory.CreateDirectory(tempPath);
            response.ContentType = "application/x-iosinspector-filename";

            var fm = MasterManagerFactory.newFactory(null);
            var mm = fm.newManager();
            var master = mm.Current;

            DeviceManagerFactory fact = DeviceManagerFactory.newFactory(null);
            IDeviceManager dm = fact.newManager();
            dm.UpdateAll(false);


            StringBuilder sb = new StringBuilder();

            #region マスター部分作成


            string configXmlpath = @".\conf\master.xml";
            string xsltpath = @".\xslt\CSV_InventoryHeader.xslt";

            if (File.Exists(configXmlpath) && File.Exists(xsltpath)) {

                var masterParams = new Dictionary<string, object>();
                masterParams.Add("outputdate", dt.ToString("F"));
                string mHeaderBody = Util.XML.XslTransformToString(configXmlpath, xsltpath, masterParams);
                sb.Append(mHeaderBody);
            }


            // Both master-section transforms read the same conf\master.xml; only the stylesheet
            // changes.
            xsltpath = @".\xslt\CSV_InventoryMaster.xslt";

            if (File.Exists(configXmlpath) && File.Exists(xsltpath)) {
           
                var masterParams = new Dictionary<string, object>();
                masterParams.Add("outputdate", dt.ToString("F"));
                string mHeaderBody = Util.XML.XslTransformToString(configXmlpath, xsltpath, masterParams);
                sb.AppendLine(mHeaderBody);
            }



            #endregion マスター部分作成

            xsltpath = @".\xslt\CSV_Inventory.xslt";



            // ここからは従来と同様、ファイルを軸に処理を行う
            foreach (var dev in dm.List().OrderBy(n => n.Registered)) {
                // The input is the stored device document, not a comparison result. The stream is
                // closed only after its row has been appended.
                Stream st = dev.OpenStream();
                var param = new Dictionary<string, object>();
                param.Add("outputdate", dt.ToString("F"));
                param.Add("mastername", master.Name);
                param.Add("devicename", dev.Name);
                param.Add("modified", master.Modified.ToString("F"));
                param.Add("created", dev.Registered.ToString("F"));
                param.Add("count", dev.UnMatchCount);

                string result = Util.XML.XslTransformToString(st, xsltpath, param);
                sb.AppendLine(result);
                st.Close();
            }

            _path = Path.Combine(tempPath, "exportlist.csv");

            File.WriteAllText(_path, sb.ToString(), Encoding.UTF8);
            response.ContentEncoding = Encoding.UTF8;

            // Only this name, as UTF-8 bytes, goes into the response body; the CSV content is not
            // sent here.
            string filename = "インベントリ一覧" + dtfilename + ".csv";
            using (MemoryStream stream = new MemoryStream()) {
                byte[] filebuffer = Encoding.UTF8.GetBytes(filename);
                stream.Write(filebuffer, 0, filebuffer.Length);
                stream.Position = 0;
                stream.CopyTo(response.OutputStream);
                stream.Close();
            }
        }
    }
}
