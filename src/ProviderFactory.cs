/*
 * Creates and tracks delivery-service provider accounts that are stored as registry keys. The
 * constructor builds up to two authenticating web-service stacks once. Each Load or Create picks
 * one stack per account from the configuration flags and the account's cloud setting, wraps it in
 * a DeliveryServicesSet and records the new Provider in the shared Accounts dictionary. Overloads
 * that take Win32 registry keys wrap them for the live registry and delegate to the abstracted
 * overloads. URL checks go through a URL helper built over the primary stack, and Static stays
 * null until InitStaticReference runs.
 */
using Obrotro.DeliveryServices.ResourcesCommon.Contract;
using Dazzle.BaseClassLibrary;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.Model.Authentication;
using Obrotro.DeliveryServices.Clients.AuthManager;
using System;
using System.Collections.Concurrent;
using System.Linq;

namespace Dazzle.DeliveryServicesClient
{
    public class ProviderFactory : IProviderFactory
    {
        /// <summary>
        /// Value of a key's "type" entry that marks the key as belonging to this factory; Load
        /// compares it exactly, so letter case matters.
        /// </summary>
        public const string PROVIDER_TYPE = "DS";

        private readonly IAuthenticatingDeliveryWebService authenticatingWeb;
        /// <summary>
        /// Created only when Config.AuthmanLiteSupported is true at construction time; otherwise it
        /// stays null.
        /// </summary>
        private readonly IAuthenticatingDeliveryWebService AMLAuthenticatingWeb;
        private readonly IResourcesServiceUrlHelper urlHelper = null;

        /// <summary>
        /// Set by InitStaticReference, and each call replaces the previous instance, while the
        /// static Accounts dictionary keeps its entries.
        /// </summary>
        public static ProviderFactory Static { get; private set; }

        /// <summary>
        /// The accounts created or loaded so far, by the full name of their registry key.
        /// </summary>
        public static ConcurrentDictionary<string, Provider> Accounts { get; } = new ConcurrentDictionary<string, Provider>();

        public static void InitStaticReference(IAuthManagerConnection authManagerConnection)
        {
            Static = new ProviderFactory(authManagerConnection);
        }

        public ProviderFactory(IAuthManagerConnection authManagerConnection)
        {
            // Primary stack, used for accounts that meet neither the cloud condition nor the
            // unified-authentication condition in Load and Create.
            authenticatingWeb = new AuthenticatingAuthManDeliveryWebService(authManagerConnection, new BasicAuthManDeliveryWebService());   

            this.urlHelper = new ResourcesServiceUrlHelper(new DeliveryServicesSet(authenticatingWeb));

            if (Config.AuthmanLiteSupported)
            {
                AMLAuthenticatingWeb = new AuthenticatingAMLDeliveryWebService(new BasicAMLDeliveryWebService(null));
            }
        }

        // Everything after this point is given the chance to reference the AuthManagerConnection via the parent,
        // and DS logic will only be exercised for providers of type PROVIDER_TYPE
        public IProvider Load(IGlobalState state, Microsoft.Win32.RegistryKey key)
        {
            return Load(state, LiveRegistry.Static, LiveRegistryKey.Wrap(key));
        }

        public IProvider Load(IGlobalState state, IRegistry registry, IRegistryKey key)
        {
            if (key == null)
            {
                return null;
            }
            // With null as the default, a missing "type" value falls through to the null return
            // below.
            var typeValue = key.GetValue("type", null);

            // Non-string values and any string other than PROVIDER_TYPE are rejected.
            if (typeValue != null && typeValue is string && (string)typeValue == PROVIDER_TYPE)
            {
                ProviderRegistryConfig providerRegistryConfig = new ProviderRegistryConfig(registry, key);
                // Because && binds tighter than ||, the AML stack is chosen when lite support is
                // on and the stored cloud flag is true, or whenever unified authentication is
                // enabled; a cloud flag with no value counts as false.
                var authenticatingWebService = Config.AuthmanLiteSupported && providerRegistryConfig.IsCloudAccount.HasValue && providerRegistryConfig.IsCloudAccount.Value || Config.IsUnifiedAuthenticationEnabled ? AMLAuthenticatingWeb : authenticatingWeb;

                // The indexer assignment adds or replaces the entry for this key's full name, so
                // reloading the same key overwrites the earlier Provider; the assigned Provider is
                // then returned.
                return Accounts[key.Name] = new Provider(state, key, providerRegistryConfig, new DeliveryServicesSet(authenticatingWebService));
            }

            // null means the IProviderFactory's Static reference should discard it
            return null;
        }

        // Everything after this point is given the chance to reference the AuthManagerConnection via the parent,
        // and DS logic will only be exercised for providers of type PROVIDER_TYPE
        public IProvider Create(IGlobalState state, Microsoft.Win32.RegistryKey parentKey, string name, string configURL, string fromAdmin, bool isCloudAccount = false , bool isCustomPortal = false, bool isDiscoveredByEmail = false, string sourceAddress = "", string publicGACSEndpoint = "", string privateEndpoint = "", string gacsStoreAdditionAllowedType = "")
        {
            // Custom portals are refused before any registry key is written.
            if (isCustomPortal)
            {
                return null;
            }
            // The wrapper's privateEndpoint argument is passed on as the privateGACSEndpoint
            // parameter.
            return Create(state, LiveRegistry.Static, LiveRegistryKey.Wrap(parentKey), name, configURL, fromAdmin, isCloudAccount, isDiscoveredByEmail, sourceAddress, publicGACSEndpoint, privateEndpoint, gacsStoreAdditionAllowedType);
        }

