/*
 * Keeps an in-memory device list, shared by every instance through static fields, in step with the
 * per-device XML files in the device data folder. The first instance starts a file watcher and
 * loads the list from the cache at conf\DeviceList.xml. It rebuilds the list from the folder when
 * that cache fails to load or its count differs from the file count. The watcher only records
 * changed UUIDs. UpdateAll applies those changes, and with force it also rehashes every file, then
 * saves the cache and reports the touched devices to the license reader.
 */
using System;
using System.Collections.Generic;
using jp.co.belnoria.ios.device;
using jp.co.belnoria.impl.ios.master;
using jp.co.belnoria.ios.check;
using jp.co.belnoria.ios.property;
using jp.co.belnoria.ios.license;
using jp.co.belnoria.impl.ios.license;
using jp.co.belnoria.impl.ios.device;
using System.IO;
using Util;
using System.Threading;
using System.Xml.XPath;
using jp.co.belnoria.ws;
using System.Linq;

namespace jp.co.belnoria.ios.device
{
    [ModuleAttribute(Name = "Default")]
    public class DefaultDeviceManager : IDeviceManager
    {
        private const string ListFile = @"conf\DeviceList.xml";
        private readonly string ListFilePath;
        #region static

        private static ReaderWriterLockSlim locker = new ReaderWriterLockSlim();
        /// <summary>
        /// Created once by the first constructor and then reused; ReloadData replaces it and
        /// UpdateAll rebuilds entries inside it.
        /// </summary>
        private static volatile DeviceList _deviceList;
        private static FileSystemWatcher watcher;
        /// <summary>
        /// Set by the watcher and read without the lock at the top of UpdateAll, so calls with
        /// nothing to do take no lock.
        /// </summary>
        private static volatile bool changed;
        /// <summary>
        /// UUIDs whose files were created or changed since the last UpdateAll; as a set it records
        /// repeated events for one file only once.
        /// </summary>
        private static HashSet<string> changedDevices;
        static void watcher_Changed(object sender, FileSystemEventArgs e)
        {
            FileInfo f = new FileInfo(e.FullPath);
            // The UUID is the file name without its extension, e.g. "abc.xml" gives "abc".
            string uuid = f.Name.Replace(f.Extension, "");
            try
            {
                // Watcher events arrive on another thread while UpdateAll may be reading or
                // clearing the set, hence the write lock.
                locker.EnterWriteLock();
                changedDevices.Add(uuid);
                changed = true;
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        #endregion 
        public DefaultDeviceManager()
        {
            // The folder must exist before the FileSystemWatcher is created, because its
            // constructor throws for a missing directory.
            if (!Directory.Exists(DeviceIO.DeviceDataFolder))
            {
                Directory.CreateDirectory(DeviceIO.DeviceDataFolder);
            }
            string currentPath = Util.Application.GetProgramDirectory();
            this.ListFilePath = Path.Combine(currentPath, ListFile);

            //FirstSetting
            try
            {
                locker.EnterWriteLock();
                // Each piece of static state is created only while still null, so later instances
                // reuse the first one's watcher, set and list.
                if (watcher == null || changedDevices == null || _deviceList == null)
                {
                    if (watcher == null)
                    {
                        watcher = new FileSystemWatcher(DeviceIO.DeviceDataFolder, "*.xml");
                        watcher.Created += new FileSystemEventHandler(watcher_Changed);
                        watcher.Changed += new FileSystemEventHandler(watcher_Changed);
                        watcher.EnableRaisingEvents = true;
                    }
                    if (changedDevices == null)
                    {
                        changedDevices = new HashSet<string>();
                    }
                    if (_deviceList == null)
                    {
                        _deviceList = new DeviceList();
                        if (File.Exists(this.ListFilePath))
                        {
                            try
                            {
                                // The cache is kept only if its device count equals the number of
                                // XML files found. Otherwise, or if loading throws, the list is
                                // rebuilt from the files.
                                _deviceList = Util.Serializer<DeviceList>.DeserializeBin(this.ListFilePath);
                                if (_deviceList.Count != FileUtil.GetFiles(DeviceIO.DeviceDataFolder, "*.xml", true).Count())
                                {
                                    this.ReloadData();
                                }
                            }
                            catch { ReloadData(); }
                        }
                    }
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
        }

        /// <summary>
        /// Rebuilds the list from scratch with one DefaultDeviceInfo per XML file, saves the cache
        /// and reports every UUID found to the license reader. Its only caller here holds the write
        /// lock.
        /// </summary>
        private void ReloadData()
        {
            List<string> uuids = new List<string>();
            _deviceList = new DeviceList();

            foreach(FileInfo f in  FileUtil.GetFiles(DeviceIO.DeviceDataFolder, "*.xml", false))
            {
                string name = f.Name.Replace(f.Extension, "");
                DefaultDeviceInfo dev  = new DefaultDeviceInfo(name);
                _deviceList.AddDevice(dev);
                uuids.Add(name);
            }
            ((IDeviceManager)this).Save();
            LicenseConsume(uuids);
        }

        /// <summary>
        /// Sends the UUID, IMEI and registration time of each given device to LicenseReader.Consume
        /// in one batch. An empty list skips creating the reader, and every UUID must already be
        /// listed or the indexer throws.
        /// </summary>
        private void LicenseConsume(List<string> uuids)
        {
            if (uuids.Count > 0)
            {
                LicenseReader l = new LicenseReader();
                l.Initialize();
                List<Tuple<string, string, DateTime>> infos = new List<Tuple<string, string, DateTime>>();


                foreach (string uuid in uuids)
                {
                    string imei = (string)_deviceList[uuid].Value("IMEI");
                    DateTime registered = _deviceList[uuid].Registered;
                    infos.Add(new Tuple<string, string, DateTime>(uuid, imei, registered));
                }
                l.Consume(infos.ToArray());
            }
        }

        bool IDeviceManager.UpdateAll(bool force)
        {
            // Locks only when the watcher flagged changes, or when force is set and the list
            // exists; it returns true in every case.
            if (changed || (_deviceList != null && force != false))
            {
                try
                {
                    List<string> uuids = new List<string>();
                    locker.EnterWriteLock();

                    // Pending watcher changes go first: each flagged device is rebuilt from its
                    // file, the set is cleared and the cache saved.
                    if (changed)
                    {
                        changed = false;
                        foreach(string uuid in changedDevices)
                        {
                            _deviceList.UpdateDevice(uuid);
                            uuids.Add(uuid);
                        }
                        changedDevices.Clear();
                        ((IDeviceManager)this).Save();
                    }
                    if (_deviceList != null)
                    {
                        // A forced pass compares each device's stored Hash with a fresh hash of
                        // its file and rebuilds only those that differ. Devices whose file no
                        // longer exists are left as they are.
                        if (force)
                        {
                            List<string> uuidToUpdate = new List<string>();
                            foreach (IDeviceInfo f in _deviceList.List)
                            {
                                string file = f.UUID + ".xml";
                                foreach (FileInfo fn in FileUtil.GetFiles(DeviceIO.DeviceDataFolder, file, false))
                                {
                                    string hash = DeviceIO.FileHash(fn.FullName);
                                    if (hash != f.Hash)
                                    {
                                        uuidToUpdate.Add(f.UUID);
                                        uuids.Add(f.UUID);
                                    }
                                }
                            }
                            foreach (string uuid in uuidToUpdate)
                            {
                                _deviceList.UpdateDevice(uuid);
                                uuids.Add(uuid);
                            }
                            if (uuidToUpdate.Count > 0)
                            {
                                ((IDeviceManager)this).Save();
                            }
                        }
                        // Reports the devices touched in either pass; LicenseConsume does nothing
                        // when none were touched.
                        LicenseConsume(uuids);
                    }
                }
                finally
                {
                    locker.ExitWriteLock();
                }
            }
            return true;
        }

        /// <summary>
        /// Ignores force and always rebuilds or adds the entry from its file.
        /// </summary>
        bool IDeviceManager.Update(string UUID, bool force)
        {
            return _deviceList.UpdateDevice(UUID);
        }


        /// <summary>
        /// With removeFile, the device's data and temporary files are deleted through DeviceIO
        /// before the entry is dropped. Returns false when the UUID was not listed, and does not
        /// save the cache.
        /// </summary>
        bool IDeviceManager.Delete(string UUID, bool removeFile)
        {
            if (removeFile)
            {
                DeviceIO.Delete(UUID);
                DeviceIO.DeleteTmp(UUID);
            }
            return _deviceList.RemoveDevice(UUID);
        }

        IEnumerable<IDeviceInfo> IDeviceManager.List()
        {
            return _deviceList.List;
        }

        int IDeviceManager.CountDevice()
        {
            return _deviceList.Count;
        }

        int IDeviceManager.CountUnmatchDevice()
        {
            return _deviceList.CountUnmatchDevice();
        }

        DateTime IDeviceManager.LastUpdate
        {
            get
            {
                return _deviceList.LastUpdate;
            }
        }

        /// <summary>
        /// An unknown UUID throws KeyNotFoundException, because the list's indexer reads its
        /// dictionary directly.
        /// </summary>
        IDeviceInfo IDeviceManager.Get(string uuid)
        {
            return _deviceList[uuid];
        }

        bool IDeviceManager.CheckHash()
        {
            return Validation.Validator.ValidateAllHash();
        }

        /// <summary>
        /// Writes the whole list to ListFilePath; methods in this class call it after each batch of
        /// changes.
        /// </summary>
        bool IDeviceManager.Save()
        {
            Util.Serializer<DeviceList>.SerializeBin(_deviceList, ListFilePath);
            return true;
        }


        DateTime IDeviceManager.LastCollation
        {
            get
            {
                return _deviceList.LastCollation;
            }
        }

        /// <summary>
        /// Forces a full rescan first so the checks run against current files, then checks every
        /// device and saves the results.
        /// </summary>
        void IDeviceManager.CheckAll( IChecker c)
        {
            ((IDeviceManager)this).UpdateAll(true);
            _deviceList.CheckAllDevices(c);
            ((IDeviceManager)this).Save();
        }

        /// <summary>
        /// UUIDs are copied first because Delete removes entries from the dictionary being
        /// enumerated, and the cache is saved once at the end. ReaderWriterLockSlim is
        /// non-recursive by default, so Delete must not take this lock itself.
        /// </summary>
        bool IDeviceManager.DeleteAll(bool removeFile)
        {
            try
            {
                locker.EnterWriteLock();
                if (_deviceList != null)
                {
                    List<string> uuids = new List<string>();
                    foreach (IDeviceInfo dev in _deviceList.List)
                    {
                        uuids.Add(dev.UUID);
                    }
                    foreach (string uuid in uuids)
                    {
                        ((IDeviceManager)this).Delete(uuid, removeFile);
                    }
                    ((IDeviceManager)this).Save();
                }
            }
            finally
            {
                locker.ExitWriteLock();
            }
            return true;
        }

        void IDeviceManager.Set(object o, bool? watchermode)
        {
        }
    }
}
