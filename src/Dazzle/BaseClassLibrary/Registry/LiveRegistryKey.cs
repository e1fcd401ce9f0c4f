using Microsoft.Win32;

namespace Dazzle.BaseClassLibrary.Registry
{
    /// <summary>
    /// An IRegistryKey over a key of the running system's registry.
    /// </summary>
    public class LiveRegistryKey : IRegistryKey
    {
        private readonly RegistryKey _key;

        private LiveRegistryKey(RegistryKey key)
        {
            _key = key;
        }

        /// <summary>
        /// Null gives null, so a key that failed to open stays recognisable.
        /// </summary>
        public static IRegistryKey Wrap(RegistryKey key)
        {
            return key == null ? null : new LiveRegistryKey(key);
        }

        public string Name
        {
            get { return _key.Name; }
        }

        public object GetValue(string name)
        {
            return _key.GetValue(name);
        }

        public object GetValue(string name, object defaultValue)
        {
            return _key.GetValue(name, defaultValue);
        }

        public void SetValue(string name, object value)
        {
            _key.SetValue(name, value);
        }

        public IRegistryKey CreateSubKey(string subkey)
        {
            return Wrap(_key.CreateSubKey(subkey));
        }

        public string[] GetSubKeyNames()
        {
            return _key.GetSubKeyNames();
        }

        public void Dispose()
        {
            _key.Dispose();
        }
    }
}
