using Dazzle.BaseClassLibrary.Registry;

namespace Dazzle.BaseClassLibrary.Utility
{
    /// <summary>
    /// Keeps the device id the store assigned, in HKCU\Software\Dazzle, value DeviceId.
    /// </summary>
    public class DeviceIdHelper
    {
        private const string KeyName = @"HKEY_CURRENT_USER\Software\Dazzle";
        private const string ValueName = "DeviceId";

        public void StoreDeviceId(string deviceId)
        {
            LiveRegistry.Static.SetValue(KeyName, ValueName, deviceId);
        }

        public string GetDeviceId()
        {
            return LiveRegistry.Static.GetValue(KeyName, ValueName) as string;
        }
    }
}
