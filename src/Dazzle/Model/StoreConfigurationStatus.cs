namespace Dazzle.Model
{
    /// <summary>
    /// The status with which a store was configured. Its values come with the code that uses them.
    /// </summary>
    public enum StoreConfigurationStatus
    {
    }
}
