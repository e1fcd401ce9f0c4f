// Stand-in for the AuthmanLite controller's interface.
using System.Threading.Tasks;

namespace AuthmanLite
{
    public interface IAuthmanLiteController
    {
        bool IsSilentLoginInProgress { get; }

        IAMLResponse SendReceive(string amlRequest, string body, string requestHeaders);

        Task<IAMLResponse> SendReceiveAsync(string amlRequest, string body, string requestHeaders);

        Task<IAMLResponse> SendReceiveAsyncWithToken(string amlRequest, string body, string requestHeaders);

        IAMLResponse GetSecondaryToken(string amlRequest, string body, string requestHeaders);

        string DecryptSecondaryToken(string referenceUri, string token);

        string getTranslatedUrl(string storeUrl);

        string getSessionCookie(string onPremGatewayUrl);
    }
}
