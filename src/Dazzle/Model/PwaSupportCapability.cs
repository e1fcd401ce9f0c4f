namespace Dazzle.Model
{
    /// <summary>
    /// Whether the host shows stores as progressive web apps.
    /// </summary>
    public enum PwaSupportCapability
    {
        None,
    }
}
