using System;

namespace Dazzle.BaseClassLibrary.Registry
{
    /// <summary>
    /// An open registry key; disposing it closes the key.
    /// </summary>
    public interface IRegistryKey : IDisposable
    {
        /// <summary>
        /// The key's full name, starting with its hive, e.g. HKEY_CURRENT_USER\Software\Dazzle.
        /// It stays usable after the key is closed, through IRegistry.
        /// </summary>
        string Name { get; }

        /// <summary>
        /// The value, or null when the key has no value of that name.
        /// </summary>
        object GetValue(string name);

        /// <summary>
        /// The value, or defaultValue when the key has no value of that name.
        /// </summary>
        object GetValue(string name, object defaultValue);

        void SetValue(string name, object value);

        /// <summary>
        /// Opens the subkey for writing, creating it when it does not exist.
        /// </summary>
        IRegistryKey CreateSubKey(string subkey);

        string[] GetSubKeyNames();
    }
}
