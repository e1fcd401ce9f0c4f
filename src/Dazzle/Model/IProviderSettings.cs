namespace Dazzle.Model
{
    /// <summary>
    /// The settings a store hands to the accounts of its users.
    /// </summary>
    public interface IProviderSettings
    {
        /// <summary>
        /// True once the settings have been loaded from the store.
        /// </summary>
        bool IsLoaded { get; }
    }
}
