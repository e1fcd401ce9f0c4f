using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using System.Threading.Tasks;
using Obrotro.DeliveryServices.Clients.AuthManager;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// Adds token handling, URL translation and session cookie lookup to the basic web service.
    /// </summary>
    public interface IBasicDeliveryWebServiceWithToken : IBasicDeliveryWebService
    {
        /// <summary>
        /// Sends and receives a request for a specific URI.
        /// Timeout value will be based on the request type and the number of retryies already attempted.
        /// </summary>
        /// <param name="dwsRequest"></param>
        /// <param name="allowCredUi"></param>
        /// <returns></returns>
        DSWebResponse SendAndReceiveWithToken(DSWebRequest dwsRequest, bool allowCredUi, ref string tokenVal);
        /// <summary>
        /// Unlike the sync version, this takes no token by ref, so an updated token is not returned
        /// to the caller.
        /// </summary>
        Task<DSWebResponse> SendAndReceiveAsyncWithToken(DSWebRequest dwsRequest, bool allowCredUi, bool isSilentLogin = false);

        /// <summary>
        /// Applies the given flags. The return value is the set now in effect.
        /// </summary>
        AuthenticationFlags UseAuthenticationFlags(AuthenticationFlags authenticationFlags);

        DSWebResponse GetSecondaryToken(DSWebRequest request, bool allowCredUi, ref string secondaryToken);

        /// <summary>
        /// allowCredUI defaults to false, so translation does not prompt unless the caller asks it
        /// to.
        /// </summary>
        string GetTranslatedUrl(string storeUrl, bool allowCredUI = false);
        string GetSessionCookie(string onPremGatewayUrl);
    }
}
