/*
 * Resolves connection-leasing properties and call-home responses through the DeliveryServicesSet,
 * using the provider config both as the settings source and as a persistent cache. Lease
 * properties go through a fallback chain: a cached copy younger than the requested frequency, then
 * a cloud fetch, then the cached copy even if stale, then built-in defaults with leasing disabled.
 * A successful cloud fetch writes the response back into the config as Base64 of the UTF-8 JSON,
 * which is the exact format the cache reader decodes. Exceptions are logged and swallowed, so
 * callers receive null or defaults rather than errors.
 */
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.Logger;
using Newtonsoft.Json;
using System;
using System.Text;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient
{
    public class LeaseApiWrapper : ILeaseApiWrapper
    {
        /// <summary>
        /// Shared store for the URLs, the customer id, the cached payload and its timestamp. A null
        /// config leaves the properties URL empty, so the cloud path returns before its cache write
        /// dereferences this field.
        /// </summary>
        private IProviderConfig _config;
        private DeliveryServicesSet services;

        public LeaseApiWrapper(DeliveryServicesSet services, IProviderConfig providerConfig)
        {
            this.services = services;
            _config = providerConfig;
        }

        /// <summary>
        /// Example: with a frequency of 24 and a cache updated 5 hours ago, the cached object is
        /// returned with no network call. At 30 hours, or with any frequency of 0 or less, the
        /// cloud is queried, and if that yields null the stale cache is returned instead.
        /// </summary>
        public LeasePropertiesResponseModel GetLeasePropertiesResponse(
            bool allowCredUi,
            string friendlyName,
            string storeGuid,
            string userId,
            int minimumLeasePropertiesFrequencyInHours)
        {
            LeasePropertiesResponseModel leasePropertiesFromCache = null;
            try
            {
                leasePropertiesFromCache = GetLeasePropertiesFromCache();

                if (leasePropertiesFromCache != null)
                {
                    // A missing config or timestamp becomes MinValue, which takes the "missing"
                    // branch below and forces a cloud fetch.
                    DateTime cacheLastUpdated = _config?.Lease_CachedPropertiesLastUpdated ?? DateTime.MinValue;
                    Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesResponse Checking lastUpdateTime: {0}", cacheLastUpdated);

                    // A timestamp in the future is not trusted as fresh, so control falls through
                    // to the cloud fetch.
                    if (cacheLastUpdated > DateTime.Now)
                    {
                        Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesResponse invalid cacheLastUpdated timestamp");
                    }
                    else if (cacheLastUpdated > DateTime.MinValue)
                    {
                        // TimeSpan.FromHours(0) is zero, so a zero frequency never counts as
                        // fresh.
                        if ((DateTime.Now - cacheLastUpdated) < TimeSpan.FromHours(minimumLeasePropertiesFrequencyInHours))
                        {
                            Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesResponse Reading from Cache");
                            // A cached object that deserialized without its properties is not
                            // served, even when fresh.
                            if (leasePropertiesFromCache?.properties != null)
                            {
                                return leasePropertiesFromCache;
                            }
                        }
                        else
                        {
                            Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesResponse Cache expired, lastUpdateTime: {0}", cacheLastUpdated);
                        }
                    }
                    else
                    {
                        Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesResponse LastUpdatedTime missing");
                    }
                }
            }
            catch (System.Exception ex)
            {
                Tracer.ConnectionLeasing.Error("Provider:GetLeasePropertiesResponse Exception {0}", ex);
            }

            // The cached object is used here whatever its age, as long as it deserialized, so a
            // cloud outage still serves the last known settings.
            return GetLeasePropertiesFromCloud(allowCredUi, friendlyName, storeGuid, userId) ??
                leasePropertiesFromCache ?? GetDefaultProperties();
        }
        /// <summary>
        /// Never touches the network: it returns the cache if it decodes, otherwise defaults.
        /// </summary>
        public LeasePropertiesResponseModel GetCachedLeasePropertiesOrDefault()
        {
            return GetLeasePropertiesFromCache() ?? GetDefaultProperties();
        }

        /// <summary>
        /// Reverses the cloud write path: Base64 to bytes, bytes to UTF-8 text, text to JSON.
        /// Invalid Base64 or JSON is logged and yields null, which callers treat as no cache.
        /// </summary>
        private LeasePropertiesResponseModel GetLeasePropertiesFromCache()
        {
            LeasePropertiesResponseModel properties = null;
            try
            {
                Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesFromCache Checking Cache {0}", _config?.Lease_CachedProperties);

                if (!string.IsNullOrEmpty(_config?.Lease_CachedProperties))
                {
                    byte[] data = Convert.FromBase64String(_config?.Lease_CachedProperties);
                    string decodedLeasePropertiesString = Encoding.UTF8.GetString(data);

                    if (!string.IsNullOrEmpty(decodedLeasePropertiesString))
                    {
                        properties = JsonConvert.DeserializeObject<LeasePropertiesResponseModel>(decodedLeasePropertiesString);
                    }
                }
                else
                {
                    Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesFromCache CachedProperties missing");
                }
            }
            catch (System.Exception ex)
            {
                Tracer.ConnectionLeasing.Error("Provider:GetLeasePropertiesFromCache Exception {0}", ex);
            }
            return properties;
        }

        /// <summary>
        /// Builds a fresh instance on each call, so callers can change it without affecting later
        /// results. Leasing and auth bypass are off, the validity period is zero, and leases are
        /// deleted on log-off.
        /// </summary>
        private LeasePropertiesResponseModel GetDefaultProperties()
        {
            Tracer.ConnectionLeasing.Trace("Provider -- GetDefaultProperties");

            return new LeasePropertiesResponseModel()
            {
                properties = new LeasePropertiesModel()
                {
                    alwaysBypassAuthForCachedResources = false,
                    bypassAuthForCachedResources = false,
                    resourceLeasingEnabled = false,
                    deleteResourceLeasesOnLogOff = true,
                    resourceLeaseValidityPeriodInDays = 0,
                    telemetryHeadlessLaunchEnabled = false,
                    telemetryLaunchShadowDelayMins = 0,
                    telemetryLaunchMinTimeIntervalMins = 0
                }
            };
        }

        /// <summary>
        /// Returns null when the URL is missing, the services set is null, the response lacks inner
        /// properties, or any exception occurs.
        /// </summary>
        internal LeasePropertiesResponseModel GetLeasePropertiesFromCloud(
            bool allowCredUi,
            string friendlyName,
            string storeGuid,
            string userId)
        {
            try
            {
                Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesFromCloud Enter:");
                string leasePropertiesUrl = _config?.Lease_PropertiesUrl;
                string customerId = _config?.CustomerId;

                if (string.IsNullOrEmpty(leasePropertiesUrl))
                {
                    Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesFromCloud Could not find leasePropertiesUrl");
                    return null;
                }

                // new Uri throws on a malformed URL, and the catch below turns that into a null
                // result.
                LeasePropertiesResponse leasePropertiesResponse = services?.GetLeasePropertiesResponse(
                    allowCredUi,
                    friendlyName,
                    new Uri(leasePropertiesUrl),
                    customerId,
                    storeGuid,
                    userId);


                // Only responses carrying inner properties are cached, so an empty reply never
                // overwrites a good cache.
                if (leasePropertiesResponse?.Properties?.properties != null)
                {
                    string serializedResponse = JsonConvert.SerializeObject(leasePropertiesResponse.Properties);
                    Tracer.ConnectionLeasing.Trace("Provider:GetLeasePropertiesFromCloud caching the response {0}", serializedResponse);
                    // Only the payload is written here, not Lease_CachedPropertiesLastUpdated, so
                    // freshness checks in GetLeasePropertiesResponse depend on that timestamp
                    // being set by other code.
                    _config.Lease_CachedProperties = Convert.ToBase64String(Encoding.UTF8.GetBytes(serializedResponse));
                    return leasePropertiesResponse.Properties;
                }

            }
            catch (System.Exception ex)
            {
                Tracer.DServices.Error("GetLeasePropertiesFromCloud: Exception - {0}", ex);
            }
            return null;
        }
        /// <summary>
        /// Returns null when no call-home URL is configured, the service returns null, or an
        /// exception occurs. A non-success status still produces a state object, so callers must
        /// check IsSuccessfulResponse themselves.
        /// </summary>
        public CallHomeResponseState GetCallHomeResponse(bool allowCredUi, string friendlyName, string storeGuid, string userId, string jsonPayload, int minimumFrequencyInMinutes, bool isSilentLogin = false)
        {
            CallHomeResponseState response = null;

            try
            {
                string callHomeURL = _config?.Lease_CallHomeURL;
                string customerId = _config?.CustomerId;

                if (!string.IsNullOrWhiteSpace(callHomeURL))
                {
                    CallHomeResponse callHomeResponse = services.GetCallHomeResponse(
                        allowCredUi,
                        friendlyName,
                        new Uri(callHomeURL),
                        jsonPayload,
                        customerId,
                        storeGuid,
                        userId,
                        isSilentLogin);

                    if (callHomeResponse != null)
                    {
                        // The status enum is stored as its string name, and IsSuccessfulResponse
                        // evaluates that string form.
                        response = new CallHomeResponseState()
                        {
                            ResponseBytes = callHomeResponse.ResponseBytes,
                            ResponseStatus = callHomeResponse.Status.ToString()
                        };

                        if (response.IsSuccessfulResponse())
                        {
                            Tracer.DServices.Trace("Provider -- GetCallHomeResponseFromCloud : responseStatus: {0} Updating lastCallHomeTime", callHomeResponse?.Status);
                        }
                        else
                        {
                            Tracer.DServices.Error("Provider -- GetCallHomeResponseFromCloud : responseStatus: {0}", callHomeResponse?.Status);
                        }
                    }
                    else
                    {
                        Tracer.DServices.Error("Provider -- GetCallHomeResponseFromCloud : reveived null response from CallHome");
                    }
                }
                else
                {
                    Tracer.DServices.Trace("Provider -- GetCallHomeResponseFromCloud : No endpoint for CallHome.");
                }
            }
            catch (System.Exception ex)
            {
                // Only the exception message is logged here, unlike the lease paths, which log the
                // whole exception.
                Tracer.DServices.Error("GetCallHomeResponseFromCloud: Exception while trying to get the response from callhome. Ignore... {0}", ex.Message);
            }

            return response;
        }
    }
}
