using Microsoft.Win32;

namespace Dazzle.BaseClassLibrary.Utility
{
    /// <summary>
    /// Keeps the device id the store assigned, in HKCU\Software\Dazzle, value DeviceId.
    /// </summary>
    public class DeviceIdHelper
    {
        private const string KeyPath = @"Software\Dazzle";
        private const string ValueName = "DeviceId";

        public void StoreDeviceId(string deviceId)
        {
            using (RegistryKey key = Microsoft.Win32.Registry.CurrentUser.CreateSubKey(KeyPath))
            {
                key.SetValue(ValueName, deviceId);
            }
        }
    }
}
