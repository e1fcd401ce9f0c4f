/*
 * Fetches app configuration settings for the primary store when a feature flag is on, and fetches
 * them again every six hours and after relevant login or store-add events. Register checks the
 * flag, subscribes the event handlers, fetches once and starts the shared timer. Each fetch goes
 * down a pre-auth or a post-auth path. The path is chosen by the store's
 * requiresClientAuthentication string, or fixed by the event that triggered it. The post-auth path
 * first gets a secondary token. Both paths serialize store details and GACS headers to JSON and
 * pass the JSON to ConfigUtils.FetchAppConfigV2Settings.
 */
using System;
using System.Collections.Generic;
using System.Timers;
using System.Text;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// All state is static, so the timer and helper are shared by every event handler and every
    /// timer tick.
    /// </summary>
    public static class GacsHandler
    {
        // 6 hours
        private const int settingsTimerInterval = 21600000;
        /// <summary>
        /// Null until StartSettingsTimer first runs; it is replaced by a new timer only when it is
        /// not currently enabled.
        /// </summary>
        private static Timer settingsTimer;
        /// <summary>
        /// One shared helper used both to look up the primary store and to get the client device id
        /// for request headers.
        /// </summary>
        private static readonly UtilityDotNet.CWAHelper cwaHelper = new UtilityDotNet.CWAHelper();

        // Register
        public static void Register()
        {
            // A failure at any step skips the steps after it. For example, an exception from the
            // flag check means no event handlers are registered and no timer starts.
            try
            {
                // Initialize feature flag helper
                Obrotro.FeatureFlagsWrapper.FeatureFlagHelper.Init("");

                // Is GACS support feature flag enabled
                bool isGacsSupportEnabled = Obrotro.FeatureFlagsWrapper.FeatureFlagHelper.isAuthenticatedGACSSupportEnabled();
                // When the flag is off, nothing is subscribed and no fetch or timer ever happens
                // through this class.
                Tracer.Misc.Trace($"Is authenticated GACS support feature flag enabled: {isGacsSupportEnabled}.");

                // If GACS support feature flag is not enabled
                if (!isGacsSupportEnabled)
                {
                    // Don't proceed further
                    return;
                }

                // Handling the store addition flow finished event
                Shared.EventManager.Register("AddAccountFlowFinished", (s, e) =>
                {
                    // The sender is ignored; the handler works only from the event args.
                    FetchSettingsAfterStoreAdditionPeriodically(e);
                });

                // Handling the login flow finished event
                Shared.EventManager.Register("LoginFinished", (s, e) =>
                {
                    // Login finishing leads to a post-auth fetch, while store addition leads to a
                    // pre-auth fetch.
                    FetchSettingsAfterLoginPeriodically(e);
                });

                // Handling the exit and reset-uninstall events
                Shared.EventManager.Register(new List<string>() { "Exit", "ResetOrUninstall" }, (s, e) =>
                {
                    // Exit and reset/uninstall share one handler that only stops the periodic
                    // refresh.
                    KillSettingsTimer();
                });

                // Fetch settings on GACS support registration
                FetchSettings();

                // Start settings timer
                StartSettingsTimer();
            }
            catch (Exception ex)
            {
                // This catch covers flag initialization, event registration, the initial fetch and
                // the timer start alike.
                Tracer.DServices.Error($"Error occurred while force syncing GACS V2 settings on CWA start: {ex}.");
            }
        }

        // Fetch settings after store addition periodically
        private static void FetchSettingsAfterStoreAdditionPeriodically(EventArgs e)
        {
            // Does nothing unless the args are AddAccountFlowFinishedEventArgs and the added store
            // is the primary store.
            try
            {
                if (e is Shared.AddAccountFlowFinishedEventArgs eventData)
                {
                    // When there is no primary store, the null-conditional below yields null and
                    // the case-insensitive Equals returns false, so nothing is fetched.
                    UtilityDotNet.StoreInfo primaryStoreInfo = cwaHelper.GetPrimaryStoreInfo();
                    Tracer.DServices.Trace($"Fetch settings after store add (srId: {eventData.serviceRecordId}), primary store srId: {primaryStoreInfo?.serviceRecordId}.");

                    // If added store is primary store
                    if (eventData.serviceRecordId.Equals(primaryStoreInfo?.serviceRecordId, StringComparison.OrdinalIgnoreCase))
                    {
                        // Fetch pre-auth config
                        string storeInfoJson = GetStoreInfoJsonForPreAuthCall(primaryStoreInfo);
                        // Always takes the pre-auth path here, without checking the store's
                        // requiresClientAuthentication value.
                        ConfigUtils.FetchAppConfigV2Settings(storeInfoJson);
                        // Keeps the six-hour refresh running. If the timer is already enabled this
                        // returns early, so repeated events do not stack timers.
                        StartSettingsTimer();
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while fetching V2 GACS settings after store addition: {ex}.");
            }
        }

        // Fetch settings after login periodically
        private static void FetchSettingsAfterLoginPeriodically(EventArgs e)
        {
            try
            {
                // Same pattern as the store-add handler, but it matches on the login's service
                // record id and always takes the post-auth path.
                if (e is Shared.LoginFinishedEventArgs eventData)
                {
                    UtilityDotNet.StoreInfo primaryStoreInfo = cwaHelper.GetPrimaryStoreInfo();
                    Tracer.DServices.Trace($"Fetch settings after login to store (srId: {eventData.loginInfo.serviceRecordId}), primary store srId: {primaryStoreInfo?.serviceRecordId}.");

                    // If logged into the primary store
                    if (eventData.loginInfo.serviceRecordId.Equals(primaryStoreInfo?.serviceRecordId, StringComparison.OrdinalIgnoreCase))
                    {
                        // Fetch post-auth config
                        FetchV2PostAuthSettings(primaryStoreInfo);
                        // As after store addition, this only creates a timer when none is running.
                        StartSettingsTimer();
                    }
                }
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while fetching V2 GACS settings after login: {ex}.");
            }
        }

        // Fetch settings
        private static void FetchSettings()
        {
            // Entry point for both Register and every timer tick, so it runs on a thread-pool
            // thread when the timer fires.
            try
            {
                UtilityDotNet.StoreInfo primaryStoreInfo = cwaHelper.GetPrimaryStoreInfo();
                Tracer.DServices.Trace($"Primary store srId: {primaryStoreInfo.serviceRecordId}, Gacs requiresClientAuthentication: {primaryStoreInfo.requiresClientAuthentication}.");

                // If primary store is not present
                if (primaryStoreInfo.serviceRecordId is null)
                {
                    // No need to proceed further
                    return;
                }

                // Store current requires client auth flag
                string initialRequiredClientAuthFlag = primaryStoreInfo.requiresClientAuthentication;

                // Fetch settings based on require client auth flag
                FetchSettingsBasedOnRequireAuthFlag(primaryStoreInfo);

                // Get the latest primary store info
                primaryStoreInfo = cwaHelper.GetPrimaryStoreInfo();
                // The first fetch may change the stored flag, so the store info is read again here
                // rather than reusing the earlier object.
                string updatedRequiredClientAuthFlag = primaryStoreInfo.requiresClientAuthentication;

                // If require client auth flag has changed
                if (!initialRequiredClientAuthFlag.Equals(updatedRequiredClientAuthFlag, StringComparison.OrdinalIgnoreCase))
                {
                    // Re-fetch settings based on updated require client auth flag
                    FetchSettingsBasedOnRequireAuthFlag(primaryStoreInfo);
                }
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while fetching settings: {ex}.");
            }
        }

        // Fetch settings based on requires client auth flag
        private static void FetchSettingsBasedOnRequireAuthFlag(UtilityDotNet.StoreInfo primaryStoreInfo)
        {
            // Compares against bool.TrueString and bool.FalseString case-insensitively, so "true"
            // or "FALSE" also match. Any other value, including null or empty, fetches nothing.
            try
            {
                // If our requires authentication flag is true
                if (bool.TrueString.Equals(primaryStoreInfo.requiresClientAuthentication, StringComparison.OrdinalIgnoreCase))
                {
                    // Get post auth settings
                    FetchV2PostAuthSettings(primaryStoreInfo);
                }

                // If our requires authentication flag is false
                else if (bool.FalseString.Equals(primaryStoreInfo.requiresClientAuthentication, StringComparison.OrdinalIgnoreCase))
                {
                    // Get pre auth settings
                    FetchV2PreAuthSettings(primaryStoreInfo);
                }
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occured while fetching settings based on requiresClientAuthentication flag: {ex}.");
            }
        }

        // Fetch v2 post auth settings
        private static void FetchV2PostAuthSettings(UtilityDotNet.StoreInfo primaryStoreInfo)
        {
            // Builds a LoginInfo with only the three fields that GetSecondaryToken checks.
            try
            {
                // Get secondary token
                Shared.LoginInfo loginInfo = new Shared.LoginInfo
                {
                    configUrl = primaryStoreInfo.configUrl,
                    authDomain = primaryStoreInfo.authDomain,
                    privateGacsEndPoint = primaryStoreInfo.PrivateGACSEndpoint
                };

                string secondaryToken = GetSecondaryToken(loginInfo);
                // An empty or whitespace token means the fetch is skipped entirely; no pre-auth
                // fallback is tried.
                if (!string.IsNullOrWhiteSpace(secondaryToken))
                {
                    string storeInfoJson = GetStoreInfoJsonForPostAuthCall(secondaryToken, primaryStoreInfo);
                    ConfigUtils.FetchAppConfigV2Settings(storeInfoJson);
                }
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while fetching post auth GACS settings: {ex}.");
            }
        }

        // Fetch v2 pre-auth settings
        private static void FetchV2PreAuthSettings(UtilityDotNet.StoreInfo primaryStoreInfo)
        {
            // Fetch settings
            string storeInfoJson = GetStoreInfoJsonForPreAuthCall(primaryStoreInfo);
            // This has no try/catch of its own, so its exceptions reach the catch in
            // FetchSettingsBasedOnRequireAuthFlag.
            ConfigUtils.FetchAppConfigV2Settings(storeInfoJson);
        }

        // Get store info json for pre-auth call
        private static string GetStoreInfoJsonForPreAuthCall(UtilityDotNet.StoreInfo primaryStoreInfo)
        {
            // Stays empty if building the JSON throws, and that empty string is still traced and
            // returned to the caller.
            string storeInfoJson = string.Empty;
            try
            {
                // Reduces the config URL to scheme, host and port; this value is used both as
                // ConfigUrl and inside the encoded client URL header.
                string configUrlWithPort = GetConfigUrlWithPort(primaryStoreInfo.configUrl);
                // AuthCall false and the absence of an Authorization header are what mark this as
                // the pre-auth request.
                storeInfoJson = Newtonsoft.Json.JsonConvert.SerializeObject(new Shared.StoreInformation
                {
                    PublicGACSEndpoint = primaryStoreInfo.PublicGACSEndpoint,
                    PrivateGACSEndpoint = primaryStoreInfo.PrivateGACSEndpoint,
                    StoreId = primaryStoreInfo.StoreId,
                    ConfigUrl = configUrlWithPort,
                    AuthCall = false,

                    GacsHeaders = new Shared.GacsHeaders
                    {
                        ObrotroAuthdomain = primaryStoreInfo.authDomain,
                        ObrotroClientUrl = GetEncodedClientUrl(configUrlWithPort),
                        ObrotroClientDeviceId = cwaHelper.GetClientIdForWindows(),
                    }
                });
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while preparing store info json for pre auth GACS settings: {ex}.");
            }

            Tracer.DServices.Trace($"Store info json for pre auth GACS settings: {storeInfoJson}.");
            return storeInfoJson;
        }

        // Get store info json for post auth call
        private static string GetStoreInfoJsonForPostAuthCall(string secondaryToken, UtilityDotNet.StoreInfo primaryStoreInfo)
        {
            string storeInfoJson = string.Empty;
            try
            {
                string configUrlWithPort = GetConfigUrlWithPort(primaryStoreInfo.configUrl);
                // Same fields as the pre-auth JSON, except AuthCall is true and the headers below
                // add the token.
                Shared.StoreInformation storeInformation = new Shared.StoreInformation
                {
                    PublicGACSEndpoint = primaryStoreInfo.PublicGACSEndpoint,
                    PrivateGACSEndpoint = primaryStoreInfo.PrivateGACSEndpoint,
                    StoreId = primaryStoreInfo.StoreId,
                    ConfigUrl = configUrlWithPort,
                    AuthCall = true
                };

                storeInformation.GacsHeaders = new Shared.GacsHeaders
                {
                    ObrotroAuthdomain = primaryStoreInfo.authDomain,
                    ObrotroClientUrl = GetEncodedClientUrl(configUrlWithPort),
                    ObrotroClientDeviceId = cwaHelper.GetClientIdForWindows(),
                    Authorization = secondaryToken
                };

                // The returned JSON is produced here, before the token is overwritten, so it
                // carries the real token.
                storeInfoJson = Newtonsoft.Json.JsonConvert.SerializeObject(storeInformation);

                // Hide secondary token in trace
                storeInformation.GacsHeaders.Authorization = "<secondary-token>";
                // Serialized a second time after the placeholder swap, only for tracing. The
                // object is not used afterwards, so the swap does not affect the returned string.
                string storeInfoJsonForTracing = Newtonsoft.Json.JsonConvert.SerializeObject(storeInformation);

                Tracer.DServices.Trace($"Store info json for post auth GACS settings: {storeInfoJsonForTracing}.");
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while preparing store info json for post auth GACS settings: {ex}.");
            }

            return storeInfoJson;
        }

        // Get secondary token
        private static string GetSecondaryToken(Shared.LoginInfo loginInfo)
        {
            // Returns an empty string when any required field is missing or the request throws;
            // callers treat empty as failure.
            string secondaryToken = string.Empty;

            // If empty login data
            if (string.IsNullOrWhiteSpace(loginInfo?.privateGacsEndPoint) ||
                string.IsNullOrWhiteSpace(loginInfo?.configUrl) ||
                string.IsNullOrWhiteSpace(loginInfo?.authDomain))
            {
                // loginInfo itself may be null; the null-conditionals route that case here as
                // well.
                Tracer.DServices.Error($"Empty login data, privateGacsEndPoint: {loginInfo?.privateGacsEndPoint}, " +
                    $"configUrl: {loginInfo?.configUrl}, authDomain: {loginInfo?.authDomain}.");
                return secondaryToken;
            }

            // Get secondary token
            try
            {
                // POSTs to the private GACS endpoint. Malformed endpoint or config URLs make the
                // Uri constructors throw, which lands in the catch below.
                DeliveryServices.Requests.DSWebRequest request = new DeliveryServices.Requests.DSWebRequest(new Uri(loginInfo.privateGacsEndPoint))
                {
                    Method = DeliveryServices.HttpMethod.POST,
                    ReferenceUri = new Uri(loginInfo.configUrl)
                };
                // The auth domain is sent as a single "name:value" header string.
                request.Headers.Add(string.Format("Obrotro-AuthDomain:{0}", loginInfo.authDomain));

                DeliveryServices.DeliveryServicesSet dsSet = new DeliveryServices.DeliveryServicesSet(new DeliveryServices.AuthenticatingAMLDeliveryWebService(new DeliveryServices.BasicAMLDeliveryWebService(null)));
                // The token comes back through the ref argument. Success is judged by whether that
                // token is non-empty; the response's errorMsg is only traced.
                var response = dsSet.GetSecondaryToken(request, false, ref secondaryToken);
                Tracer.DServices.Trace($"Get secondary token reponse msg: {response.errorMsg}, " +
                    $"secondary token fetched: {!string.IsNullOrWhiteSpace(secondaryToken)}");
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while fetching secondary token: {ex}.");
            }

            return secondaryToken;
        }

        // Get config url with port
        private static string GetConfigUrlWithPort(string configUrl)
        {
            try
            {
                Uri configUri = new Uri(configUrl);
                return configUri.Scheme + "://" + configUri.Host + ":" + configUri.Port;
            }
            catch (Exception ex)
            {
                // A null or unparsable URL yields an empty string, which then flows into ConfigUrl
                // and the encoded client URL.
                Tracer.DServices.Error($"Error occurred while preparing config url with port: {ex}.");
                return string.Empty;
            }
        }

        // Get encoded client url
        private static string GetEncodedClientUrl(string configUrlWithPort)
        {
            string encodedClientUrl = string.Empty;
            try
            {
                Shared.ClientUrl clientUrl = new Shared.ClientUrl
                {
                    workspaceURL = configUrlWithPort
                };

                // The header value is the ClientUrl object serialized to JSON, turned into UTF-8
                // bytes, then Base64-encoded.
                encodedClientUrl = Convert.ToBase64String(Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(clientUrl)));
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while getting client url: {ex}.");
            }
            return encodedClientUrl;
        }

        // Start settings timer
        private static void StartSettingsTimer()
        {
            // The timer's AutoReset defaults to true, so FetchSettings repeats every interval
            // until the timer is stopped.
            try
            {
                // If settings timer already created, no need to start it again
                if (settingsTimer != null && settingsTimer.Enabled)
                {
                    return;
                }

                // Start settings timer with 6 hour interval
                settingsTimer = new Timer(settingsTimerInterval);

                // Hook up the Elapsed event for the timer.
                settingsTimer.Elapsed += (s, e) => FetchSettings();

                // Start the timer
                settingsTimer.Start();
                Tracer.DServices.Trace($"Settings timer started with interval: {settingsTimerInterval} ms.");
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while starting settings timer: {ex}.");
            }
        }

        // Kill settings timer
        private static void KillSettingsTimer()
        {
            try
            {
                // The field is left pointing at the disposed timer. StartSettingsTimer replaces it
                // because the disposed timer reports not enabled.
                settingsTimer?.Stop();
                settingsTimer?.Dispose();
                Tracer.DServices.Trace("Settings timer killed successfully.");
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error($"Error occurred while killing settings timer: {ex}.");
            }
        }
    }
}
