namespace Dazzle.Model
{
    /// <summary>
    /// Which store URLs the user may add.
    /// </summary>
    public enum AllowAddStore
    {
        Always,
        HTTPSOnly,
    }
}
