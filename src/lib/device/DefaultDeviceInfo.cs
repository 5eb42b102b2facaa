/*
 * Serializable per-device record built from a device's stored XML document and keyed by its UUID.
 * The constructor reads the name, registration date, tag, AppleID, phone number and IMEI once, and
 * later reads return these cached values. Check runs Compare, counts the flagged nodes to set the
 * unmatched count and match flag, and records the current master hash. IsChecked compares that
 * recorded hash with the master's current hash. The document stream is reopened from storage on
 * each use.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.XPath;
using System.Security.AccessControl;
using System.Security.Principal;
using Util;
using jp.co.belnoria.ios.logging;
using jp.co.belnoria.impl.ios.device;
using jp.co.belnoria.ios.master;
using jp.co.belnoria.ios.diff;
using jp.co.belnoria.impl.ios.file;
using System.Web;
using jp.co.belnoria.impl.ios.app;

namespace jp.co.belnoria.ios.device {
    [Serializable]
    public class DefaultDeviceInfo : IDeviceInfo {
        private string _uuid;
        /// <summary>
        /// Stays false until Check finds no flagged nodes, so a new instance is unmatched with an
        /// unmatched count of 0.
        /// </summary>
        private bool _match;
        private string _name;
        private DateTime _registered;
        private int _unmatch;
        private string _hash;
        /// <summary>
        /// Master hash recorded by the last Check; null until Check has run.
        /// </summary>
        private string _master;
        private string _tag;


        /// <summary>
        /// Holds only the keys AppleID, Tel and IMEI; Value returns null for any other name.
        /// </summary>
        private Dictionary<string, object> _values;

        public DefaultDeviceInfo(string uuid) {
            _uuid = uuid;
            _match = false;
            _values = new Dictionary<string, object>();
            GetInfo();
        }



        private void GetInfo() {
            using (Stream st = ((IDeviceInfo)this).OpenStream()) {

                XPathDocument doc = new XPathDocument(st);
                XPathNavigator navigator = doc.CreateNavigator();
                // Each field is reached by walking again from the root. If a child is missing,
                // MoveToChild stays on Root, and Value then returns all of Root's text rather than
                // an empty string.
                navigator.MoveToRoot();
                navigator.MoveToChild("Root", "");
                navigator.MoveToChild("DeviceName", "");
                _name = navigator.Value;
                navigator.MoveToRoot();
                navigator.MoveToChild("Root", "");
                navigator.MoveToChild("Date", "");
                string regstr = navigator.Value;
                // A missing or unparseable date leaves _registered at DateTime.MinValue, so such
                // devices sort first in the exports.
                DateTime.TryParse(regstr, out _registered);

                navigator.MoveToRoot();
                navigator.MoveToChild("Root", "");
                navigator.MoveToChild("Tag", "");
                _tag = navigator.Value;


                navigator.MoveToRoot();
                navigator.MoveToChild("Root", "");
                navigator.MoveToChild("AppleID", "");
                _values.Add("AppleID", navigator.Value);

                navigator.MoveToRoot();
                navigator.MoveToChild("Root", "");
                navigator.MoveToChild("PhoneNumber", "");
                // Stored under the key Tel, not PhoneNumber.
                _values.Add("Tel", navigator.Value);

                navigator.MoveToRoot();
                navigator.MoveToChild("Root", "");
                navigator.MoveToChild("IMEI", "");
                _values.Add("IMEI", navigator.Value);

            }

            // This hash comes from the UUID, not from the document's content.
            _hash = DeviceIO.Hash(_uuid);

        }

        string IDeviceInfo.UUID {
            get { return _uuid; }
        }



        string IDeviceInfo.Tag {
            get { return _tag; }
        }

        bool IDeviceInfo.IsMatched {
            get { return _match; }
        }

        string IDeviceInfo.Name {
            get { return _name; }
        }

        DateTime IDeviceInfo.Registered {
            get { return _registered; }
        }

        Stream IDeviceInfo.OpenStream() {
            return DeviceIO.Read(_uuid);
        }
        void IDeviceInfo.CheckUnique() {
            using (Stream st = ((IDeviceInfo)this).OpenStream()) {
                if (st == null)
                    return;
                DiffManager.Unique(st);
            }
        }
        void IDeviceInfo.Check() {
            MemoryStream msst;
            using (Stream st = ((IDeviceInfo)this).OpenStream()) {
                msst = DiffManager.Compare(st);
            }
            msst.Position = 0;

            // この情報からマッチング数を取得

            XPathDocument doc = new XPathDocument(msst);
            XPathNavigator navigator = doc.CreateNavigator();

            // A node counts when match is false, short or extra, or unique is false. For example,
            // two such nodes give an unmatched count of 2 and IsMatched false.
            string xpathstr = "descendant::*[@match='false' or @unique='false' or @match='short' or @match='extra']";
            XPathNodeIterator itr = (XPathNodeIterator)navigator.Evaluate(xpathstr);
            _unmatch = itr.Count;

            if (_unmatch > 0) {
                _match = false;
            } else {
                _match = true;
            }

            var f = MasterManagerFactory.newFactory(null);
            var mm = f.newManager();
            // Any later change to the master alters its hash, so every device reads as unchecked
            // until Check runs again.
            _master = mm.Hash;

            msst.Close();

        }

        bool IDeviceInfo.IsChecked {
            get {
                var f = MasterManagerFactory.newFactory(null);
                var mm = f.newManager();
                // With no current master, the device counts as unchecked even if a hash was
                // recorded.
                if (mm.Current.Exists) {
                    if (mm.Hash == _master)
                        return true;
                    return false;
                }
                return false;
            }
        }

        int IDeviceInfo.UnMatchCount {
            get { return _unmatch; }
        }

        string IDeviceInfo.Hash {
            get { return _hash; }
        }

        string IDeviceInfo.MasterHash {
            get { return _master; }
        }

        object IDeviceInfo.Value(string name) {
            if (_values.ContainsKey(name)) {
                return _values[name];
            }
            return null;
        }

        bool IDeviceInfo.Supervised {
            get { throw new NotImplementedException(); }
        }

        IEnumerable<IAppInfo> IDeviceInfo.Apps {
            get { throw new NotImplementedException(); }
        }
    }

}
