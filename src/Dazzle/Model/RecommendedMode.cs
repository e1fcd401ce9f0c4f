namespace Dazzle.Model
{
    /// <summary>
    /// How the store recommends running a RADE resource.
    /// </summary>
    public enum RecommendedMode
    {
        None,
        Online,
        Offline
    }
}
