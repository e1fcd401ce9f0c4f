/*
 * Adapts an injected IBasicDeliveryWebServiceWithToken to the authenticating delivery interface,
 * using an IAuthManagerConnection for the logon check and for trampoline URL generation. Send
 * methods set the request's reference URI from a non-empty reference URL and forward to the inner
 * service. They turn a WebException into a failure DSWebResponse, logging a warning only on
 * receive failures. A ConnectionException from a wrapped send or token call is noted with
 * ProblemReporter and rethrown as a DSAuthException with AuthenticationResult.Failure. Trampoline
 * generation maps the credential-UI choice and the DisableInteractiveLogon setting to
 * authentication flags before asking the connection.
 */
using System.Threading.Tasks;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model.Authentication;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public class AuthenticatingAuthManDeliveryWebService : IAuthenticatingDeliveryWebService
    {
        private readonly IAuthManagerConnection _authManagerConnection;
        private readonly IBasicDeliveryWebServiceWithToken _webService;

        public AuthenticatingAuthManDeliveryWebService(IAuthManagerConnection authManagerConnection, IBasicDeliveryWebServiceWithToken webService)
        {
            _authManagerConnection = authManagerConnection;
            _webService = webService;
        }

        public bool IsLoggedOnToAuthService(string authTokenServiceUrl)
        {
            // Delegates entirely to the auth manager connection. Unlike the send methods, nothing
            // is caught here.
            return _authManagerConnection.IsLoggedOnToAuthService(authTokenServiceUrl);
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
                    // Created outside the inner try and not caught by the outer one, so an invalid
                    // reference URL throws UriFormatException to the caller.
                    request.ReferenceUri = new System.Uri(strRefURL);
                }
                DSWebResponse dsWebResponse = null;

                try
                {
                    // The inner call always receives false for silent login, so the isSilentLogin
                    // argument does not affect this synchronous send.
                    dsWebResponse = _webService.SendAndReceive(request, allowCredUi, false);
                }
                catch (System.Net.WebException e)
                {
                    // Any WebException comes back as a failure response; only receive failures
                    // are logged.
                    dsWebResponse = DSWebResponse.Failure(e, request.Uri);
                    if (e.Status == System.Net.WebExceptionStatus.ReceiveFailure)
                    {
                        Tracer.Raw.Warning($"Receive failure when trying to contact url {request.GetTranslatedUrl()}. Namely, {strRefURL}");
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
                    // ConfigureAwait(false) means the failure mapping and the return need not
                    // resume on the caller's synchronization context.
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
                    // Goes through the inner service's SendAndReceiveAsync, the same call
                    // SendAndReceiveAsync makes above, so both methods behave alike in this class.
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

        public bool GenerateTrampolineUrlForAuth(string serviceUrl, bool allowCredUi, string optionalReferenceUrl, ref string outTrampolineUrl)
        {
            //Detection and authentication change destroys the ability to generate a trampoline because
            //the flags are ignored and the call is translated to a detection call which contains no pass-through options.
            var authFlags = ConvertToAuthenticationFlags(allowCredUi);
            // outTrampolineUrl is passed by reference to the connection, so any value it writes
            // stays with the caller even when false is returned.
            var authResult = _authManagerConnection.GenerateTrampolineUrl(serviceUrl, authFlags, optionalReferenceUrl, ref outTrampolineUrl);

            // Only Detected counts as success; any other AuthenticationResult, such as Failure,
            // yields false.
            if (authResult == AuthenticationResult.Detected)
                return true;
            return false;
        }

        public DSWebResponse SendAndReceiveWithTranslationOnly(DSWebRequest request)
        {
            try
            {
                // Both credential UI and silent login are off. No reference URL is applied, and a
                // WebException is not caught, so it propagates.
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
                // Passes secondaryToken by reference, so any value the inner service assigns
                // reaches the caller. A WebException is not mapped to a failure response here.
                return _webService.SendAndReceiveWithToken(request, allowCredUi, ref secondaryToken);
            }
            catch (ConnectionException cE)
            {
                ProblemReporter.NoteError();
                throw new DSAuthException(AuthenticationResult.Failure, cE);
            }
        }

        /// <summary>
        /// Returns Interactive only when the caller allows credential UI and the config does not
        /// disable interactive logon; otherwise it returns Inquire. For example, allowCredUi true
        /// with DisableInteractiveLogon true gives Inquire.
        /// </summary>
        private static AuthenticationFlags ConvertToAuthenticationFlags(bool allowCredUi)
        {
            if (!allowCredUi || Model.Config.DisableInteractiveLogon)
                return AuthenticationFlags.Inquire;
            return AuthenticationFlags.Interactive;
        }

        public DSWebResponse GetSecondaryToken(DSWebRequest request, bool allowCredUi, ref string secondaryToken)
        {
            try
            {
                // Same ConnectionException translation as the send methods, but with no
                // WebException handling.
                return _webService.GetSecondaryToken(request, allowCredUi, ref secondaryToken);
            }
            catch (ConnectionException cE)
            {
                ProblemReporter.NoteError();
                throw new DSAuthException(AuthenticationResult.Failure, cE);
            }
        }
        /// <summary>
        /// GetTranslatedUrl and GetSessionCookie forward without catching anything, so a
        /// ConnectionException arrives unwrapped.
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
