/*
 * Adapts an injected IBasicDeliveryWebServiceWithToken to the authenticating delivery interface by
 * forwarding each call and normalising its errors. The send methods first copy a non-empty
 * reference URL onto the request and then call the inner service. A WebException becomes a failure
 * DSWebResponse rather than an exception, and a warning is logged only for receive failures. A
 * ConnectionException from any wrapped call is recorded with ProblemReporter and rethrown as a
 * DSAuthException carrying AuthenticationResult.Failure. The logon check goes to the AuthmanLite
 * controller instead of the inner service, and trampoline generation is not offered.
 */
using System.Threading.Tasks;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model.Authentication;
using AuthmanLite;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public class AuthenticatingAMLDeliveryWebService : IAuthenticatingDeliveryWebService
    {
        private readonly IBasicDeliveryWebServiceWithToken _webService;

        public AuthenticatingAMLDeliveryWebService(IBasicDeliveryWebServiceWithToken webService)
        {
            _webService = webService;
        }

        public bool IsLoggedOnToAuthService(string authTokenServiceUrl)
        {
            // Runs the shared thread check from BasicAMLDeliveryWebService before asking the
            // controller. It sits outside the try, so anything it throws reaches the caller.
            BasicAMLDeliveryWebService.CheckForUiThreadCall();

            var isLogin = false;

            // Any exception from the controller is logged and reported as not logged on, so
            // callers cannot tell a failure from a genuine false.
            try
            {
                isLogin = AuthmanLiteController.GetInstance().IsLoggedOnToAuthService(authTokenServiceUrl, null);
            }
            catch (System.Exception ex)
            {
                Tracer.AML.Error(@"Auth Delivery webservice error when getting login info" + ex.Message);
            }
            return isLogin;
        }

        /// <summary>
        ///     Sends a web request, expects a DSWeb response, and translate it as necessary if authentication
        ///     is required. Because we support both anonymous and authenticated stores, we cannot force stores to have users
        ///     be authenticated before attempting requests to get store information.
        /// </summary>
        public DSWebResponse SendAndReceive(DSWebRequest request, bool allowCredUi, string displayName, string strRefURL, bool isSilentLogin = false)
        {
            try
            {
                if (!string.IsNullOrEmpty(strRefURL))
                {
                    // The Uri is built before the inner try, so a malformed reference URL throws
                    // UriFormatException to the caller. It is neither caught nor turned into a
                    // DSAuthException.
                    request.ReferenceUri = new System.Uri(strRefURL);
                }
                DSWebResponse dsWebResponse = null;

                try
                {
                    dsWebResponse = _webService.SendAndReceive(request, allowCredUi, isSilentLogin);
                }
                catch (System.Net.WebException e)
                {
                    // Any WebException comes back as a failure response; only receive failures
                    // are logged.
                    dsWebResponse = DSWebResponse.Failure(e, request.Uri);
                    if (e.Status == System.Net.WebExceptionStatus.ReceiveFailure)
                    {
                        Tracer.Raw.Warning(string.Format("Receive failure when trying to contact url {0}. Namely, {1}", request.GetTranslatedUrl(), strRefURL));
                    }
                }

                return dsWebResponse;
            }
            catch (ConnectionException cE)
            {
                ProblemReporter.NoteError();
                throw new DSAuthException(AuthenticationResult.Failure, cE);
            }
        }

        public async Task<DSWebResponse> SendAndReceiveAsync(DSWebRequest request, bool allowCredUi, string displayName,
            string strRefURL, bool isSilentLogin = false)
        {
            try
            {
                if (!string.IsNullOrEmpty(strRefURL))
                {
                    request.ReferenceUri = new System.Uri(strRefURL);
                }
                DSWebResponse response = null;

                try
                {
                    // ConfigureAwait(false) lets the failure handling and the return run on
                    // whatever thread completes the inner task, instead of on the caller's
                    // context.
                    response = await _webService.SendAndReceiveAsync(request, allowCredUi, isSilentLogin).ConfigureAwait(false);
                }
                catch (System.Net.WebException e)
                {
                    response = DSWebResponse.Failure(e, request.Uri);
                    if (e.Status == System.Net.WebExceptionStatus.ReceiveFailure)
                    {
                        Tracer.Raw.Warning($"Receive failure when trying to contact url {request.GetTranslatedUrl()}. Namely, {strRefURL}");
                    }
                }

                return response;
            }
            catch (ConnectionException cE)
            {
                ProblemReporter.NoteError();
                throw new DSAuthException(AuthenticationResult.Failure, cE);
            }
        }

        public async Task<DSWebResponse> SendAndReceiveAsyncWithToken(DSWebRequest request, bool allowCredUi, string displayName,
            string strRefURL, bool isSilentLogin = false)
        {
            try
            {
                if (!string.IsNullOrEmpty(strRefURL))
                {
                    request.ReferenceUri = new System.Uri(strRefURL);
                }
                DSWebResponse response = null;

                try
                {
                    // Same flow as SendAndReceiveAsync, but through the inner service's
                    // token-aware call.
                    response = await _webService.SendAndReceiveAsyncWithToken(request, allowCredUi, isSilentLogin).ConfigureAwait(false);
                }
                catch (System.Net.WebException e)
                {
                    response = DSWebResponse.Failure(e, request.Uri);
                    if (e.Status == System.Net.WebExceptionStatus.ReceiveFailure)
                    {
                        Tracer.Raw.Warning($"Receive failure when trying to contact url {request.GetTranslatedUrl()}. Namely, {strRefURL}");
                    }
                }

                return response;
            }
            catch (ConnectionException cE)
            {
                ProblemReporter.NoteError();
                throw new DSAuthException(AuthenticationResult.Failure, cE);
            }
        }

        public bool GenerateTrampolineUrlForAuth(string serviceUrl, bool allowCredUi, string optionalReferenceUrl, ref string outTrampolineUrl)
        {
            // This adapter generates no trampoline URLs. The result is always false, and
            // outTrampolineUrl is left as the caller passed it.
            return false;
        }

        public DSWebResponse GetSecondaryToken(DSWebRequest request, bool allowCredUi, ref string secondaryToken)
        {
            try
            {
                // Unlike the send methods, this has no WebException handling. A WebException from
                // the inner call reaches the caller as an exception rather than as a failure
                // response.
                return _webService.GetSecondaryToken(request, allowCredUi, ref secondaryToken);
            }
            catch (ConnectionException cE)
            {
                ProblemReporter.NoteError();
                throw new DSAuthException(AuthenticationResult.Failure, cE);
            }
        }

        public DSWebResponse SendAndReceiveWithTranslationOnly(DSWebRequest request)
        {
            try
            {
                // Passes false for both credential UI and silent login. No reference URL is set,
                // and a WebException propagates.
                return _webService.SendAndReceive(request, false, false);
            }
            catch (ConnectionException cE)
            {
                ProblemReporter.NoteError();
                throw new DSAuthException(AuthenticationResult.Failure, cE);
            }
        }

        public DSWebResponse SendAndReceiveWithToken(DSWebRequest request, bool allowCredUi, ref string secondaryToken)
        {
            try
            {
                // Forwards the caller's secondaryToken by reference, so whatever the inner service
                // writes to it is visible to the caller even if it then throws.
                return _webService.SendAndReceiveWithToken(request, allowCredUi, ref secondaryToken);
            }
            catch (ConnectionException cE)
            {
                ProblemReporter.NoteError();
                throw new DSAuthException(AuthenticationResult.Failure, cE);
            }
        }
        /// <summary>
        /// This and GetSessionCookie forward directly with no exception translation, so a
        /// ConnectionException surfaces unwrapped.
        /// </summary>
        public string GetTranslatedUrl(string storeUrl, bool allowCredUI = false)
        {
            return _webService.GetTranslatedUrl(storeUrl, allowCredUI);
        }

        public string GetSessionCookie(string onPremGatewayUrl)
        {
            return _webService.GetSessionCookie(onPremGatewayUrl);
        }
    }
}
