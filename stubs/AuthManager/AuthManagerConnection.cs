// Stand-in for the auth manager client's connection to its service. It signs nobody in: requests
// go out over HTTP as they are, and every sign-in question is answered as for a client with no
// session.
namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    public class AuthManagerConnection : IAuthManagerConnection
    {
        public IAMHttpRequest CreateAMHttpRequest()
        {
            return new AMHttpRequest();
        }

        public bool IsLoggedOnToAuthService(string authTokenServiceUrl)
        {
            return false;
        }

        /// <summary>
        /// A trampoline URL carries a sign-in session; with none, there is nothing to hand over, so
        /// outTrampolineUrl is left as it was.
        /// </summary>
        public AuthenticationResult GenerateTrampolineUrl(string serviceUrl, AuthenticationFlags authFlags, string optionalReferenceUrl, ref string outTrampolineUrl)
        {
            return AuthenticationResult.Failure;
        }

        /// <summary>
        /// No session means no gateway to translate through: the URL comes back as it was given and
        /// false says nothing was translated.
        /// </summary>
        public bool GetTranslatedUrl(string storeUrl, AuthenticationFlags authFlags, out string normalUri)
        {
            normalUri = storeUrl;
            return false;
        }

        /// <summary>
        /// No gateway sign-in, so there is no session cookie.
        /// </summary>
        public void GetSessionCookie(string onPremGatewayUrl, out string sessionCookie)
        {
            sessionCookie = null;
        }

        public void Dispose()
        {
        }
    }
}
