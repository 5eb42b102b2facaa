using System;
using System.IO;
using Microsoft.Win32;

namespace Util
{
    public static class Application
    {
        // the folder of the program (devTANC.exe), also where a host runs a shadow copy of it
        public static string GetProgramDirectory()
        {
            return Path.GetDirectoryName(new Uri(typeof(Application).Assembly.CodeBase).LocalPath);
        }

        // 64-bit iTunes registers itself in the 64-bit registry view
        public static bool iTunesIs64()
        {
            if (!Environment.Is64BitOperatingSystem)
                return false;
            using (RegistryKey root = RegistryKey.OpenBaseKey(RegistryHive.LocalMachine, RegistryView.Registry64))
            using (RegistryKey key = root.OpenSubKey(@"SOFTWARE\Apple Computer, Inc.\iTunes"))
            {
                return key != null;
            }
        }
    }
}
