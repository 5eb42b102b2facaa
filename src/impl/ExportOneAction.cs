/*
 * Exports one device's comparison against the master as a UTF-8 CSV file in the temp folder, then
 * answers the request with only that file's name. It refreshes the device list and opens the data
 * of the device named by the SelectedDevice parameter. That data goes through the diff transform,
 * and the result, together with master and device metadata, is fed into a CSV stylesheet. The
 * written path is kept in FileName so a caller holding this object as an IExportAction can read it
 * after Proceed returns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Security.Principal;
using System.Net;
using System.IO;
using jp.co.belnoria.ws;
using jp.co.belnoria.ws.controller;
using jp.co.belnoria.ws.io;
using Util;
using jp.co.belnoria.ios.diff;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ios.master;

namespace jp.co.belnoria.impl.ios
{
    [Module(Name = "ExportOne")]
    public class ExportOneAction : HttpAction, IExportAction
    {

        public void Proceed(RequestParser request, IPrincipal user, HttpListenerResponse response)
        {

            DateTime now = DateTime.Now;
            // The leading underscore lets the stamp be appended straight to the device name, e.g.
            // device "Phone" gives "Phone_<date>_<time>.csv".
            string timestamp = now.ToString("_yyyyMMdd_HHmmss");
            string path = FileUtil.GetTempPath();
            Directory.CreateDirectory(path);

            response.ContentType = "application/x-iosinspector-filename";

            MasterManagerFactory f = MasterManagerFactory.newFactory(null);
            IMasterManager masterm = f.newManager();
            IMasterInfo master = masterm.Current;

            DeviceManagerFactory df = DeviceManagerFactory.newFactory(null);
            IDeviceManager dm = df.newManager();
            // With force false, the default device manager reloads only devices its file watcher
            // has flagged before the lookup below.
            dm.UpdateAll(false);

            string uuid = request.GetParameter("SelectedDevice");
            
            IDeviceInfo device = dm.Get(uuid);
            MemoryStream difffile;
            using (Stream stm = device.OpenStream())
            {
                difffile = DiffManager.Compare(stm);
            }
            // Rewinds the diff stream so the stylesheet reads it from the start.
            difffile.Position = 0;
            Dictionary<string, object> param = new Dictionary<string, object>();
            param.Add("outputdate", now.ToString("F"));
            param.Add("mastername", master.Name);
            param.Add("devicename", device.Name);
            param.Add("modified", master.Modified.ToString("F"));
            param.Add("created", device.Registered.ToString("F"));
            param.Add("count", device.UnMatchCount);
            string csv = XML.XslTransformToString(difffile, @".\xslt\deviceCSV.xslt", param);
            
            difffile.Close();

            string fileName = path + @"\" + device.Name + timestamp + ".csv";
            File.WriteAllText(fileName, csv, Encoding.UTF8);
            this._path = fileName;
            response.ContentEncoding = UTF8Encoding.UTF8;
            // The client receives only the bare file name under a custom content type, not the CSV
            // content.
            string responseString = device.Name + timestamp + ".csv";
            MemoryStream res = new MemoryStream();
            byte[] b = Encoding.UTF8.GetBytes(responseString);
            res.Write(b, 0, b.Length);
            res.Position = 0;
            res.CopyTo(response.OutputStream);
            res.Close();
           
        }

        private string _path;

        public string FileName
        {
            get
            {
                return _path;
            }
        }
    }
}
