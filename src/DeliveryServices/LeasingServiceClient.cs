using System;

using Dazzle.Logger;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// This class wraps up construction of web service requests and all of the the logic for
    /// interpreting the resulting web service response headers and content.
    /// </summary>
    public class LeasingServiceClient : ILeasingServiceClient
    {
        /// <summary>
        /// Concurrent token fetches are gated by _tokenFetchInProgress; the token store itself is
        /// read and written without a lock.
        /// </summary>
        private readonly IAuthenticatingDeliveryWebService webService;
        private ISecondaryTokenStore tokenStore;
        private readonly Action<int> delayAction;
        private const int MaxRetries = 2;
        private const int BaseRetryDelayMs = 2000;
        /// <summary>
        /// Changed only through Interlocked calls, so one caller at a time can win the 0-to-1 swap
        /// and run a fetch.
        /// </summary>
        private int _tokenFetchInProgress = 0; // 0 = idle, 1 = fetch in progress

        /// <summary>Injects the token store.</summary>
        internal void SetTokenStore(ISecondaryTokenStore store) => tokenStore = store;

        /// <summary>
        /// Constructs a LeasingServiceClient without a token store. Retry delays use Thread.Sleep.
        /// </summary>
        internal LeasingServiceClient(IAuthenticatingDeliveryWebService webService)
            : this(webService, null, ms => System.Threading.Thread.Sleep(ms)) { }

        /// <summary>
        /// Constructs a LeasingServiceClient with an ISecondaryTokenStore. Retry delays use Thread.Sleep.
        /// </summary>
        public LeasingServiceClient(IAuthenticatingDeliveryWebService webService, ISecondaryTokenStore tokenStore)
            : this(webService, tokenStore, ms => System.Threading.Thread.Sleep(ms)) { }

        /// <summary>
        /// Constructs a LeasingServiceClient with an injectable delay action and optional token store.
        /// Without a token store the leasing requests are skipped.
        /// </summary>
        public LeasingServiceClient(IAuthenticatingDeliveryWebService webService, ISecondaryTokenStore tokenStore, Action<int> delayAction)
        {
            this.webService = webService;
            this.tokenStore = tokenStore;
            this.delayAction = delayAction;
        }

        /// <summary>
        /// Calls the CallHome API to report leasing data.
        /// </summary>
        public CallHomeResponse GetCallHomeResponse(bool allowCredUi, string displayName,
            Uri CallHomeEndPoint,
            string jsonPayload, string customerId, string instanceId, string userId, string storeBaseUrl, bool isSilentLogin = false)
        {
            // With no token store there is nowhere to keep the secondary token, so the call
            // returns null instead of sending.
            if (tokenStore == null)
            {
                Tracer.DServices.Trace("GetCallHomeResponse: tokenStore is null (Provider not set), skipping");
                return null;
            }

            // If we do not already have a token, fetch one from the Callhome endpoint.
            if (string.IsNullOrEmpty(tokenStore.SecondaryTokenForCLSync))
            {
                // The fetch is skipped when another thread is already fetching, so the token may
                // still be empty here; SendAndReceiveForLeaseEndPoint covers that case.
                FetchSecondaryTokenForCLSync(allowCredUi, CallHomeEndPoint, storeBaseUrl);
            }
            // The request carries the token as it stands now; a 401 retry puts a refreshed one on it.
            var request = new CallHomeRequest(CallHomeEndPoint, jsonPayload, customerId, instanceId, userId,
                tokenStore.SecondaryTokenForCLSync);

            DSWebResponse response = SendAndReceiveWithRetry(request, allowCredUi, displayName, storeBaseUrl, isSilentLogin, CallHomeEndPoint);

            // Null means every attempt got no response; a 401 or timeout response is wrapped and
            // returned, not turned into null.
            if (response == null)
            {
                Tracer.DServices.Error("GetCallHomeResponse: All retry attempts returned null response for {0}", CallHomeEndPoint);
                return null;
            }

            return new CallHomeResponse(response);
        }

        /// <summary>
        /// Sends the request and receives the response for the given endpoint URL. If no token is available then
        /// the request is sent with token acquisition against the store base URL.
        /// </summary>
        private DSWebResponse SendAndReceiveForLeaseEndPoint(DSWebRequest request, bool allowCredUi, string displayName,
            string storeBaseUrl, bool isSilentLogin, Uri endpointUrl)
        {
            // Perform the request.
            DSWebResponse leaseContentResponse = null;

            // An empty token sends the request through SendAndReceiveWithToken against the store
            // base URL, which can obtain a new token by ref.
            if (string.IsNullOrEmpty(tokenStore.SecondaryTokenForCLSync))
            {
                Tracer.DServices.Trace("Secondary token is null or empty even after fetching it from endpoint for the request url " + endpointUrl?.ToString());
                // Throws UriFormatException if storeBaseUrl is not an absolute URI.
                request.ReferenceUri = new Uri(storeBaseUrl);
                var secondaryToken = tokenStore.SecondaryTokenForCLSync;
                leaseContentResponse = webService.SendAndReceiveWithToken(request,
                    allowCredUi, ref secondaryToken);
                // Written back even if the call left it empty, so the store matches what the web
                // service returned.
                tokenStore.SecondaryTokenForCLSync = secondaryToken;
            }
            else
            {
                Tracer.DServices.Trace("Using secondary token fetched from endpoint for the url " + endpointUrl?.ToString());
                leaseContentResponse = webService.SendAndReceive(request, allowCredUi, displayName, storeBaseUrl, isSilentLogin);
            }
            return leaseContentResponse;
        }

        /// <summary>
        /// Sends the request with retry logic for null responses and request timeouts.
        /// Retries up to MaxRetries times with exponential backoff; a 401 refreshes the token and is retried once.
        /// Returns null if every attempt returned no response.
        /// </summary>
        private DSWebResponse SendAndReceiveWithRetry(DSWebRequest request, bool allowCredUi, string displayName,
            string storeBaseUrl, bool isSilentLogin, Uri endpointUrl)
        {
            DSWebResponse leaseContentResponse = null;
            bool hasRetriedAfter401 = false;

            // Makes up to MaxRetries + 1 = 3 attempts; a 401 retry uses up one of them.
            for (int attempt = 0; attempt <= MaxRetries; attempt++)
            {
                leaseContentResponse = SendAndReceiveForLeaseEndPoint(request, allowCredUi, displayName,
                    storeBaseUrl, isSilentLogin, endpointUrl);

                // Only a missing response, a 408 or a 401 leads to another attempt; every other
                // status, error or not, is returned as it is.
                if (leaseContentResponse != null &&
                    leaseContentResponse.Status != System.Net.HttpStatusCode.RequestTimeout &&
                    leaseContentResponse.Status != System.Net.HttpStatusCode.Unauthorized)
                {
                    break; // Success or non-retryable error
                }

                // Handle 401 — token expired or rejected mid-session.
                // Refresh the token so the next attempt carries a fresh one.
                if (leaseContentResponse != null &&
                    leaseContentResponse.Status == System.Net.HttpStatusCode.Unauthorized)
                {
                    // A second 401 after the token was cleared means the fresh token was rejected
                    // too, so no further attempt is made.
                    if (hasRetriedAfter401)
                    {
                        Tracer.DServices.Trace("SendAndReceiveWithRetry: 401 persists after token refresh for {0}, giving up", endpointUrl);
                        break;
                    }
                    hasRetriedAfter401 = true;
                    Tracer.DServices.Trace("SendAndReceiveWithRetry: 401 received for {0} (attempt {1}/{2}), refreshing the token to retry",
                        endpointUrl, attempt + 1, MaxRetries + 1);
                    // The rejected token is cleared and a fresh one fetched for the retry; when none
                    // comes, the empty token makes the next attempt use the SendAndReceiveWithToken path.
                    tokenStore.SecondaryTokenForCLSync = string.Empty;
                    FetchSecondaryTokenForCLSync(allowCredUi, endpointUrl, storeBaseUrl);
                    request.Headers["Authorization"] = "ObrotroAuth " + tokenStore.SecondaryTokenForCLSync;
                    // Skips the backoff delay, so the retry after a 401 runs at once.
                    continue;
                }

                // No delay after the last attempt, since nothing follows it.
                if (attempt < MaxRetries)
                {
                    // Backoff doubles each time: 2000 ms after attempt 0 and 4000 ms after attempt
                    // 1.
                    int delayMs = BaseRetryDelayMs * (int)Math.Pow(2, attempt);
                    Tracer.DServices.Trace("Request to {0} returned {1} (attempt {2}/{3}), retrying in {4}ms...",
                        endpointUrl, leaseContentResponse?.Status.ToString() ?? "null", attempt + 1, MaxRetries + 1, delayMs);
                    delayAction(delayMs);
                }
            }

            return leaseContentResponse;
        }

        public LeasePropertiesResponse GetLeasePropertiesResponse(bool allowCredUi, string displayName,
            Uri leasePropertiesUrl,
            string customerId, string instanceId, string userId, string storeBaseUrl)
        {
            if (tokenStore == null)
            {
                Tracer.DServices.Trace("GetLeasePropertiesResponse: tokenStore is null (Provider not set), skipping");
                return null;
            }

            // Fetch a token from the lease properties endpoint before sending the request.
            FetchSecondaryTokenForCLSync(allowCredUi, leasePropertiesUrl, storeBaseUrl);

            var request = new LeasePropertiesRequest(leasePropertiesUrl, customerId, instanceId, userId,
                tokenStore.SecondaryTokenForCLSync);

            // Always silent, so lease-property refreshes are sent with isSilentLogin set to true.
            DSWebResponse response = SendAndReceiveWithRetry(request, allowCredUi, displayName, storeBaseUrl, isSilentLogin: true, leasePropertiesUrl);

            if (response == null)
            {
                Tracer.DServices.Error("GetLeasePropertiesResponse: All retry attempts returned null response for {0}", leasePropertiesUrl);
                return null;
            }

            return new LeasePropertiesResponse(response);
        }

        /// <summary>
        /// This method is used to fetch the secondary token from the endpoint provided, using the configuration URL
        /// as the reference URI. Only one fetch runs at a time; concurrent calls return immediately.
        /// </summary>
        /// <param name="allowCredUi"></param>
        /// <param name="endPoint"></param>
        /// <param name="configUrl"></param>
        public void FetchSecondaryTokenForCLSync(bool allowCredUi, Uri endPoint, string configUrl)
        {
            if (tokenStore == null)
            {
                Tracer.DServices.Trace("FetchSecondaryTokenForCLSync: tokenStore is null (Provider not set), skipping");
                return;
            }
            // Swaps 0 to 1 atomically; a caller that loses returns at once without waiting, and
            // the token may not be set yet when it does.
            if (System.Threading.Interlocked.CompareExchange(ref _tokenFetchInProgress, 1, 0) != 0)
            {
                Tracer.DServices.Trace("FetchSecondaryTokenForCLSync: fetch already in progress, skipping");
                return;
            }
            try
            {
                DSWebRequest request = new DSWebRequest(endPoint);
                request.Method = HttpMethod.GET;
                // Throws UriFormatException for a relative or malformed configUrl; the finally
                // block still resets the flag.
                request.ReferenceUri = new Uri(configUrl);
                string token = string.Empty;
                DSWebResponse response = webService.GetSecondaryToken(request, allowCredUi, ref token);
                if (!String.IsNullOrEmpty(token))
                {
                    tokenStore.SecondaryTokenForCLSync = token;
                    // response.Status is read without a null check, so a null response here throws
                    // out of this method.
                    Tracer.DServices.Trace("FetchSecondaryTokenForCLSync: secondary token acquired successfully, status {0}", response.Status);
                }
                else
                {
                    // Preserve any existing cached token rather than clearing it.
                    Tracer.DServices.Trace("FetchSecondaryTokenForCLSync: secondary token fetch returned empty token, status {0}, preserving cached token", response.Status);
                }
            }
            finally
            {
                // Runs even when the request throws, so a failed fetch never leaves later fetches
                // blocked.
                System.Threading.Interlocked.Exchange(ref _tokenFetchInProgress, 0);
            }
        }
    }
}
