namespace Dazzle.Model
{
    /// <summary>
    /// A provider that launches resources through ICA files. Its members come with the code that
    /// calls them.
    /// </summary>
    public interface IICAProvider
    {
    }
}
