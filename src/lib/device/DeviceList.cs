/*
 * Holds devices keyed by UUID, along with the times of the last change and of the last full check,
 * and is serialized as a whole as the device cache. AddDevice, RemoveDevice and UpdateDevice each
 * stamp the update time. CheckAllDevices runs a uniqueness pass and then a master comparison over
 * all devices in parallel, then hands every device to an optional checker.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using jp.co.belnoria.ios.check;

namespace jp.co.belnoria.ios.device
{
    [Serializable]
    public class DeviceList
    {
        private DateTime _lastUpdate;
        private DateTime _lastCollation;
        private Dictionary<string, IDeviceInfo> _devices;

        public DeviceList()
        {
            _devices = new Dictionary<string, IDeviceInfo>();
        }
        public IDeviceInfo this[string id]
        {
            get
            {
                return _devices[id];
            }
        }

        public int Count
        {
            get
            {
                return _devices.Keys.Count;
            }
        }

        public DateTime LastUpdate
        {
            get
            {
                return _lastUpdate;
            }
        }
        public IEnumerable<IDeviceInfo> List
        {
            get
            {
                return _devices.Values;
            }
        }

        public void AddDevice(IDeviceInfo dev)
        {
            // Dictionary.Add throws if the UUID is already present; UpdateDevice replaces or adds
            // instead.
            _devices.Add(dev.UUID, dev);
            _lastUpdate = DateTime.Now;
        }
        public bool RemoveDevice(string uuid)
        {
            _lastUpdate = DateTime.Now;
            return _devices.Remove(uuid);
        }

        public bool UpdateDevice(string uuid)
        {
            _lastUpdate = DateTime.Now;
            if (_devices.ContainsKey(uuid))
            {
                // The entry is replaced by a fresh DefaultDeviceInfo built from the UUID, so any
                // state held by the old object is dropped.
                _devices[uuid] = new DefaultDeviceInfo(uuid);
            }
            else
            {
                _devices.Add(uuid, new DefaultDeviceInfo(uuid));
            }
            return true;
        }

        public int CountUnmatchDevice()
        {

            // Counts devices that were checked and did not match; unchecked devices never count.
            return _devices.Values.Where(n => !n.IsMatched && n.IsChecked).Count();
        }


        public void CheckAllDevices(IChecker c)
        {
            // The uniqueness table is reset, then filled by every device in the first parallel
            // pass, which completes before the second pass starts.
            diff.UniqueChecker.Init();
            try
            {
                Parallel.ForEach(_devices.Values, dev => { dev.CheckUnique(); });

                var f = jp.co.belnoria.ios.master.MasterManagerFactory.newFactory(null);
                var mm = f.newManager();
                Parallel.ForEach(_devices.Values, dev =>
                {
                    // A device is checked again only when its stored master hash differs from the
                    // current master's hash.
                    if (mm.Hash != dev.MasterHash)
                    {
                        dev.Check();
                    }
                });
                if (c != null)
                {
                    c.Clear();
                    foreach (IDeviceInfo dev in this._devices.Values)
                    {
                        c.Add(dev);
                    }
                    c.Check();
                }
            }
            catch (AggregateException ae)
            {
                // Rethrows the first inner exception of a failed parallel pass, so _lastCollation
                // stays unchanged when a check fails.
                throw ae.InnerException;
            }
            _lastCollation = DateTime.Now;
        }
        public DateTime LastCollation
        {
            get
            {
                return _lastCollation;
            }
        }
    }

}
