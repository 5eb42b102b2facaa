/*
 * Builds one CSV of every registered device and sends back only the suggested download name. It
 * refreshes the devices, then reads counter definitions (a name and an XPath) from
 * conf\varCount.xml. Each XPath is evaluated against every device document in parallel and against
 * the master, and the largest value per counter is kept. Those maxima become XSLT parameters for
 * the optional header and master rows and for each device row. Each device row is rendered from
 * that device's Compare output. The rows are sorted by registration date, appended after the
 * header, and written to exportlist.csv in the temp directory, whose path FileName exposes.
 */
using System;
using System.Collections;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Principal;
using System.Text;
using System.Xml;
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
using jp.co.belnoria.ios.diff;
using System.Threading.Tasks;
using System.Collections.Concurrent;
using jp.co.belnoria.impl.ios.diff;
using System.Collections.Generic;
using jp.co.belnoria.ios.device.check;

namespace jp.co.belnoria.impl.ios {
    [Module(Name = "ExportAllOne")]
    public class ExportAllOneAction : HttpAction, IExportAction {
        /// <summary>
        /// Full path of the written CSV. It stays null until Proceed has finished writing, and each
        /// call overwrites it.
        /// </summary>
        private string _path;
        public string FileName { get { return _path; } }


        /// <summary>
        /// within HttpAction
        /// </summary>
        void HttpAction.Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response) {
			// 日付
            DateTime dt = DateTime.Now;
			// Suffix of an underscore, the date and the time to the second, appended to the
			// download name at the end.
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
            // Called once before the three Parallel.ForEach passes below, each of which enumerates
            // dm.List() again.
            dm.UpdateAll(false);

            StringBuilder sb = new StringBuilder();


            string configXmlpath;
            string xsltpath;

            #region カウンター
            // Maps a counter's CSV name to the XPath that yields its value. Add throws if the
            // config repeats a Name.
            Dictionary<string, string> CounterXpaths = new Dictionary<string, string>(); 

            // /conf/varCount.xmlからカウンタのキーとXPath式をdictionaryに詰める
            configXmlpath = @".\conf\varCount.xml";
            XmlDocument countConfDoc = new XmlDocument();
            countConfDoc.Load(configXmlpath);
            XmlNodeList countNodeList = countConfDoc.SelectNodes("/Count/Item");
            for (int i = 0; i < countNodeList.Count; i++ ) {
                var node = countNodeList[i];
                XmlNode xnd = node.SelectSingleNode("Name");
                // FirstChild is the element's text node, so an empty Name or XPath element makes
                // FirstChild null and throws here.
                string nameInCsv = xnd.FirstChild.Value;
                xnd = node.SelectSingleNode("XPath");
                string nameInXml = xnd.FirstChild.Value;

                CounterXpaths.Add(nameInCsv, nameInXml);
            }

            // 各カウンタ変数ごとに、最大値を取得する
            Dictionary<string, int> arrayCounter = new Dictionary<string,int>();

            // Each worker fills a private dictionary, so only the merge into the shared
            // arrayCounter needs the lock.
            Parallel.ForEach(dm.List(), dev =>
            {
                Dictionary<string, int> localCounter = new Dictionary<string, int>();

                // 対象のデバイス情報に対し、各々のカウンタごとのXPath式を実行し、カウンタ部分だけ取得する
                // 各スレッドにおける最大値のdictionaryができあがる
                foreach (var pair in CounterXpaths) {
                    // A new stream is opened per counter because each evaluation consumes one.
                    // With three counters, a device file is read three times.
                    using (Stream st = dev.OpenStream()) {
                        // The result is cast through double, so the XPath must return a number;
                        // for example, 2.9 becomes 2.
                        int i = (int)(double)Util.XML.XPathEvalute(st, pair.Value);
                        localCounter[pair.Key] = i;
                    }
                }


                // 上記の作成したスレッドごとのカウンタ最大値dictionaryから、
                // csv出力用カウンタ数値が設定されているarrayCounterのホルダと比較して値の大きい方で置き換える
                // 構造は同じである

                lock (((ICollection)arrayCounter).SyncRoot) {
                    foreach (var pair in localCounter) {
                        int i;
                        // The merge keeps the maximum. If one device yields 3 and another 5 for
                        // the same key, the result is 5 in either thread order.
                        if (arrayCounter.TryGetValue(pair.Key, out i)) {
                            if (i < pair.Value) {
                                arrayCounter[pair.Key] = pair.Value;
                            }

                        } else {
                            arrayCounter[pair.Key] = pair.Value;
                        }
                    }

                }
            });


            // マスター部分にあるカウンタデータを格納する
            foreach (var pair in CounterXpaths) {
                int i;
                using (var st = master.OpenStream()) {
                    // The master is evaluated with the same XPaths. For example, master 4 with
                    // devices at most 3 leaves the counter at 4.
                    i = (int)(double)Util.XML.XPathEvalute(st, pair.Value);
                }

                int mn;
                // ローカルの最大カウント数を格納したdictionaryでもうすでにキー値があった場合
                if (arrayCounter.TryGetValue(pair.Key, out mn)) {
                    if (mn < i) {
                        arrayCounter[pair.Key] = i;
                    }

                } else {
                    // Also reached when there are no devices, so every configured counter still
                    // gets a value.
                    arrayCounter[pair.Key] = i;
                }
            }

            #endregion カウンター
            



            #region ヘッダ部分作成

            configXmlpath = @".\conf\header.xml";
            xsltpath = @".\xslt\deviceCSV2Header.xslt";

            // The header is skipped silently if either file is missing. Append adds no line break,
            // so the master text follows the header output directly.
            if (File.Exists(configXmlpath) && File.Exists(xsltpath)) {

                var headerparams = new Dictionary<string, object>();
                // Counters share this dictionary with outputdate, so a counter named outputdate
                // makes Add throw; the same applies to the master and row parameters.
                headerparams.Add("outputdate", dt.ToString("F"));

                foreach (var pair in arrayCounter) {
                    headerparams.Add(pair.Key, pair.Value);
                }

                string hdrBody = Util.XML.XslTransformToString(configXmlpath, xsltpath, headerparams);
                sb.Append(hdrBody);

            }
            #endregion ヘッダ部分作成



            #region マスター部分作成


            configXmlpath = @".\conf\master.xml";
            xsltpath = @".\xslt\deviceCSV2Master.xslt";

            if (File.Exists(configXmlpath) && File.Exists(xsltpath)) {
                var masterParams = new Dictionary<string, object>();
                masterParams.Add("outputdate", dt.ToString("F"));
                foreach (var pair in arrayCounter) {
                    masterParams.Add(pair.Key, pair.Value);
                }
                string mHeaderBody = Util.XML.XslTransformToString(configXmlpath, xsltpath, masterParams);
                sb.AppendLine(mHeaderBody);
            }



            #endregion マスター部分作成


            // Init runs before the parallel CheckUnique pass, and that pass completes before any
            // device is compared below.
            UniqueChecker.Init();
            // unique属性のチェック
            Parallel.ForEach(dm.List(), dev => {
                dev.CheckUnique();
            });


            // ここからは従来と同様、ファイルを軸に処理を行う

            List<Tuple<DateTime, string>> csvResults = new List<Tuple<DateTime, string>>();
            // Guards csvResults, since List<T> is not synchronized for concurrent Add.
            object syncObject = new object();
            // .NET4からは並列処理ができる
            Parallel.ForEach(dm.List(), dev =>
            {
                MemoryStream msst;
                using (Stream st = dev.OpenStream()) {
                    // Compare's output is the document the row stylesheet renders. It is rewound
                    // to the start before the transform reads it.
                    msst = DiffManager.Compare(st);
                }
                msst.Position = 0;
                Dictionary<string, object> param = new Dictionary<string, object>();
                param.Add("outputdate", dt.ToString("F"));
                param.Add("mastername", master.Name);
                param.Add("devicename", dev.Name);
                param.Add("modified", master.Modified.ToString("F"));
                param.Add("created", dev.Registered.ToString("F"));
                param.Add("count", dev.UnMatchCount);
                foreach(var pair in arrayCounter) {
                    param.Add(pair.Key, pair.Value);
                }

                // 1行をxml->csvで出力させる
                string result = Util.XML.XslTransformToString(msst, @".\xslt\deviceCSV2.xslt", param);
                // Each row is paired with its registration date so that order can be restored
                // after the unordered parallel pass.
                var rp = new Tuple<DateTime, string>(dev.Registered, result);

                lock (syncObject) {
                    csvResults.Add(rp);
                }


                msst.Close();

            });

            // OrderBy is a stable sort, so devices with equal dates keep the order in which their
            // workers finished.
            foreach (var rp in csvResults.OrderBy(n => n.Item1)) {
                sb.AppendLine(rp.Item2);
            }

            // The fixed name means each export replaces the previous exportlist.csv;
            // ExportInventory writes the same name.
            _path = Path.Combine(tempPath, "exportlist.csv");

            // WriteAllText with Encoding.UTF8 writes a byte order mark before the text.
            File.WriteAllText(_path, sb.ToString(), Encoding.UTF8);
            response.ContentEncoding = Encoding.UTF8;

            string filename = "デバイス設定全件一覧" + dtfilename + ".csv";
            // The response body is only the UTF-8 bytes of the suggested file name, matching the
            // filename content type. The CSV itself is not sent.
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
