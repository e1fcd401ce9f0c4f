/*
 * Creates and reloads Custom Portal provider entries stored as registry subkeys. Create checks
 * that the config URL uses https, then picks a subkey name not already used under the parent. It
 * writes a "type" marker and the provider settings there and wraps the key in a
 * CustomPortalProvider. Load rebuilds a provider only from a subkey whose marker matches. The
 * public overloads wrap Microsoft.Win32 keys with LiveRegistryKey and delegate to the
 * IRegistry-based overloads. The shared instance in Static exists only after InitStaticReference
 * has run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.Model;
using Microsoft.Win32;
using Obrotro.DeliveryServices.Clients.AuthManager;

namespace Dazzle.DeliveryServicesClient
{
    public class CustomPortalProviderFactory : IProviderFactory
    {
        /// <summary>
        /// Create writes this value under "type" and Load compares it exactly, so changing it makes
        /// Load return null for entries already stored.
        /// </summary>
        public const string PROVIDER_TYPE = "CustomPortal";

        /// <summary>
        /// Stays null until InitStaticReference is called, and each call replaces the instance.
        /// </summary>
        public static CustomPortalProviderFactory Static { get; private set; }

        public static void InitStaticReference()
        {
            CustomPortalProviderFactory.Static = new CustomPortalProviderFactory();
        }

        /// <summary>
        /// Subkey names are read once and compared ignoring case, and a number is appended until
        /// the name is free. For example, with base "Store" and existing keys "Store" and "store1",
        /// "Store" is taken, "Store1" matches "store1", and the result is "Store2".
        /// </summary>
        public static string MakeUniqueId(string baseid,IRegistryKey parentKey)
        {
            string uniqueId = baseid;
            int index = 0;

            IList<string> subkeyNames = parentKey.GetSubKeyNames();
            while (subkeyNames.Contains(uniqueId, StringComparer.OrdinalIgnoreCase))
            {
                index++;
                uniqueId = baseid + index.ToString();
            }

            return uniqueId;
        }

        /// <summary>
        /// Returns null when the caller does not ask for a custom portal, so no subkey is created
        /// for other provider types.
        /// </summary>
        public IProvider Create(IGlobalState state, RegistryKey parentKey, string name, string configURL, string fromAdmin, bool isCloudAccount = false, bool isCustomPortal = true, bool isDiscoveredByEmail = false, string email = "", string publicGACSEndpoint = "", string privateGACSEndpoint = "", string gacsStoreAdditionAllowedType = "")
        {
            if (!isCustomPortal)
            {
                return null; // invalid provider type
            }

            // The email argument fills the address parameter, which ends up as the stored
            // SourceAddress.
            return Create(state,LiveRegistry.Static,LiveRegistryKey.Wrap(parentKey),name,configURL,fromAdmin, email, publicGACSEndpoint, privateGACSEndpoint, gacsStoreAdditionAllowedType);
        }

        private IProvider Create(IGlobalState state, IRegistry registry, IRegistryKey parentKey, string name, string configURL, string fromAdmin, string address, string publicGACSEndpoint = "", string privateGACSEndpoint = "", string gacsStoreAdditionAllowedType = "")
        {
            // A malformed or relative URL throws here. A scheme other than https returns null
            // before any registry write, so a rejected URL leaves no subkey behind.
            var configURI = new Uri(configURL);
            if (configURI.Scheme.ToLowerInvariant() != "https")
            {
                return null; // invalid for Custom Portal
            }
            // The store name is first turned into a store id, and that id is then made unique
            // among the parent's existing subkeys.
            string uniqueId = MakeUniqueId(Utils.StoreIdFromStoreName(name), parentKey);

            using (IRegistryKey key = parentKey.CreateSubKey(uniqueId))
            {
                key.SetValue("type", PROVIDER_TYPE);

                var config = new ProviderRegistryConfig(registry, key);
                config.FriendlyName = name;
                config.ConfigUrl = configURL;
                config.ConfiguredByAdministrator = fromAdmin;
                // Custom portal entries are always stored as not being cloud accounts.
                config.IsCloudAccount = false;
                config.PublicGACSEndpoint = publicGACSEndpoint;
                config.PrivateGACSEndpoint = privateGACSEndpoint;
                config.SourceAddress = address;
                config.GacsStoreAdditionAllowType = gacsStoreAdditionAllowedType;

                return new CustomPortalProvider(state, key, configURL, config);
            }
        }

        public IProvider Load(IGlobalState state, RegistryKey key)
        {
            return Load(state, LiveRegistry.Static, LiveRegistryKey.Wrap(key));
        }

        /// <summary>
        /// Returns null for a null key, a missing or non-string "type" value, or any other provider
        /// type. The provider's URL comes from the stored config rather than from a parameter.
        /// </summary>
        public IProvider Load(IGlobalState state, IRegistry registry, IRegistryKey key)
        {
            if (key == null)
            {
                return null;
            }

            object obj = key.GetValue("type");
            if ((obj != null) && (obj is string) && (((string)obj) == PROVIDER_TYPE))
            {
                var config = new ProviderRegistryConfig(registry, key);
                return new CustomPortalProvider(state, key, config.ConfigUrl, config);
            }

            return null; // type was not CustomPortal
        }

        /// <summary>
        /// Every URL is reported as valid and echoed back unchanged, whatever the network flag
        /// says.
        /// </summary>
        public ValidateURLStatus ValidateURLEnteredByUser(string configURL, out string actualURLValidated, bool useNetwork)
        {
            actualURLValidated = configURL;
            return ValidateURLStatus.Valid;
        }

        /// <summary>
        /// Accepts any string, so URL format is only checked later, when Create parses the URL and
        /// requires https.
        /// </summary>
        public bool ValidateURLFormat(string configURL)
        {
            return true;
        }
    }

}
