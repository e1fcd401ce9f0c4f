namespace Dazzle.BaseClassLibrary.Registry
{
    /// <summary>
    /// The registry as a whole, so that code reading it can be given another one.
    /// </summary>
    public interface IRegistry
    {
        /// <summary>
        /// The value in the key of that full name (as IRegistryKey.Name gives it), or null when
        /// the key or the value does not exist. The key is opened for this call only.
        /// </summary>
        object GetValue(string keyName, string valueName);

        /// <summary>
        /// Writes the value into the key of that full name, creating the key when it does not exist.
        /// </summary>
        void SetValue(string keyName, string valueName, object value);
    }
}
