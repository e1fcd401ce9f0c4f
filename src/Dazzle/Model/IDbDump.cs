namespace Dazzle.Model
{
    /// <summary>
    /// Marks an object whose state goes into the host's diagnostic dump.
    /// </summary>
    public interface IDbDump
    {
    }
}
