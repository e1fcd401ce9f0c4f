using System;
using System.IO;
using System.Linq;
using System.Text;
using Dazzle.BaseClassLibrary.Shims;
using Dazzle.DeliveryServicesClient;
using Dazzle.Model;
using Newtonsoft.Json.Linq;

namespace UtilityDotNet
{
    /// <summary>
    /// What the app knows about its primary store and its device.
    /// </summary>
    public class CWAHelper
    {
        /// <summary>
        /// The primary store, as the receiver names it, among the accounts ProviderFactory keeps.
        /// requiresClientAuthentication is what the store's last saved GACS settings say, and
        /// "False" until the store has any.
        /// </summary>
        public StoreInfo GetPrimaryStoreInfo()
        {
            var primaryStoreID = new StringBuilder(256);
            AppReceiver.GetPrimaryStore(primaryStoreID, 256);
            string serviceRecordId = primaryStoreID.ToString();
            Provider primary = ProviderFactory.Accounts.Values.FirstOrDefault(p => serviceRecordId.Length > 0
                && serviceRecordId.Equals(p.ServiceRecordId, StringComparison.OrdinalIgnoreCase));
            if (primary == null)
            {
                return new StoreInfo();
            }

            string requiresClientAuthentication = bool.FalseString;
            string settingsFile = Path.Combine(Config.AnthemStoreDirectory, Constants.GacsSettingsFileName);
            if (File.Exists(settingsFile))
            {
                JObject settings = JObject.Parse(File.ReadAllText(settingsFile));
                if ((string)settings["storeId"] == primary.ID)
                {
                    requiresClientAuthentication = (string)settings["requiresClientAuthentication"];
                }
            }

            return new StoreInfo
            {
                serviceRecordId = primary.ServiceRecordId,
                StoreId = primary.ID,
                configUrl = primary.ConfigURL,
                authDomain = primary.RegistryConfig.CustomerId,
                PublicGACSEndpoint = primary.GetPublicGACSSettingsEndpoint(),
                PrivateGACSEndpoint = primary.GetPrivateGACSSettingsEndpoint(),
                requiresClientAuthentication = requiresClientAuthentication
            };
        }

        /// <summary>
        /// The device id the store assigned to this client, or null before it assigned one.
        /// </summary>
        public string GetClientIdForWindows()
        {
            return new Dazzle.BaseClassLibrary.Utility.DeviceIdHelper().GetDeviceId();
        }
    }
}
