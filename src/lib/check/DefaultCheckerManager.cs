/*
 * Matches devices against the check list and keeps the outcome. DefaultCheckerManager holds one
 * State, restored from the result file when built and written back with the save time on Enable,
 * Disable and Save. DefaultChecker reads the list, takes devices through Add, pairs each with an
 * entry in Check, and answers counts and per-device results.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using jp.co.belnoria.ios.device;

namespace jp.co.belnoria.ios.check
{
    // The check list, conf/checklist.csv, lists the devices expected, a line each:
    // key,IMEI,PhoneNumber,AppleID. The results and the on/off flag are kept in conf/checkresult.bin.
    public class DefaultCheckerManager : ICheckerManager
    {
        private static readonly string ListPath = Path.Combine(Util.Application.GetProgramDirectory(), "conf", "checklist.csv");
        private static readonly string ResultPath = Path.Combine(Util.Application.GetProgramDirectory(), "conf", "checkresult.bin");

        /// <summary>
        /// Serializable because the whole State, its DefaultChecker with devices and results
        /// included, goes into the result file.
        /// </summary>
        [Serializable]
        private class State
        {
            public bool Enabled;
            public DateTime Date;
            public DefaultChecker Checker;
        }

        private State _state = new State();

        public DefaultCheckerManager()
        {
            Load();
        }

        IChecker ICheckerManager.Current
        {
            // Built from the list file on first use when none was loaded, then kept in State and
            // so saved with it.
            get { return _state.Checker ?? (_state.Checker = new DefaultChecker(ListPath)); }
        }

        bool ICheckerManager.Exists
        {
            get { return File.Exists(ListPath); }
        }

        bool ICheckerManager.IsEnabled
        {
            get { return _state.Enabled; }
        }

        DateTime ICheckerManager.Date
        {
            get { return _state.Date; }
        }

        void ICheckerManager.Enable()
        {
            _state.Enabled = true;
            Save();
        }

        void ICheckerManager.Disable()
        {
            _state.Enabled = false;
            Save();
        }

        public void Load()
        {
            // Without a result file the fresh State stays: disabled, default date, no checker.
            if (File.Exists(ResultPath))
                _state = Util.Serializer<State>.DeserializeBin(ResultPath);
        }

        public void Save()
        {
            _state.Date = DateTime.Now;
            Util.Serializer<State>.SerializeBin(_state, ResultPath);
        }
    }

    [Serializable]
    public class DefaultChecker : IChecker
    {
        /// <summary>
        /// Compared fields after the key; every entry has Fields + 1 items.
        /// </summary>
        private const int Fields = 3;
        private readonly string _listPath;
        private List<string[]> _entries;
        private readonly List<string[]> _devices = new List<string[]>();
        private readonly Dictionary<string, Dictionary<string, object>> _results = new Dictionary<string, Dictionary<string, object>>();

        public DefaultChecker(string listPath)
        {
            _listPath = listPath;
            _entries = ReadList();
        }

        // key, IMEI, phone number, Apple ID
        private List<string[]> ReadList()
        {
            if (!File.Exists(_listPath))
                return new List<string[]>();
            // Blank lines are dropped; each line is split on commas, trimmed, padded and cut to
            // four items, so "k1,123" becomes k1, 123, "", "" and extra columns are lost.
            return File.ReadAllLines(_listPath)
                .Where(n => n.Trim().Length > 0)
                .Select(n => n.Split(',').Select(v => v.Trim()).Concat(Enumerable.Repeat("", Fields)).Take(Fields + 1).ToArray())
                .ToList();
        }

        public int Count
        {
            get { return _entries.Count; }
        }

        public int CheckedCount
        {
            // Distinct keys of matched entries, so two devices on one entry count once.
            get { return _results.Values.Select(n => n["key"]).Distinct().Count(); }
        }

        // devices not fully matched: not on the list, a field that differs, or an entry already taken
        public int NGCount
        {
            get
            {
                return _devices.Count(d =>
                {
                    Dictionary<string, object> r;
                    return !_results.TryGetValue(d[0], out r) || !(bool)r["all"] || r["duplicate"] != null;
                });
            }
        }

        public void Clear()
        {
            // Rereads the list so edits to the file count in the next round.
            _entries = ReadList();
            _devices.Clear();
            _results.Clear();
        }

        public void Add(IDeviceInfo device)
        {
            _devices.Add(new[] { device.UUID, (string)device.Value("IMEI"), (string)device.Value("Tel"), (string)device.Value("AppleID") });
        }

        public void Check()
        {
            var taken = new HashSet<string>();
            foreach (string[] device in _devices)
            {
                // The first entry sharing any non-empty field is taken, so an entry with the same
                // IMEI but another phone number still matches, with all false.
                string[] entry = _entries.FirstOrDefault(e => Enumerable.Range(1, Fields).Any(i => e[i] != "" && e[i] == device[i]));
                if (entry == null)
                    continue;
                // Entries are claimed in device order: a second device on entry k1 gets duplicate
                // k1, the first gets null.
                _results[device[0]] = new Dictionary<string, object>
                {
                    { "key", entry[0] },
                    { "all", Enumerable.Range(1, Fields).All(i => entry[i] == device[i]) },
                    { "duplicate", taken.Add(entry[0]) ? null : entry[0] },
                };
            }
        }

        public Dictionary<string, object> Result(IDeviceInfo device)
        {
            Dictionary<string, object> result;
            // Null when no entry matched the device or Check has not run since the last Clear.
            return _results.TryGetValue(device.UUID, out result) ? result : null;
        }
    }
}
