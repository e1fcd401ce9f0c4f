namespace Dazzle.Model
{
    /// <summary>
    /// Creates and loads the accounts of one provider type. Its members come with the code that
    /// calls them.
    /// </summary>
    public interface IProviderFactory
    {
    }
}
