// Stand-in for iOSInspector.exe, the collector that reads the connected iOS devices through iTunes.
// The "connected" devices are the device XML files in the folder that the setting DeviceFolder
// names (iOSInspector.exe.config, default "devices" beside the program). Each one is written to
// the data folder (devTANC's DeviceIO.DeviceDataFolder) as <UniqueDeviceID>.xml, with the
// collection time in Date; status.xml tells what it is doing. It goes on watching the folder (a
// file put there later is a device plugged in later) until its standard input gets text, or it
// is killed. The end of its input alone does not stop it.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Threading;
using System.Xml.Linq;

namespace jp.co.belnoria.stubs
{
    static class iOSInspector
    {
        static volatile bool stop;

        static void Main()
        {
            string source = Path.GetFullPath(ConfigurationManager.AppSettings["DeviceFolder"]);
            string data = Path.GetFullPath("data");
            string tmp = Path.Combine(data, "tmp");
            Directory.CreateDirectory(source);
            Directory.CreateDirectory(tmp);
            new Thread(() => { if (Console.In.Read() >= 0) stop = true; }) { IsBackground = true }.Start();

            var written = new Dictionary<string, DateTime>();
            while (!stop)
            {
                foreach (string file in Directory.GetFiles(source, "*.xml"))
                {
                    DateTime time = File.GetLastWriteTimeUtc(file), done;
                    if (written.TryGetValue(file, out done) && done == time)
                        continue;
                    Status("収集中", written.Count);
                    try
                    {
                        XDocument doc = XDocument.Load(file);
                        string id = (string)doc.Root.Element("UniqueDeviceID") ?? Path.GetFileNameWithoutExtension(file);
                        doc.Root.SetElementValue("UniqueDeviceID", id);
                        doc.Root.SetElementValue("Date", DateTime.Now.ToString("s"));
                        doc.Save(Path.Combine(tmp, id + ".xml"));
                        File.Delete(Path.Combine(data, id + ".xml"));
                        File.Move(Path.Combine(tmp, id + ".xml"), Path.Combine(data, id + ".xml"));
                        written[file] = time;
                    }
                    catch (Exception e)
                    {
                        Console.Error.WriteLine("{0}: {1}", file, e.Message);
                    }
                }
                Status("待機中", written.Count);
                Thread.Sleep(1000);
            }
            Status("停止", written.Count);
        }

        static void Status(string state, int count)
        {
            new XElement("Status",
                new XElement("State", state),
                new XElement("Count", count),
                new XElement("Date", DateTime.Now.ToString("s"))).Save("status.xml");
        }
    }
}
