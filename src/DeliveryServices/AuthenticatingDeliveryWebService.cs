/*
 * Sends delivery-service web requests through an injected basic web service and asks an auth
 * manager connection about log-on state and trampoline URLs. SendAndReceive optionally sets the
 * request's reference URI, forwards the request, and turns a WebException into a failure response
 * instead of throwing. Both send methods turn a ConnectionException into a DSAuthException after
 * noting the error with ProblemReporter. Trampoline generation first maps the caller's CredUI
 * permission to authentication flags. The only state is the two collaborators supplied to the
 * constructor.
 */
using System;
using System.Diagnostics;
using System.Net;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Obrotro.DeliveryServices.Clients.AuthManagerUtils;
using Dazzle.DB;
using Dazzle.DeliveryServicesClient.Authentication;
using Dazzle.DeliveryServicesClient.Configuration;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.DeliveryServicesClient.ResourcesAggregation;
using Dazzle.DeliveryServicesClient.Resources;
using Dazzle.Model.Authentication;
using Dazzle.Model.Constants;
using Dazzle.Schema;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public class AuthenticatingDeliveryWebService : IAuthenticatingDeliveryWebService
    {
        private readonly IAuthManagerConnection _authManagerConnection;
        private readonly IBasicDeliveryWebService _webService;

        public AuthenticatingDeliveryWebService(IAuthManagerConnection authManagerConnection, IBasicDeliveryWebService webService)
        {
            _authManagerConnection = authManagerConnection;
            _webService = webService;
        }

        public bool IsLoggedOnToAuthService(String authTokenServiceUrl)
        {
            return _authManagerConnection.IsLoggedOnToAuthService(authTokenServiceUrl);
        }

        public DSWebResponse SendAndReceive(DSWebRequest request, bool allowCredUi, String displayName, String strRefURL)
        {
            try
            {
				// A null or empty reference URL leaves ReferenceUri unchanged; a non-empty string
				// that is not a valid absolute URI makes the Uri constructor throw
				// UriFormatException, which neither catch block handles.
				if (!String.IsNullOrEmpty(strRefURL))
				{
					request.ReferenceUri = new Uri(strRefURL);
				}

				// Send the webrequest, and handle authentication
				DSWebResponse dsWebResponse = null;
				try
				{
                    dsWebResponse = _webService.SendAndReceive(request, allowCredUi);

                }               
				catch(WebException e)
				{
					// Callers must check the returned response for failure, because a WebException
					// never escapes this method; a ConnectionException still reaches the outer
					// catch.
					dsWebResponse = DSWebResponse.Failure(e, request.Uri);
				}
				return dsWebResponse;
			}
            catch (ConnectionException cEx)
            {
                // The error is recorded, then rethrown as an Invalid authentication failure with
                // the original exception kept as the inner exception.
                ProblemReporter.NoteError();
                throw new DSAuthException(AuthenticationResult.Invalid, cEx);

            }

        }

        public Boolean GenerateTrampolineUrlForAuth(String serviceUrl, bool allowCredUi, String optionalReferenceUrl, out String outTrampolineUrl)
        {
            AuthenticationFlags authFlags = ConvertToAuthenticationFlags(allowCredUi);
            AuthenticationResult authenticationResult = _authManagerConnection.GenerateTrampolineUrl(serviceUrl, authFlags, optionalReferenceUrl, out outTrampolineUrl);
            // Only Trampoline yields true; any other result, Success included, yields false, while
            // outTrampolineUrl holds whatever the auth manager wrote.
            if (authenticationResult == AuthenticationResult.Trampoline)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

        public DSWebResponse SendAndReceiveWithTranslationOnly(DSWebRequest request)
        {
            try
            {
                // Passing false keeps the inner service from showing CredUI; unlike
                // SendAndReceive, a WebException is not converted here and reaches the caller.
                return _webService.SendAndReceive(request,false);

            }
            catch (ConnectionException cEx)
            {
                ProblemReporter.NoteError();
                throw new DSAuthException(AuthenticationResult.Invalid, cEx);

            }
        }

        //Convert boolean to AuthFlags so AuthService knows whether to show CredUI
        private static AuthenticationFlags ConvertToAuthenticationFlags(bool allowCredUi)
        {
            // DisableInteractiveLogon overrides the caller, so allowCredUi true still yields
            // NoCache when it is set.
            if (allowCredUi == false || Config.DisableInteractiveLogon)
            {
                return AuthenticationFlags.NoCache;
            }
            return AuthenticationFlags.AllowUserInteraction;
        }

        private static void ValidateAuthenticationResult(AuthenticationResult authenticationResult)
        {
            if (authenticationResult != AuthenticationResult.Success)
            {
                Tracer.DServices.Trace("Authentication failed with result {0}", authenticationResult);
                throw new DSAuthException(authenticationResult);
            }
        }

    }

}
