namespace Dazzle.BaseClassLibrary.Registry
{
    /// <summary>
    /// The registry of the running system.
    /// </summary>
    public class LiveRegistry : IRegistry
    {
        public static readonly LiveRegistry Static = new LiveRegistry();

        private LiveRegistry()
        {
        }

        public object GetValue(string keyName, string valueName)
        {
            return Microsoft.Win32.Registry.GetValue(keyName, valueName, null);
        }

        public void SetValue(string keyName, string valueName, object value)
        {
            Microsoft.Win32.Registry.SetValue(keyName, valueName, value);
        }
    }
}
