/*
 * Runs the real program as a child mono process in its own temporary folder and drives it over
 * HTTP, as a browser and the collector would. The constructor copies the program files from the
 * test output folder, optionally adds a master file, then calls Start. Dispose kills the process
 * and deletes the folder. Get, Post and Export call page and action URLs. DeviceCount and Balls
 * read the rendered HTML with regular expressions. AddDevice drops a device file into the data
 * folder and polls through WaitFor until the home page counts it.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace devTANC.Tests
{
    // devTANC started as the README says (MONO_IOMAP=all mono devTANC.exe PORT) in a copy of its
    // program folder, on a free port of this machine.
    public sealed class TestProgram : IDisposable
    {
        /// <summary>
        /// CodeBase is a URI, and LocalPath turns it into a file system path.
        /// </summary>
        public static readonly string Bin = System.IO.Path.GetDirectoryName(new Uri(typeof(TestProgram).Assembly.CodeBase).LocalPath);
        private static readonly string[] Files = { "devTANC.exe", "DotNetZip.dll", "iOSInspector.exe", "iOSInspector.exe.config", "taskkill.exe", @"conf\default.xml", @"conf\header.xml", @"conf\varCount.xml" };
        private static readonly string[] Folders = { "htdocs", "xslt", "csv" };

        /// <summary>
        /// Hex digits with no dashes make a new folder name for every instance.
        /// </summary>
        public readonly string Dir = System.IO.Path.Combine(System.IO.Path.GetTempPath(), "devTANC-test-" + Guid.NewGuid().ToString("N"));
        public readonly int Port = FreePort();
        private Process _process;

        public TestProgram(string master = null)
        {
            // Cutting Bin and one separator leaves a relative name, so Bin/htdocs/a.css becomes
            // htdocs/a.css. Any path containing "cache" is skipped.
            var files = Folders.SelectMany(d => Directory.GetFiles(System.IO.Path.Combine(Bin, d), "*", SearchOption.AllDirectories))
                .Select(f => f.Substring(Bin.Length + 1)).Where(f => !f.Contains("cache")).Concat(Files);
            foreach (string file in files)
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path(file)));
                File.Copy(System.IO.Path.Combine(Bin, file.Replace('\\', '/')), Path(file));
            }
            // AddDevice writes into this folder before moving files into data.
            Directory.CreateDirectory(Path(@"data\tmp"));
            if (master != null)
                File.Copy(TestData(master), Path(@"conf\master.xml"));
            Start();
        }

        /// <summary>
        /// Port 0 lets the operating system pick an unused port. The listener stops again so the
        /// caller can bind that port.
        /// </summary>
        public static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public static string TestData(string name)
        {
            return System.IO.Path.Combine(Bin, "testdata", name);
        }

        public string Path(string relative)
        {
            // Backslashes are turned into slashes so names like conf\default.xml also work where
            // the backslash is not a separator.
            return System.IO.Path.Combine(Dir, relative.Replace('\\', '/'));
        }

        // starts the program and opens the home page, as the browser does
        public void Start()
        {
            var info = new ProcessStartInfo("mono", "devTANC.exe " + Port)
            {
                WorkingDirectory = Dir,
                UseShellExecute = false,
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
            };
            // The variable is set only in the child's environment.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            _process = Process.Start(info);
            // Blocks until the program writes its first output line, and only then requests the
            // home page.
            _process.StandardOutput.ReadLine();
            Get("html/home");
        }

        public void Stop()
        {
            _process.Kill();
            // Waiting for the exit lets Dispose delete the folder after the process has ended.
            _process.WaitForExit();
        }

        public void Dispose()
        {
            Stop();
            try { Directory.Delete(Dir, true); }
            catch (IOException) { }
        }

        public string Url(string path)
        {
            return string.Format("http://localhost:{0}/Default/{1}", Port, path);
        }

        public string Get(string path)
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                return client.DownloadString(Url(path));
            }
        }

        // the content type and the body that the action answers
        public Tuple<string, string> Post(string action, string form = "")
        {
            using (var client = new WebClient { Encoding = Encoding.UTF8 })
            {
                client.Headers[HttpRequestHeader.ContentType] = "application/x-www-form-urlencoded";
                string body = client.UploadString(Url("action/" + action), form);
                // Response headers are only filled in after UploadString returns.
                return Tuple.Create(client.ResponseHeaders[HttpResponseHeader.ContentType], body);
            }
        }

        // runs an export action and downloads its file as the page does
        public byte[] Export(string action, string form, out string name)
        {
            // The action's body is used as the file name passed to download.
            name = Post(action, form).Item2;
            using (var client = new WebClient())
            {
                return client.DownloadData(Url("download?name=" + Uri.EscapeDataString(name)));
            }
        }

        public int DeviceCount()
        {
            // If the line is missing, the group is empty and int.Parse throws FormatException,
            // which WaitFor does not catch.
            return int.Parse(Regex.Match(Get("html/home"), @"取得済みデバイス: (\d+) 台").Groups[1].Value);
        }

        // writes the device file into the data folder as the collector does, and waits until it is listed
        public void AddDevice(string file, Func<string, string> change = null)
        {
            string text = File.ReadAllText(TestData(file));
            // The change runs before the UUID is read, so altering UniqueDeviceID also renames the
            // file.
            text = change == null ? text : change(text);
            string uuid = Regex.Match(text, "<UniqueDeviceID>(.*)</UniqueDeviceID>").Groups[1].Value;
            // The count is read before the file is written, so the wait expects exactly one more
            // device.
            int count = DeviceCount();
            File.WriteAllText(Path(@"data\tmp\" + uuid + ".xml"), text);
            // Writing in tmp and then moving means the file appears in data already complete.
            File.Move(Path(@"data\tmp\" + uuid + ".xml"), Path(@"data\" + uuid + ".xml"));
            WaitFor(() => DeviceCount() == count + 1);
        }

        public static void WaitFor(Func<bool> condition)
        {
            // The condition is checked up to 101 times with 100 pauses of 200 ms, about 20
            // seconds, before TimeoutException.
            for (int i = 0; !Try(condition); i++)
            {
                if (i == 100)
                    throw new TimeoutException();
                Thread.Sleep(200);
            }
        }

        // a device file read while the collector writes it fails that one request
        private static bool Try(Func<bool> condition)
        {
            try { return condition(); }
            catch (WebException) { return false; }
        }

        // the balls of the device list, newest device first: "collation/check list name"
        public string[] Balls()
        {
            // Each row gives four parts joined by slashes: the first image name, the optional
            // second image name, the text after it, and the link or cell text. Groups that did not
            // match give empty parts, as in a///b.
            return Regex.Matches(Get("html/devicelist"), @"<td><img src=""images/(\w+)\.\w+""[^>]*></td>\s*<td>(?:<img src=""images/(\w+)\.\w+""[^>]*>\s*([\w-]*))?</td>\s*<td>(?:<a[^>]*>)?([\w-]+)")
                .Cast<Match>().Select(m => string.Join("/", m.Groups[1].Value, m.Groups[2].Value, m.Groups[3].Value, m.Groups[4].Value)).ToArray();
        }
    }
}
