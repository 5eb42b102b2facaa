/*
 * Manages a single process-wide master held in a static field and exposes it through
 * IMasterManager, along with backup handling under conf\backup in the program directory. All
 * instances share that master. The first constructor creates it, and only a successful restore
 * replaces it. Hash, save and Backup delegate to the current master. Backup deletion, listing and
 * restore validation scan the backup folder's *.xml files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Util;
using jp.co.belnoria.ios.master;
using jp.co.belnoria.ios.logging;
using System.Xml.XPath;
using jp.co.belnoria.impl.ios.util;
using jp.co.belnoria.impl.ios.device;
using jp.co.belnoria.impl.ios.file;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.ws;

namespace jp.co.belnoria.impl.ios.master {
    [jp.co.belnoria.ws.Module(Name = "Default")]
    public class DefaultMasterManager : IMasterManager {
        private const string confPath = "conf";
        /// <summary>
        /// Static, so replacing it in Restore changes Current for every manager instance at once.
        /// </summary>
        private static IMasterInfo _master;

        public DefaultMasterManager() {
            if (_master == null) {
                _master = new DefaultMasterInfo();
            }
        }


        IMasterInfo IMasterManager.Current {
            get { return _master; }
        }

        public void save(Dictionary<string, string> keys, Dictionary<string, Dictionary<string, string>> columns) {

            ((DefaultMasterInfo)_master).save(keys, columns);

        }
        bool IMasterManager.Delete() {
            return _master.Delete();
        }

        string IMasterManager.Hash {
            get {
                // Yields an empty string when the master has no stream, otherwise a hash of its
                // content. DefaultDeviceInfo stores this value in Check and compares against it in
                // IsChecked.
                using (Stream st = _master.OpenStream()) {
                    if (st == null)
                        return "";
                    return DeviceIO.StreamHash(st);
                }
            }
        }

        bool IMasterManager.Backup(string dst) {
            return ((DefaultMasterInfo)_master).backup(dst);
        }

        bool IMasterManager.DeleteBackup(string name) {
            string curdir = Util.Application.GetProgramDirectory();
            string confdir = Path.Combine(curdir, confPath, "backup");
            // Matches the bare file name only, and the first match is deleted. A name such as
            // backup\x.xml is not matched here, unlike in IsBackupFile.
            foreach (var fi in FileUtil.GetFiles(confdir, "*.xml", true)) {
                if (name == fi.Name) {
                    fi.Delete();
                    return true;
                }
            }
            return false;
        }

        bool IMasterManager.Restore(string src) {
            if (!IsBackupFile(src))
                return false;

            // The master is replaced only on success; a failed restore leaves the previous master
            // object in place.
            if (DefaultMasterInfo.restore(src)) {
                _master = new DefaultMasterInfo();
                return true;
            }
            return false;
        }

        private static bool IsBackupFile(string src) {
            if (string.IsNullOrEmpty(src))
                return false;
            string curdir = Util.Application.GetProgramDirectory();
            string confdir = Path.Combine(curdir, confPath, "backup");
            foreach (var fi in FileUtil.GetFiles(confdir, "*.xml", true)) {
                // Accepts either form, for example "abc.xml" or "backup\abc.xml"; the second is
                // the form BackupList produces.
                if (src == fi.Name || src == Path.Combine("backup", fi.Name))
                    return true;
            }
            return false;
        }

        IEnumerable<IMasterInfo> IMasterManager.BackupList() {

            string curdir = Util.Application.GetProgramDirectory();
            string confdir = Path.Combine(curdir, confPath, "backup");

            foreach (var fi in FileUtil.GetFiles(confdir, "*.xml", true)) {
                
                // ファイル名が検査結果であるかを判断
                // ファイル名にはハッシュが付加してあるので、それを利用
                string hash = DeviceIO.FileHash(fi.FullName);
                // ハッシュマッチングしなかった場合はとばす
                if ((hash != fi.Name.Replace(".xml", "")))
                    continue;

                string s = Path.Combine("backup", fi.Name);
                IMasterInfo mi = new DefaultMasterInfo(s);

                yield return mi;
            }
        }
    }

}
