namespace Dazzle.Model
{
    /// <summary>
    /// A provider that launches resources through RADE files. Its members come with the code that
    /// calls them.
    /// </summary>
    public interface IRADProvider
    {
    }
}
