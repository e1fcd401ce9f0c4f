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
    }
}
