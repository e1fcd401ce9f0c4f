namespace Dazzle.Model
{
    /// <summary>
    /// The host's UI thread dispatcher, handed to a provider. Its members come with the code that
    /// calls them.
    /// </summary>
    public interface IDispatcher
    {
    }
}
