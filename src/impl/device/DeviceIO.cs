/*
 * Reads, hashes and deletes the device files kept as <UUID>.xml in the data folder beside the
 * program. Read and Hash build the same path from the UUID and return null when the file is
 * absent, so a caller can tell a vanished device apart. The hash is the MD5 of the file bytes
 * written as hex, which lets a caller check later that a file still has the content it was read
 * with.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace jp.co.belnoria.impl.ios.device
{
    // the device files that iOSInspector.exe writes, <UUID>.xml in DeviceDataFolder
    public static class DeviceIO
    {
        public static string DeviceDataFolder
        {
            // Built from the program folder, not the working folder, so it does not depend on
            // where the process was started.
            get { return Path.Combine(Util.Application.GetProgramDirectory(), "data"); }
        }

        private static string DevicePath(string uuid)
        {
            return Path.Combine(DeviceDataFolder, uuid + ".xml");
        }

        // null when the file is gone
        public static Stream Read(string uuid)
        {
            string path = DevicePath(uuid);
            return File.Exists(path) ? ReadFile(path) : null;
        }

        public static Stream ReadFile(string path)
        {
            // The whole file is loaded into memory, so no file handle stays open while the caller
            // reads the stream.
            return new MemoryStream(File.ReadAllBytes(path));
        }

        public static string Hash(string uuid)
        {
            string path = DevicePath(uuid);
            return File.Exists(path) ? FileHash(path) : null;
        }

        public static string FileHash(string path)
        {
            using (Stream stream = File.OpenRead(path))
            {
                return StreamHash(stream);
            }
        }

        public static string StreamHash(Stream stream)
        {
            using (var md5 = MD5.Create())
            {
                // BitConverter writes each byte as two uppercase hex digits joined by dashes, like
                // 0A-1B; dropping the dashes leaves 32 digits for the 16-byte MD5.
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "");
            }
        }

        public static void Delete(string uuid)
        {
            File.Delete(DevicePath(uuid));
        }

        // the file that the collector writes before it moves it in whole
        public static void DeleteTmp(string uuid)
        {
            // Only the copy under tmp is removed; the finished file in DeviceDataFolder stays.
            string tmp = Path.Combine(DeviceDataFolder, "tmp", uuid + ".xml");
            if (File.Exists(tmp))
                File.Delete(tmp);
        }
    }
}
