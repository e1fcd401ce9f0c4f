namespace Dazzle.Model
{
    /// <summary>
    /// A provider of resources: one store account of the user. Its members come with the code
    /// that calls them.
    /// </summary>
    public interface IProvider
    {
    }
}
