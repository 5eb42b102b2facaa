// Stand-in for the maker's licence library (LicenseReader), which can't be had here.
// It finds no licence and always refuses: no expiry date (DateTime.MinValue), -1 devices
// allowed (0 would read as unlimited), no device registered, and Consume registers nothing.
// No key, licence file or setting changes that.
using System;

namespace jp.co.belnoria.impl.ios.license
{
    public class LicenseReader
    {
        public void Initialize()
        {
        }

        public DateTime Expire
        {
            get { return DateTime.MinValue; }
        }

        public int NumberOfDevices
        {
            get { return -1; }
        }

        public int TotalNumberOfDevices
        {
            get { return 0; }
        }

        public void Consume(Tuple<string, string, DateTime>[] devices)
        {
        }
    }
}
