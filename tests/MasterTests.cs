/*
 * Edits and backs up the master through the web actions and reads the saved conf\master.xml with
 * XPath. The edit form names each field by an element path and a suffix, and the saved rules are
 * checked element by element. Backups are checked by file name, by the filters of the list page,
 * by restore and by delete.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using System.Xml.XPath;
using jp.co.belnoria.impl.ios.device;
using Xunit;

namespace devTANC.Tests
{
    public class MasterTests
    {
        private static string Rule(XDocument master, string xpath, string attribute)
        {
            // Null when the element has no such attribute; an XPath that matches nothing throws.
            return (string)master.XPathSelectElement(xpath).Attribute(attribute);
        }

        private static int Backups(TestProgram program, string query = "")
        {
            // Each listed backup has one restore button, so the buttons are counted.
            return Regex.Matches(program.Get("html/masterlist" + query), @"onclick=""restore\(").Count;
        }

        [Fact]
        public void SaveMaster_WritesTheRulesOfThePostedForm_AndEditingFromTheMasterKeepsIt()
        {
            using (var program = new TestProgram())
            {
                Assert.Contains("デバイス情報が1台も取得されていません", program.Get("html/master"));
                Assert.Contains("alert('マスター設定デバイスが登録されていません", program.Get("html/devicelist"));
                // An extra Network is put first in WiFi, so the form's second Network path must
                // appear as Network_2.
                program.AddDevice("device1.xml", d => d.Replace("<WiFi>", "<WiFi><Network><Security>WEP</Security></Network>"));
                program.AddDevice("device2.xml");
                string form = program.Get("html/masteredit?SelectedDevice=0a1b2c3d0001&ExistMaster=false");
                Assert.Contains("name=\"WiFi/Network_2/Security_sibling\"", form);
                Assert.Contains("name=\"Language_create\"", form);
                // One TimeZone_full field only, though other fields name TimeZone in other ways.
                Assert.Single(Regex.Matches(form, "name=\"TimeZone_full\""));

                // Fields are an element path plus a suffix: _full is FullMatch, _part with _match
                // and _text a partial rule with compare text, _dupe the unique flag, _option with
                // _method or _sibling the extra attribute. A path step picks by index (Item_2), by
                // value (Item_=emoji) or by a child (Network_SSID=guest). Tag_text without
                // Tag_part must be ignored.
                program.Post("SaveMaster", "SelectedDevice=0a1b2c3d0001&ExistMaster=false"
                    + "&TimeZone_full=FullMatch&ProductVersion_part=true&ProductVersion_match=FrontMatch&ProductVersion_text=17."
                    + "&Email_part=true&Email_match=RearMatch&Email_text=%40example.co.jp&SerialNumber_dupe=true&Language_create=true&Language_full=FullMatch"
                    + "&AppleKeyboards_full=FullMatch&AppleKeyboards_option=method&AppleKeyboards_method=ArrayCheck&AppleKeyboards%2FItem_%3Demoji_full=FullMatch"
                    + "&Dock%2FItem_2%2FName_full=FullMatch&WiFi%2FNetwork_SSID%3Dguest%2FSecurity_full=FullMatch"
                    + "&WiFi%2FNetwork_SSID%3Dguest%2FSecurity_option=sibling&WiFi%2FNetwork_SSID%3Dguest%2FSecurity_sibling=SSID&Tag_text=ignored");

                XDocument master = XDocument.Load(program.Path(@"conf\master.xml"));
                Assert.Equal("FullMatch", Rule(master, "/Root/TimeZone", "rule"));
                // The device's own value is kept as the default.
                Assert.Equal("Asia/Tokyo", Rule(master, "/Root/TimeZone", "default"));
                Assert.Equal("FrontMatch 17.", Rule(master, "/Root/ProductVersion", "rule") + " " + Rule(master, "/Root/ProductVersion", "compare"));
                Assert.Equal("RearMatch @example.co.jp", Rule(master, "/Root/Email", "rule") + " " + Rule(master, "/Root/Email", "compare"));
                Assert.Equal("true", Rule(master, "/Root/SerialNumber", "unique"));
                Assert.Equal("ja", (string)master.XPathSelectElement("/Root/Language"));
                Assert.Equal("ArrayCheck", Rule(master, "/Root/AppleKeyboards", "method"));
                Assert.Equal("FullMatch", Rule(master, "/Root/AppleKeyboards/Item[.='emoji']", "rule"));
                // Only the indexed Item and the Network picked by SSID get rules; their siblings
                // stay without one.
                Assert.Null(Rule(master, "/Root/Dock/Item[1]/Name", "rule"));
                Assert.Equal("FullMatch", Rule(master, "/Root/Dock/Item[2]/Name", "rule"));
                Assert.Null(Rule(master, "/Root/WiFi/Network[1]/Security", "rule"));
                Assert.Equal("SSID", Rule(master, "/Root/WiFi/Network[SSID='guest']/Security", "sibling"));
                Assert.Null(Rule(master, "/Root/Tag", "compare"));
                Assert.Equal("iPad-01", (string)master.XPathSelectElement("/Root/MasterInfo/Name"));
                // Once a master exists, the home page shows nothing disabled.
                Assert.DoesNotContain("disabled>", program.Get("html/home"));

                Assert.Contains("変更しない", program.Get("html/masterselect?ExistMaster=true"));
                // An empty SelectedDevice with ExistMaster=true edits the saved master, so the
                // form shows its compare text.
                Assert.Contains("name=\"Email_text\" value=\"@example.co.jp\"", program.Get("html/masteredit?SelectedDevice=&ExistMaster=true"));
                // The saved rules are replaced by the form, so Email loses its rule while
                // MasterInfo stays single and keeps iPad-01.
                program.Post("SaveMaster", "SelectedDevice=&ExistMaster=true&Tag_full=FullMatch");
                master = XDocument.Load(program.Path(@"conf\master.xml"));
                Assert.Equal("FullMatch", Rule(master, "/Root/Tag", "rule"));
                Assert.Null(Rule(master, "/Root/Email", "rule"));
                Assert.Single(master.Root.Elements("MasterInfo"));
                Assert.Contains("<td>iPad-01</td>", program.Get("html/master"));
            }
        }

        [Fact]
        public void Backups_AreNamedByTheirHash_ListedFiltered_Restored_AndDeleted()
        {
            using (var program = new TestProgram("master.xml"))
            {
                // Three posts are expected to leave two files, each named by the MD5 of its
                // content as checked below.
                program.Post("MasterBackup", "name=alpha");
                program.Post("Backup");
                program.Post("MasterBackup", "name=");
                string[] files = Directory.GetFiles(program.Path(@"conf\backup"));
                Assert.Equal(2, files.Length);
                Assert.All(files, f => Assert.Equal(Path.GetFileNameWithoutExtension(f), DeviceIO.FileHash(f)));

                Assert.Equal(2, Backups(program));
                // The name filter matches alpha regardless of case; the date filters by
                // yesterday's end and today's start keep 0 and 2.
                Assert.Equal(1, Backups(program, "?backupStr=ALP"));
                Assert.Equal(0, Backups(program, "?dateend=" + DateTime.Today.AddDays(-1).ToString("yyyy-MM-dd")));
                Assert.Equal(2, Backups(program, "?datestart=" + DateTime.Today.ToString("yyyy-MM-dd")));

                string alpha = files.Single(f => File.ReadAllText(f).Contains("<ProjectName>alpha</ProjectName>"));
                string test = files.Single(f => f != alpha);
                program.Post("MasterBackupRestore", "name=" + Path.GetFileName(alpha));
                Assert.Contains("<td>alpha</td>", program.Get("html/master"));
                // A name with a folder part is not restored, so the master still shows alpha.
                program.Post("MasterBackupRestore", "name=backup%2F" + Path.GetFileName(test));
                Assert.Contains("<td>alpha</td>", program.Get("html/master"));

                program.Post("MasterBackupDelete", "name=" + Path.GetFileName(test));
                Assert.False(File.Exists(test));
                // A copy whose name is not its hash is not listed, so after the delete only alpha
                // counts: 1.
                File.Copy(alpha, program.Path(@"conf\backup\renamed.xml"));
                Assert.Equal(1, Backups(program));

                // The name <b> must appear escaped both in the list and, after restore, on the
                // master page.
                program.Post("MasterBackup", "name=%3Cb%3E");
                Assert.Contains("<td class=\"t_line01 no_img\">&lt;b&gt;</td>", program.Get("html/masterlist"));
                program.Post("MasterBackupRestore", "name=" + Path.GetFileName(Directory.GetFiles(program.Path(@"conf\backup")).Single(f => f != alpha && !f.EndsWith("renamed.xml"))));
                Assert.Contains("<td>&lt;b&gt;</td>", program.Get("html/master"));
            }
        }
    }
}
