namespace Dazzle.Model
{
    /// <summary>
    /// How the last refresh of a store's resources went. Its members come with the code that uses
    /// them.
    /// </summary>
    public class LastRefreshStatus
    {
    }
}
