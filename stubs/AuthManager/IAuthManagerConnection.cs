// Stand-in for the auth manager client's connection interface.
using System;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    public interface IAuthManagerConnection : IDisposable
    {
        IAMHttpRequest CreateAMHttpRequest();

        bool IsLoggedOnToAuthService(string authTokenServiceUrl);

        AuthenticationResult GenerateTrampolineUrl(string serviceUrl, AuthenticationFlags authFlags, string optionalReferenceUrl, ref string outTrampolineUrl);

        bool GetTranslatedUrl(string storeUrl, AuthenticationFlags authFlags, out string normalUri);

        void GetSessionCookie(string onPremGatewayUrl, out string sessionCookie);
    }
}
