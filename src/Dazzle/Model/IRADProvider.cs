namespace Dazzle.Model
{
    /// <summary>
    /// A provider that launches resources through RADE files.
    /// </summary>
    public interface IRADProvider
    {
        /// <summary>
        /// The RADE file from the resource's RADE launch URL.
        /// </summary>
        string GetRadFile(IResource resource, bool allowCredUi);

        /// <summary>
        /// The RADE file from a RADE launch URL.
        /// </summary>
        string GetRadFile(string launchUrl, bool allowCredUi);
    }
}
