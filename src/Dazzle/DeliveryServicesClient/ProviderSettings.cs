using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// The settings a store hands to the accounts of its users, kept as the text the store sent.
    /// </summary>
    public class ProviderSettings : IProviderSettings
    {
        private readonly string settings;

        /// <summary>
        /// settings is the text the store sent; null when nothing has been loaded yet.
        /// </summary>
        public ProviderSettings(string settings)
        {
            this.settings = settings;
        }

        public bool IsLoaded
        {
            get { return settings != null; }
        }
    }
}
