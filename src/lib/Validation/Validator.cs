using System.Linq;
using jp.co.belnoria.impl.ios.device;
using jp.co.belnoria.ios.device;

namespace jp.co.belnoria.ios.Validation
{
    public static class Validator
    {
        // the device file still has the hash it was read with
        public static bool ValidateHash(IDeviceInfo device)
        {
            return DeviceIO.Hash(device.UUID) == device.Hash;
        }

        public static bool ValidateAllHash()
        {
            return DeviceManagerFactory.newFactory(null).newManager().List().All(ValidateHash);
        }
    }
}
