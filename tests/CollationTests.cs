/*
 * Collates device files against a master through the web actions and checks the marks in the list,
 * the counts on the list page and the rows of the diff page. DiffMethodTests shares one running
 * program between its cases and reads back the match attributes written for each method.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Xunit;

namespace devTANC.Tests
{
    public class CollationTests
    {
        /// <summary>
        /// Starts a program with master.xml and adds the given device files in order.
        /// </summary>
        private static TestProgram WithDevices(params string[] devices)
        {
            var program = new TestProgram("master.xml");
            foreach (string device in devices)
                program.AddDevice(device);
            return program;
        }

        [Fact]
        public void CheckAllDevs_GivesGreenToMatchingDevices_AndRedToTheOthersAndToSharedUniqueValues()
        {
            using (var program = WithDevices("device1.xml", "device2.xml", "device3.xml"))
            {
                program.Post("CheckAllDevs", "enablelist=false");

                // Each entry is mark, check-list mark, check-list entry and device name, listed
                // from the last device added to the first; with the list off, the middle fields
                // are empty. iPad-02 alone is green, and the heading counts the other 2.
                Assert.Equal(new[] { "ball_red///iPad-03", "ball_green///iPad-02", "ball_red///iPad-01" }, program.Balls());
                Assert.Contains("<tr><th>差異があるデバイス</th><td>2台</td></tr>", program.Get("html/devicelist"));
            }
        }

        [Fact]
        public void CheckAllDevs_WithTheCheckList_MarksEachDeviceByTheEntryItBelongsTo()
        {
            using (var program = WithDevices("device1.xml", "device2.xml", "device3.xml"))
            {
                // A fourth device made from device2 with 0002, the time, the name and the mail
                // name changed, so its values differ from every list entry.
                program.AddDevice("device2.xml", d => d.Replace("0002", "0004").Replace("09:10", "09:30").Replace("iPad-02", "iPad-04").Replace("ipad02", "ipad04"));
                // K-02 holds an IMEI ending 0002 and a phone number ending 0003; K-05 has only an
                // IMEI.
                File.WriteAllText(program.Path(@"conf\checklist.csv"),
                    "K-01,350000000000001,090-0000-0001,ipad01@example.com\nK-02,350000000000002,090-0000-0003,ipad02@example.com\nK-05,350000000000005,,\n");

                program.Post("CheckAllDevs", "enablelist=true");

                // Both iPad-02 and iPad-03 are tied to K-02 with a red list mark, iPad-04 belongs
                // to no entry, and K-05 matches no device, so 2 of 3 entries are found and 3
                // devices count as list failures.
                Assert.Equal(new[] { "ball_green/ball_red//iPad-04", "ball_red/cube_red/K-02/iPad-03", "ball_green/ball_red/K-02/iPad-02", "ball_red/ball_green/K-01/iPad-01" }, program.Balls());
                string page = program.Get("html/devicelist");
                Assert.Contains("<td>2/3</td>", page);
                Assert.Contains("<tr><th>チェックリストで NG のデバイス</th><td>3台</td></tr>", page);
            }
        }

        [Fact]
        public void DiffPage_ShowsEachSettingThatDiffers_AsManyAsTheDeviceCounts()
        {
            using (var program = WithDevices("device1.xml", "device3.xml"))
            {
                program.Post("CheckAllDevs", "enablelist=false");
                string page = program.Get("html/diff?SelectedDevice=0a1b2c3d0003");

                // Both × and ×(重複) cells begin with <td>×, so the count in the heading includes
                // the duplicate marks.
                int count = int.Parse(Regex.Match(page, @"<th>差異がある項目数</th><td>(\d+)</td>").Groups[1].Value);
                Assert.Equal(count, Regex.Matches(page, "<td>×").Count);
                Assert.Matches(@"<td>TimeZone</td>\s*<td>America/New_York</td>\s*<td>Asia/Tokyo</td>\s*<td>×</td>", page);
                // The SerialNumber row has an empty second value and the duplicate mark, because
                // device1 and device3 share DMP0001.
                Assert.Matches(@"<td>SerialNumber</td>\s*<td>DMP0001</td>\s*<td>\s*</td>\s*<td>×\(重複\)</td>", page);
            }
        }
    }

    // Each method of Diff through Diff.xsl, on a master and a device that hold one container.
    public class DiffMethodTests : IClassFixture<DiffMethodTests.Program>
    {
        /// <summary>
        /// One program for all cases; each case writes its own master.xml and adds a device whose
        /// ID is the method name, so it selects only its own device.
        /// </summary>
        public sealed class Program : IDisposable
        {
            public readonly TestProgram Running = new TestProgram();

            public void Dispose()
            {
                Running.Dispose();
            }
        }

        private readonly TestProgram _program;

        public DiffMethodTests(Program program)
        {
            // xUnit hands the same fixture instance to every case of the class.
            _program = program.Running;
        }

        [Theory]
        [InlineData("ArrayCheck", "<Item>a</Item><Item>b</Item>", "<Item>b</Item><Item>c</Item>", "true extra short")]
        [InlineData("ArrayCheckOrder", "<Item>a</Item><Item>b</Item>", "<Item>a</Item><Item>c</Item><Item>d</Item>", "true false false")]
        [InlineData("TripleClickCheck", "<Item>1</Item>", "<Item>1</Item><Item>2</Item>", "false")]
        [InlineData("ContainerPosition", "<E><N rule='FullMatch'>x</N></E><E><N rule='FrontMatch' compare='ab'>abc</N></E><E><N rule='FullMatch'>y</N></E>",
            "<E><N>x</N></E><E><N>zz</N></E>", "true false false")]
        [InlineData("MatchWithSibling", "<E><T>bob's</T><S rule='FullMatch' sibling='T'>s1</S></E><E><T>web</T><S rule='FullMatch' sibling='T'>s2</S></E>",
            "<E><T>bob's</T><S>s1</S></E><E><T>web</T><S>s9</S></E>", "true short")]
        [InlineData("MatchWithSibling2", "<E><T>bob's</T><S rule='FullMatch' sibling='T'>s1</S></E><E><T>web</T><S rule='RearMatch' compare='2' sibling='T'>s2</S></E>",
            "<E><T>bob's</T><S>s1</S></E><E><T>web</T><S>s9</S></E>", "true false")]
        public void Diff_MarksTheContainerThatTheMasterNamesTheMethodFor(string method, string master, string device, string marks)
        {
            // The method attribute on K names the comparison; rule, compare and sibling on inner
            // elements set how each is matched.
            File.WriteAllText(_program.Path(@"conf\master.xml"), string.Format(
                "<Root><K rule='FullMatch' method='{0}'>{1}</K><MasterInfo><Name>m</Name></MasterInfo></Root>", method, master));
            // The lambda ignores the device1 text and writes a whole device with the method name
            // as UniqueDeviceID.
            _program.AddDevice("device1.xml", d => string.Format(
                "<Root><UniqueDeviceID>{0}</UniqueDeviceID><DeviceName>d</DeviceName><K>{1}</K></Root>", method, device));

            _program.Get("html/diff?SelectedDevice=" + method);

            // Opening the diff page writes difftest.xml, which holds the match attributes read
            // here.
            XElement result = XDocument.Load(_program.Path("difftest.xml")).Root.Element("K");
            // The match attributes of K and its descendants in document order, joined by spaces:
            // master a,b against device b,c under ArrayCheck gives "true extra short".
            Assert.Equal(marks, string.Join(" ", result.DescendantsAndSelf().Select(e => (string)e.Attribute("match")).Where(m => m != null)));
        }
    }
}
