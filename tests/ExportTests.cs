/*
 * Exports the collated devices through each export action and checks the downloaded name, which
 * carries a _yyyyMMdd_HHmmss stamp, and the content. Export returns the bytes and the name from
 * the download route; CSV files are decoded as UTF-8 and ZIP entry names as Shift_JIS.
 */
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Ionic.Zip;
using Xunit;

namespace devTANC.Tests
{
    // The exports of three collated devices, and of a fourth that has the name of the second.
    public class ExportTests : IClassFixture<ExportTests.Program>
    {
        public sealed class Program : IDisposable
        {
            /// <summary>
            /// Shared by all tests of the class, so no test here may change the devices or the
            /// master.
            /// </summary>
            public readonly TestProgram Running = new TestProgram("master.xml");

            public Program()
            {
                try
                {
                    foreach (string device in new[] { "device1.xml", "device2.xml", "device3.xml" })
                        Running.AddDevice(device);
                    // Only the ID changes, so two devices are named iPad-02 and the archive names
                    // the second iPad-02(1).
                    Running.AddDevice("device2.xml", d => d.Replace("0a1b2c3d0002", "0a1b2c3d0004"));
                    Running.Post("CheckAllDevs", "enablelist=false");
                }
                catch
                {
                    // xUnit cannot dispose a fixture whose constructor throws, so the program is
                    // ended here before rethrowing.
                    Running.Dispose();
                    throw;
                }
            }

            public void Dispose()
            {
                Running.Dispose();
            }
        }

        private readonly TestProgram _program;

        public ExportTests(Program program)
        {
            _program = program.Running;
        }

        private static string[] Lines(TestProgram program, string action, out string name)
        {
            byte[] file = program.Export(action, "SelectedDevice=0a1b2c3d0003", out name);
            // A UTF-8 byte order mark is dropped and both line endings are split, leaving out
            // blank lines.
            return Encoding.UTF8.GetString(file).TrimStart('\uFEFF').Split(new[] { "\r\n", "\n" }, StringSplitOptions.RemoveEmptyEntries);
        }

        [Fact]
        public void ExportOne_DownloadsTheComparedSettingsOfTheDevice()
        {
            string name;
            string[] lines = Lines(_program, "ExportOne", out name);

            Assert.Matches(@"^iPad-03_\d{8}_\d{6}\.csv$", name);
            Assert.Contains("デバイス名,iPad-03", lines);
            Assert.Contains("TimeZone,\"America/New_York\",\"Asia/Tokyo\",×", lines);
        }

        [Fact]
        public void ExportAll_DownloadsAZipOfTheListTheMasterAndEachDevice()
        {
            string name;
            byte[] file = _program.Export("ExportAll", "", out name);
            using (ZipFile zip = ZipFile.Read(new MemoryStream(file), new ReadOptions { Encoding = Encoding.GetEncoding("Shift_JIS") }))
            {
                // The time stamps are cut off and the names sorted, so the check does not rest on
                // the order in the archive.
                string[] entries = zip.EntryFileNames.Select(n => Regex.Replace(n, @"_\d{8}_\d{6}\.csv$", "")).OrderBy(n => n).ToArray();
                Assert.Equal(new[] { "iPad-01", "iPad-02", "iPad-02(1)", "iPad-03", "マスター設定", "取得デバイス一覧" }, entries);
            }
            Assert.Matches(@"^エクスポート_\d{8}_\d{6}\.zip$", name);
        }

        [Fact]
        public void ExportAllOne_LinesUpTheColumnsOfDevicesWhoseContainersDiffer()
        {
            string name;
            // After the first line, the rows are the heading, the master and the four devices;
            // each must have as many comma fields as the heading, which includes キーボード3.
            string[] lines = Lines(_program, "ExportAllOne", out name).Skip(1).ToArray();

            Assert.Matches(@"^デバイス設定全件一覧_\d{8}_\d{6}\.csv$", name);
            Assert.Contains("キーボード3", lines[0]);
            Assert.Equal(new[] { "区分", "マスター", "デバイス", "デバイス", "デバイス", "デバイス" }, lines.Select(l => l.Split(',')[0]));
            Assert.All(lines, l => Assert.Equal(lines[0].Split(',').Length, l.Split(',').Length));
        }

        [Fact]
        public void ExportInventory_ListsEveryDevice()
        {
            string name;
            string[] lines = Lines(_program, "ExportInventory", out name);

            Assert.Matches(@"^インベントリ一覧_\d{8}_\d{6}\.csv$", name);
            // 7 lines: the first line, the 区分 heading, the master row and one row per device for
            // the four devices.
            Assert.Equal(7, lines.Length);
            foreach (string uuid in new[] { "0a1b2c3d0001", "0a1b2c3d0002", "0a1b2c3d0003", "0a1b2c3d0004" })
                Assert.Single(lines, l => l.StartsWith("デバイス,") && l.Contains(uuid));
        }

        [Fact]
        public void ExportInventory_WithNoDevices_GivesOnlyTheHead()
        {
            using (var program = new TestProgram("master.xml"))
            {
                string name;
                string[] lines = Lines(program, "ExportInventory", out name);

                // With no devices, only the heading and the master row follow the first line.
                Assert.Equal(new[] { "区分", "マスター" }, lines.Skip(1).Select(l => l.Split(',')[0]));
            }
        }
    }
}
