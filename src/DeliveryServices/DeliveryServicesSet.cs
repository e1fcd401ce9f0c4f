/*
 * Wraps one authenticating web service to offer many kinds of store calls: resources, images,
 * launch files, subscriptions, sessions, tokens, cookies, discovery, analytics, endpoints, launch
 * records and leasing. Most methods build a typed request, send it through the web service
 * together with the store base URI of the current Provider, and wrap the raw reply in a typed
 * response. Many of them then pass that response to CommsErrorConverter and throw whatever
 * exception it returns. Leasing calls go to a separate leasing client. When that client is the
 * concrete LeasingServiceClient, setting Provider also hands it the provider as its token store,
 * so Provider should be set before the leasing calls are made.
 */
using System;
using System.Collections.Generic;
using System.Net.Cache;
using System.Threading.Tasks;
using System.Web;
using Obrotro.DeliveryServices.DazzleResources.Contract;
using DeliveryServicesClient.ReceiverLaunchParametersDTO;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Model;
using Dazzle.Logger;
using Obrotro.DeliveryServices.ResourcesCommon.Contract;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionParameters;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// One object serves all of the listed service interfaces, so every caller that holds it shares
    /// the same web service, leasing client and Provider.
    /// </summary>
    public class DeliveryServicesSet :
        IRadeService,
        IIcaService,
        ISubscriptionService,
        IPingable,
        ISessionService,
        IStoreService,
        ITokenService
    {
        /// <summary>
        /// Every request in this class travels through this object, whether directly or through the
        /// leasing client built on it.
        /// </summary>
        private readonly IAuthenticatingDeliveryWebService webService;
        /// <summary>
        /// Leasing calls are delegated to this client; the Provider setter only reaches it when it
        /// is the concrete LeasingServiceClient type.
        /// </summary>
        private readonly ILeasingServiceClient leasingServiceClient;
        /// <summary>
        /// May be null until Provider is assigned, and StoreBaseUri then yields null for every
        /// request.
        /// </summary>
        private Provider                          optionalProvider;

        /// <summary>
        /// Builds the default leasing client on the same web service, so leasing traffic shares its
        /// authentication.
        /// </summary>
        public DeliveryServicesSet(IAuthenticatingDeliveryWebService webService)
        {
            this.webService = webService;
            leasingServiceClient = new LeasingServiceClient(this.webService);
        }

        /// <summary>
        /// An injected leasing client of another type is not told about later Provider changes,
        /// because the setter only updates the concrete LeasingServiceClient.
        /// </summary>
        public DeliveryServicesSet(IAuthenticatingDeliveryWebService webService,ILeasingServiceClient leasingServiceClient)
        {
            this.webService = webService;
            this.leasingServiceClient = leasingServiceClient;
        }
        #region Public properties
        /// <summary>
        /// Requests read the provider when they are sent rather than when they are built, so a new
        /// value applies to every later call.
        /// </summary>
        public Provider Provider
        {
            get { return optionalProvider; }
            set { optionalProvider = value;
                // Keeps the leasing client's token store matched to this provider; a null value is
                // passed on as null.
                if(leasingServiceClient is LeasingServiceClient client)
                    client.SetTokenStore(value); }
        }

        /// <summary>
        /// Evaluated on each access, so a request sent before Provider is set carries a null store
        /// base URI.
        /// </summary>
        private string StoreBaseUri => optionalProvider != null ? optionalProvider.StoreBaseUri : null;
        #endregion

        /// <summary>
        /// Returns the shared instance itself, and calls made through it see the same state.
        /// </summary>
        public IAuthenticatingDeliveryWebService GetAuthenticatingDeliveryWebService()
        {
            return webService;
        }

        #region IRadeService Members

        public bool IsLoggedOnToAuthService(string authTokenServiceUrl)
        {
            return webService.IsLoggedOnToAuthService(authTokenServiceUrl);
        }

        public ResourceEnumerationResponse EnumerateResources(
            bool allowCredUi,
            string displayName, 
            Uri baseServiceUri)
        {
            // AddAssignedInformation runs before the send so the added information is part of what
            // goes over the wire.
            var request = new ResourceEnumerationRequest(baseServiceUri);
            request.AddAssignedInformation();

            // Errors are not converted to exceptions here, so callers have to inspect the returned
            // response.
            return new ResourceEnumerationResponse(webService.SendAndReceive(request, allowCredUi, displayName, StoreBaseUri));
        }

        public SingleResourceResponse GetResource(
            bool allowCredUi,
            string displayName, 
            Uri resourceUri)
        {
            var request  = new SingleResourceRequest(resourceUri);
            request.AddAssignedInformation();

            return new SingleResourceResponse(webService.SendAndReceive(request, allowCredUi, displayName, StoreBaseUri));
        }
        #endregion

        #region IMvcService members 
        public ImageResponse GetImage(bool allowCredUi, string displayName, Uri imageUri, int pixelDimensions, IEnumerable<RawImageFormat> acceptableFormats)
        {
            ImageRequest request = new ImageRequest(imageUri, pixelDimensions, acceptableFormats);
            request.AddAssignedInformation();

            return new ImageResponse(webService.SendAndReceive(request, allowCredUi, displayName, StoreBaseUri));
        }

        public IconResponse GetIcon(bool allowCredUi, string displayName, Uri iconUri)
        {
            var request = new IconRequest(iconUri);
            request.AddAssignedInformation();

            return new IconResponse(webService.SendAndReceive(request, allowCredUi, displayName, StoreBaseUri));
        }
        #endregion

        #region IIcaService members

        /// <summary>
        /// The transaction id is passed into the launch request; the other launch-file method below
        /// sends an empty string in its place.
        /// </summary>
        public IIcaFileResponse GetIcaFile(
            bool allowCredUi,
            string displayName, 
            string transactionId, 
            Uri launchUri, 
            ReceiverLaunchParametersDto launchParameters)
        {
            var request = new LaunchFileRequest(launchUri, launchParameters, transactionId);

            return new IcaFileResponse(webService.SendAndReceive(request, allowCredUi, displayName, StoreBaseUri));
        }

        /// <summary>
        /// Builds the same LeasingFileRequest type as GetIcaFile, and only the response type that
        /// parses the reply differs.
        /// </summary>
        public IRadFileResponse GetRadeFile(
            bool allowCredUi,
            string displayName, 
            Uri launchUri, 
            ReceiverLaunchParametersDto launchParameters)
        {
            // An empty transaction id is sent, because this method takes none from its caller.
            var request = new LaunchFileRequest(launchUri, launchParameters, "");

            return new RadFileResponse(webService.SendAndReceive(request, allowCredUi, displayName, StoreBaseUri));
        }
        #endregion

        #region ISubscriptionService members

        /// <summary>
        /// Add, Delete and Modify share one private path and differ only in the update type passed
        /// to it.
        /// </summary>
        public ISubscriptionResponse AddSubscription(
            bool allowCredUi,
            string displayName, 
            Uri subscriptionUri, 
            ISubscriptionData subscriptionData)
        {
            return UpdateSubscription(
                allowCredUi,
                displayName,
                subscriptionUri, 
                subscriptionData, 
                SubscriptionUpdateTypeDto.Add);
        }

        public ISubscriptionResponse DeleteSubscription(
            bool allowCredUi,
            string displayName, 
            Uri subscriptionUri, 
            ISubscriptionData subscriptionData)
        {
            return UpdateSubscription(
                allowCredUi,
                displayName,
                subscriptionUri, 
                subscriptionData, 
                SubscriptionUpdateTypeDto.Delete);
        }

        public ISubscriptionResponse UpdateSubscriptionData(
            bool allowCredUi,
            string displayName, 
            Uri subscriptionUri, 
            ISubscriptionData subscriptionData)
        {
            return UpdateSubscription(
                allowCredUi,
                displayName,
                subscriptionUri, 
                subscriptionData, 
                SubscriptionUpdateTypeDto.Modify); 
        }

        /// <summary>
        /// Error statuses are not thrown here; they stay in the SubscriptionResponse for the caller
        /// to check.
        /// </summary>
        private ISubscriptionResponse UpdateSubscription(
            bool allowCredUi,
            string displayName,
            Uri subscriptionUri,
            ISubscriptionData subscriptionData,
            SubscriptionUpdateTypeDto updateType)
        {
            var request = new SubscriptionUpdateRequest(subscriptionUri, updateType, subscriptionData);
            // The conversion runs before AddAssignedInformation, so the added information is
            // applied to the request in its converted form.
            DeliveryServicesV1Handler.ConvertSubscriptionRequestIfNecessary(request);
            request.AddAssignedInformation();

            return new SubscriptionResponse(webService.SendAndReceive(request, allowCredUi, displayName, StoreBaseUri));
        }
        #endregion

        #region ISessionService members

        public SessionEnumerationResponse EnumerateSessions(
            bool allowCredUi, 
            string displayName, 
            Uri sessionUri, 
            SessionParametersDto sessionParameters)
        {
            // No assigned information is added to this request, unlike the resource and
            // subscription requests.
            var request = new SessionEnumerationRequest(sessionUri, sessionParameters);

            return new SessionEnumerationResponse(webService.SendAndReceive(request, allowCredUi, displayName, StoreBaseUri));
        }
        #endregion

        #region IPingable members

        /// <summary>
        /// Sends with no credential UI, display name or store base URI, so the result does not
        /// depend on Provider.
        /// </summary>
        public IPingResponse Ping(Uri uri)
        {
            PingRequest request = new PingRequest(uri);
            return new PingResponse(webService.SendAndReceiveWithTranslationOnly(request));
        }
        #endregion

        #region ITokenService members
        public ITokenValidationResponse GetUserInfo(
            bool allowCredUi, 
            string displayName, 
            Uri tokenValidationServiceUrl)
        {
            var request = new TokenValidationRequest(tokenValidationServiceUrl);
            var response = new TokenValidationResponse(webService.SendAndReceive(request, allowCredUi, displayName, StoreBaseUri));
            // Provider is passed to the converter here, as in the cookie and AJAX calls; a
            // non-null result is thrown instead of the response being returned.
            var exception = CommsErrorConverter.Convert(response, Provider);
            if (exception != null)
            {
                throw exception;
            }
            return response;
        }
        #endregion

        #region IStoreService members
        /// <summary>
        /// storeUrl goes straight into the Uri constructor, so a null or malformed value throws
        /// before anything is sent.
        /// </summary>
        public GetNGSCookieResponse GetNgsCookieFromEndPoints(bool allowCredUi, string displayName, Uri ngsCookieEndPoint,bool isSilentLogin,string storeUrl)
        {
            GetNGSCookiesRequest request = new GetNGSCookiesRequest(ngsCookieEndPoint,new Uri(storeUrl));

            // Reading the header only feeds a trace line, and any failure is traced and swallowed
            // so it cannot stop the cookie request.
            try
            {
                // A missing header is traced as a fixed placeholder string rather than as null.
                var headerValue = request?.Headers["ctx-wsp-location"] ?? "Header is not present";
                Tracer.Misc.Trace("GetNgsCookieFromEndPoints ctx-wsp-location value is : {0}", headerValue);
            } catch(Exception e) 
            {
                Tracer.Misc.Trace("Failed to fetch the ctx-wsp-location header value. Exception: {0}", e.Message);
            }

            // isSilentLogin is passed through as the fifth argument of SendAndReceive.
            var response = new GetNGSCookieResponse(webService.SendAndReceive(request, allowCredUi, displayName, StoreBaseUri, isSilentLogin));

            var exception = CommsErrorConverter.Convert(response);
            // The exception is thrown and caught at once so that one case can be turned back into
            // a normal return.
            try
            {
                if (exception != null)
                {
                    throw exception;
                }                
            }
            catch(Exception ex)
            {
                // With credential UI disabled, a credentials error is returned as a response for
                // the caller to check; every other error, including a credentials error while UI
                // is allowed, is rethrown.
                if (!allowCredUi && response.Status == Responses.ResponseStatus.CredentialsError)
                {
                    return response;
                }

                throw ex;
            }
            return response;
        }
        #endregion

        #region External AJAX compatibility support
        /// <summary>
        /// The display name is always sent as empty; saveAsFile goes only to the AjaxResponse,
        /// which receives the raw reply.
        /// </summary>
        public async Task<AjaxResponse> SendAndReceiveAsync(bool allowCredUi, Uri requestUri, Dictionary<string, string> headers, string data, string method, string saveAsFile, bool isSilentLogin = false)
        {
            AjaxRequest request = new AjaxRequest(requestUri, data, headers, method);

            AjaxResponse response = new AjaxResponse(await webService.SendAndReceiveAsync(request, allowCredUi, string.Empty, StoreBaseUri, isSilentLogin), saveAsFile);
            var exception = CommsErrorConverter.Convert(response, Provider);
            if (exception != null)
            {
                throw exception;
            }
            return response;
        }

        /// <summary>
        /// Same steps as SendAndReceiveAsync, differing only in the web service method awaited.
        /// </summary>
        public async Task<AjaxResponse> SendAndReceiveAsyncWithToken(bool allowCredUi, Uri requestUri, Dictionary<string, string> headers, string data, string method, string saveAsFile, bool isSilentLogin = false)
        {
            AjaxRequest request = new AjaxRequest(requestUri, data, headers, method);

            AjaxResponse response = new AjaxResponse(await webService.SendAndReceiveAsyncWithToken(request, allowCredUi, string.Empty, StoreBaseUri, isSilentLogin), saveAsFile);
            var exception = CommsErrorConverter.Convert(response, Provider);
            if (exception != null)
            {
                throw exception;
            }
            return response;
        }
        #endregion

        #region DiscoveryDocument members
        public DiscoveryDocumentResponse GetDiscoveryDocument(bool allowCredUi, string displayName, Uri docUri)
        {
            var request = new DiscoveryDocumentRequest(docUri);
            var response = new DiscoveryDocumentResponse(webService.SendAndReceive(request, allowCredUi, displayName, StoreBaseUri));
            // No Provider is passed to the converter here, unlike GetUserInfo and GetStoreCookies.
            var exception = CommsErrorConverter.Convert(response);
            if (exception != null)
            {
                throw exception;
            }
            return response;
        }
        #endregion
        #region Obrotro Analytics Token API
        /// <summary>
        /// secondaryToken is passed by ref, so whatever the web service assigns to it reaches the
        /// caller.
        /// </summary>
        public DSWebResponse SendReceiveWithToken(DSWebRequest request,
            bool allowCredUi, ref string secondaryToken)
        {
            // An empty reference URI falls back to the provider's store base URI; if Provider or
            // its URI is null, the Uri constructor throws.
            if (string.IsNullOrEmpty(request.ReferenceUri?.ToString()))
                request.ReferenceUri = new Uri(this.Provider?.StoreBaseUri);
            // If webService is null this returns null rather than throwing.
            return this.webService?.SendAndReceiveWithToken(request,
                allowCredUi, ref secondaryToken);
        }

        public DSWebResponse GetSecondaryToken(DSWebRequest request,
        bool allowCredUi, ref string secondaryToken)
        {
            // This check uses IsNullOrWhiteSpace, so a reference URI made only of whitespace is
            // also replaced by the store base URI.
            if (string.IsNullOrWhiteSpace(request.ReferenceUri?.ToString()))
                request.ReferenceUri = new Uri(this.Provider?.StoreBaseUri);
            return this.webService.GetSecondaryToken(
                request, allowCredUi, ref secondaryToken);
        }

        public ObrotroAnalyticsTokenResponse GetAnalyticsServiceTokenInfo(bool allowCredUi,string displayName,Uri CASEndpoint)
        {
            var request = new ObrotroAnalyticsTokenRequest(CASEndpoint);
            var response = new ObrotroAnalyticsTokenResponse(webService.SendAndReceive(request, allowCredUi, displayName, StoreBaseUri));
            var exception = CommsErrorConverter.Convert(response);
            if (exception != null)
            {
                throw exception;
            }
            return response;
        }
        #endregion

        /// <summary>
        /// An empty or null ticket server URL returns null without sending, so callers must handle
        /// a null response.
        /// </summary>
        public CtxLogTicketServerResponse GetLogServerInfo(bool allowCredUi, string ticketServerUrl)
        {
            if (string.IsNullOrEmpty(ticketServerUrl))
                return null;
            var request = new CtxLogTicketServerRequest(ticketServerUrl, allowCredUi);
            // The credential UI flag is read back from the request's PrefersUserAuthentication
            // property, which was built from allowCredUi.
            var response = new CtxLogTicketServerResponse(webService.SendAndReceive(request, request.PrefersUserAuthentication, "", StoreBaseUri));
            var exception = CommsErrorConverter.Convert(response);
            if (exception != null)
            {
                throw exception;
            }
            return response;
        }

        #region Endpoint Service API
        public EndpointEnumerationResponse GetEndpoints(
        bool allowCredUi,
        string displayName, Uri EndpointUri)
        {
            // Any exception the converter finds is thrown, so a returned response has passed that
            // check.
            var request = new EndpointEnumerationRequest(EndpointUri);
            var response = new EndpointEnumerationResponse(webService.SendAndReceive(
                request, allowCredUi, displayName, StoreBaseUri));
            var exception = CommsErrorConverter.Convert(response);
            if (exception != null)
            {
                throw exception;
            }
            return response;
        }
        #endregion

        #region Get Cookies API
        public GetCookiesResponse GetStoreCookies(bool allowCredUi, string displayName, Uri getStoreUri)
        {
            var request = new GetCookiesRequest(getStoreUri);
            var response = new GetCookiesResponse(webService.SendAndReceive(request, allowCredUi, displayName, StoreBaseUri));
            // Passes Provider to the converter, as GetUserInfo and the AJAX methods do.
            var exception = CommsErrorConverter.Convert(response, Provider);
            if (exception != null)
            {
                throw exception;
            }
            return response;
        }
        #endregion

        #region Record launch URL
        /// <summary>
        /// The store base URI comes from the resource's own provider, not from this object's
        /// Provider; it is null when that provider is not a Provider.
        /// </summary>
        public RecordLaunchResponse SendRecordLaunchUrlToServer(IWriteableDeliveryServicesResource resource, string transactionId)
        {
            RecordLaunchRequest request = new RecordLaunchRequest(resource.RecordLaunchUrl);
            // Sent as a POST, with the transaction id carried in a request header.
            request.Method = HttpMethod.POST;
            request.Headers.Add("Obrotro-TransactionId", transactionId);

            string storeBaseUri = (resource.Provider as Provider)?.StoreBaseUri;

            // Credential UI is always off here, and a fixed display name is used in place of a
            // caller-supplied one.
            return new RecordLaunchResponse(webService.SendAndReceive(request, false, "RecordLaunch Url", storeBaseUri));
        }
        #endregion
        #region Leasing service support
        /// <summary>
        /// All arguments go to the leasing client unchanged, plus the current store base URI.
        /// </summary>
        public CallHomeResponse GetCallHomeResponse(bool allowCredUi,
                                                            string displayName,
                                                            Uri CallHomeEndPoint,
                                                            string jsonPayload,
                                                            string customerId,
                                                            string instanceId,
                                                            string userId,
                                                            bool isSilentLogin = false)
        {
            return leasingServiceClient.GetCallHomeResponse(allowCredUi,
                                                            displayName,
                                                            CallHomeEndPoint,
                                                            jsonPayload,
                                                            customerId,
                                                            instanceId,
                                                            userId,
                                                            StoreBaseUri,
                                                            isSilentLogin);
        }

        public LeasePropertiesResponse GetLeasePropertiesResponse(bool allowCredUi,
                                                                  string displayName,
                                                                  Uri leasePropertiesUrl,
                                                                  string customerId,
                                                                  string instanceId,
                                                                  string userId)
        {
            // Unlike GetCallHomeResponse, a null leasing client gives a null result rather than an
            // exception.
            return leasingServiceClient?.GetLeasePropertiesResponse(allowCredUi,
                                                                    displayName,
                                                                    leasePropertiesUrl,
                                                                    customerId,
                                                                    instanceId,
                                                                    userId,
                                                                    StoreBaseUri);
        }
        #endregion
        #region Leasing Endpoints Service 
        /// <summary>
        /// Passes true in the fifth argument position, where GetNgsCookieFromEndPoints passes
        /// isSilentLogin.
        /// </summary>
        public LeasingEndpointsServiceResponse GetLeasingServiceEndpoints(bool allowCredUi,string displayName, Uri leasingEndpointsService)
        {
            var request = new LeasingEndpointsServiceRequest(leasingEndpointsService);
            var response = new LeasingEndpointsServiceResponse(webService.SendAndReceive(request, allowCredUi, displayName, StoreBaseUri, true));
            // A converted error is only logged and the response is still returned, so callers must
            // check its status themselves.
            var exception = CommsErrorConverter.Convert(response);
            if (exception != null)
            {
                Tracer.ConnectionLeasing.Error(exception, $"Failed to find endpoints for {leasingEndpointsService}");
            }
            return response;
        }

        public LeasingSyncEndpointsServiceResponse GetLeasingSyncServiceEndpoints(bool allowCredUi, string displayName, Uri leasingSyncEndpointsService)
        {
            var request = new LeasingSyncEndpointsServiceRequest(leasingSyncEndpointsService);
            // Same steps as GetLeasingServiceEndpoints with the sync request and response types,
            // including logging errors instead of throwing them.
            var response = new LeasingSyncEndpointsServiceResponse(webService.SendAndReceive(request, allowCredUi, displayName, StoreBaseUri, true));

            var exception = CommsErrorConverter.Convert(response);
            if (exception != null)
            {
                Tracer.ConnectionLeasing.Error(exception, $"Failed to find endpoints for {leasingSyncEndpointsService}");
            }
            return response;
        }
        #endregion
        #region Native SAML API endpoint calls

        /// <summary>
        /// Passes straight to the web service; credential UI defaults to off.
        /// </summary>
        internal string GetTranslatedUrl(string storeUrl, bool allowCredUI = false)
        {
            return webService.GetTranslatedUrl(storeUrl, allowCredUI);
        }

        /// <summary>
        /// Passes straight to the web service, with no store base URI or credential options.
        /// </summary>
        internal string GetSessionCookie(string onPremGatewayUrl)
        {
            return webService.GetSessionCookie(onPremGatewayUrl);            
        }
        #endregion
    }
}