        public IProvider Create(IGlobalState state, IRegistry registry, IRegistryKey parentKey, string name, string configURL, string fromAdmin, bool isCloudAccount = false, bool isDiscoveredByEmail = false, string sourceAddress = "", string publicGACSEndpoint = "", string privateGACSEndpoint = "", string gacsStoreAdditionAllowedType = "")
        {
            using (Tracer.DServices.Block("ProviderFactory.Create name={0} url={1} adm={2} iscloud={3}", name, configURL, fromAdmin, isCloudAccount))
            {
                // Rejecting a bad URL here returns null before any subkey is created.
                if (!ValidateURLFormat(configURL))
                {
                    return null;
                }

                if (Config.AllowAddStore == AllowAddStore.HTTPSOnly)
                {
                    // Runs only after the format check, so the Uri constructor gets a string the
                    // helper already accepted; the scheme comparison ignores case.
                    Uri url = new Uri(configURL);

                    if (url.Scheme.ToLowerInvariant() != "https")
                        return null;
                }

                string storeID = Utils.StoreIdFromStoreName(name);
                // Chooses a subkey name not yet used under parentKey, so a new store never reuses
                // an existing store's key.
                string uniqueStoreId = MakeUniqueId(storeID, parentKey);

                Tracer.DServices.Trace("Uniquified id={0}", uniqueStoreId);

                using (var actualKey = parentKey.CreateSubKey(uniqueStoreId))
                {
                    // Written before the config is filled in, so that a later Load of this key
                    // recognises it as a provider of this type.
                    actualKey.SetValue("type", PROVIDER_TYPE);

                    ProviderRegistryConfig cfg = new ProviderRegistryConfig(registry, actualKey);
                    cfg.FriendlyName = name;
                    cfg.ConfigUrl = configURL;
                    cfg.IsDiscoveredByEmail = isDiscoveredByEmail;
                    cfg.SourceAddress = sourceAddress;
                    cfg.ConfiguredByAdministrator = fromAdmin;
                    cfg.IsCloudAccount = isCloudAccount;
                    cfg.PublicGACSEndpoint = publicGACSEndpoint;
                    cfg.PrivateGACSEndpoint = privateGACSEndpoint;
                    cfg.GacsStoreAdditionAllowType = gacsStoreAdditionAllowedType;

                    // Same choice as in Load, but driven by the isCloudAccount argument instead of
                    // the stored value.
                    var authenticatingWebService = Config.AuthmanLiteSupported && isCloudAccount || Config.IsUnifiedAuthenticationEnabled ? AMLAuthenticatingWeb : authenticatingWeb;
                    return Accounts[actualKey.Name] = new Provider(state, actualKey, cfg, new DeliveryServicesSet(authenticatingWebService));
                }

            }
        }

        // if no subkeys match baseid, returns baseid
        public static string MakeUniqueId(string baseid, IRegistryKey parentKey)
        {
            string currentId = baseid;
            int counter = 0;
            var children = parentKey.GetSubKeyNames();
            // The comparison ignores case, and the counter is always appended to the original
            // base, e.g. base "Store" with existing "store" and "Store1" tries "Store1" and then
            // returns "Store2".
            while (children.Contains(currentId, StringComparer.OrdinalIgnoreCase))
            {
                counter++;
                currentId = baseid + counter.ToString();
            }
            return currentId;
        }

        public bool ValidateURLFormat(string configURL)
        {
            // Create calls this to reject a configURL before any registry change.
            return this.urlHelper.IsFormatValid(configURL);
        }

        // primarily used from the Add Store flow
        public ValidateURLStatus ValidateURLEnteredByUser(string configURL, out string actualUrl, bool useNetwork)
        {
            using (Dazzle.Logger.Tracer.DServices.Block("ValidateURLEnteredByUser {0}", configURL))
            {
                // ShareFile regression
                // simple heuristic to catch when they tried to enter the config.xml url as we do not support that right with v2.1.0
                if (string.IsNullOrEmpty(configURL) || configURL.IndexOf("config.xml", 0, StringComparison.CurrentCultureIgnoreCase) != -1)
                {
                    // Empty input, or a URL containing "config.xml" in any letter case, is
                    // rejected with actualUrl cleared before the helper is consulted.
                    actualUrl = null;
                    return ValidateURLStatus.InvalidUrl;
                }

                if (useNetwork)
                {
                    // With network use allowed, the helper's ping status and resolved URL are
                    // returned unchanged.
                    var status = this.urlHelper.ValidateUrlWithServerPing(configURL, out actualUrl);
                    Dazzle.Logger.Tracer.DServices.Trace("Validation returned {0}, {1}", status, actualUrl);
                    return status;
                }
                else
                {
                    // Without network use, only normalization runs, and a null result from
                    // NormalizeUrl is the only failure on this path.
                    actualUrl = this.urlHelper.NormalizeUrl(configURL);

                    if (actualUrl == null)
                    {
                        return ValidateURLStatus.InvalidUrl;
                    }

                    return ValidateURLStatus.Valid;
                }
            }
        }
    }
}
