/*
 * Runs the collector and the list actions against a running program. Devices are copied into the
 * collector's folder or into the data folder while the program is stopped, and the tests check
 * that the list, its count and the collector's status follow. CollectorRuns looks through /proc,
 * so these tests need Linux.
 */
using System.IO;
using System.Linq;
using System.Threading;
using Xunit;

namespace devTANC.Tests
{
    public class CollectTests
    {
        private static bool CollectorRuns(TestProgram program)
        {
            // Matching this program's own iOSInspector.exe path keeps collectors of other programs
            // out; a process that ends during the scan throws IOException and is skipped.
            return Directory.GetDirectories("/proc").Any(d =>
            {
                try { return File.ReadAllText(d + "/cmdline").Contains(program.Path("iOSInspector.exe")); }
                catch (IOException) { return false; }
            });
        }

        [Fact]
        public void Collector_WritesTheDevicesPutInItsFolder_TheListShowsThem_AndItStopsOnInput()
        {
            using (var program = new TestProgram())
            {
                program.Post("LaunchiOSInspector");
                Directory.CreateDirectory(program.Path("devices"));
                for (int i = 1; i <= 3; i++)
                {
                    File.Copy(TestProgram.TestData("device" + i + ".xml"), program.Path(@"devices\device" + i + ".xml"));
                    // The collector polls its folder about once a second, so the count is waited
                    // for rather than read at once.
                    TestProgram.WaitFor(() => program.DeviceCount() == i);
                    // Date is written to the second, so the pause gives each device a later
                    // collection time than the one before.
                    Thread.Sleep(1000);
                }

                // Gray marks: collected but not yet collated.
                Assert.Equal(new[] { "ball_gray///iPad-03", "ball_gray///iPad-02", "ball_gray///iPad-01" }, program.Balls());
                Assert.Contains("<Count>3</Count>", program.Post("InspectionStatus").Item2);

                // The status is read right after this post, so the stop action must return only
                // after the collector has written its final state, 停止.
                program.Post("LaunchiOSInspector", "stop=1");
                Assert.Contains("<State>停止</State>", program.Post("InspectionStatus").Item2);
            }
        }

        [Fact]
        public void StopInspector_EndsTheCollector_AndAgainDoesNoHarm()
        {
            using (var program = new TestProgram())
            {
                program.Post("StartInspector");
                TestProgram.WaitFor(() => CollectorRuns(program));
                program.Post("StopInspector");
                TestProgram.WaitFor(() => !CollectorRuns(program));
                // A second stop with no collector running must still succeed.
                program.Post("StopInspector");
            }
        }

        [Fact]
        public void DeleteAll_EmptiesTheListAndTheDataFolder()
        {
            using (var program = new TestProgram())
            {
                program.AddDevice("device1.xml");
                program.AddDevice("device2.xml");

                // The content type alone tells success.
                Assert.Equal("application/x-inspector-deleteall-success", program.Post("DeleteAll").Item1);
                Assert.Empty(program.Balls());
                Assert.Empty(Directory.GetFiles(program.Path("data")));
                Assert.Equal(0, program.DeviceCount());
            }
        }

        [Fact]
        public void DeviceList_ReadsAgainADeviceFileThatChangedWhileTheProgramWasStopped()
        {
            using (var program = new TestProgram())
            {
                program.AddDevice("device1.xml");
                program.Stop();
                string file = program.Path(@"data\0a1b2c3d0001.xml");
                // The file changes while the program is stopped, so on start the list must show
                // the new name iPad-99 rather than the one it had.
                File.WriteAllText(file, File.ReadAllText(file).Replace("iPad-01", "iPad-99"));
                program.Start();

                Assert.Equal(new[] { "ball_gray///iPad-99" }, program.Balls());
            }
        }

        [Fact]
        public void DeviceList_IsReadAgainWhenItsCountDiffersFromTheDataFolder()
        {
            using (var program = new TestProgram())
            {
                program.AddDevice("device1.xml");
                program.Stop();
                // The new file is not in the stored list, so the folder holds 2 files against 1
                // listed device and the list is read again.
                File.Copy(TestProgram.TestData("device2.xml"), program.Path(@"data\0a1b2c3d0002.xml"));
                program.Start();

                Assert.Equal(2, program.DeviceCount());
            }
        }
    }
}
