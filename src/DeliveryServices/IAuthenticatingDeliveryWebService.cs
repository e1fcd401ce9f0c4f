using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using System.Threading.Tasks;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// Web service that can authenticate, taking the display name and reference URL that auth
    /// prompts and redirects need.
    /// </summary>
    public interface IAuthenticatingDeliveryWebService
    {
        /// <summary>
        /// Sends and receives a request for a specific URI.
        /// Timeout value will be based on the request type and the number of retryies already attempted.
        /// </summary>
        /// <param name="dwsRequest"></param>
        /// <param name="allowCredUi"></param>
        /// <param name="displayName"></param>
        /// <param name="strRefURL"></param>
        /// <param name="isSilentLogin">Value indicates whether login should not display UI. Affects only auth service</param>
        /// <returns></returns>
        DSWebResponse SendAndReceive(DSWebRequest dwsRequest, bool allowCredUi, string displayName, string strRefURL, bool isSilentLogin = false);
        /// <summary>
        /// Asynchronous form of SendAndReceive. The credential and silent-login rules are the same.
        /// </summary>
        Task<DSWebResponse> SendAndReceiveAsync(DSWebRequest dwsRequest, bool allowCredUi, string displayName, string strRefURL, bool isSilentLogin = false);
        Task<DSWebResponse> SendAndReceiveAsyncWithToken(DSWebRequest dwsRequest, bool allowCredUi, string displayName, string strRefURL, bool isSilentLogin = false);

        /// <summary>
        /// This fucntion is basically replicated from IBasicDeliveryWebService.SendAndreceive(), the difference 
        /// being that SendAndReceive(...) function lets the user choose the method using "GET", "POST", "PUT", etc, 
        /// whereas this one always uses POST and translation-request only.
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        DSWebResponse SendAndReceiveWithTranslationOnly(DSWebRequest request);
        /// <summary>
        /// The secondary token is passed by ref so that a refreshed value can be handed back.
        /// </summary>
        DSWebResponse SendAndReceiveWithToken(DSWebRequest request, bool allowCredUi, ref string secondaryToken);

        DSWebResponse GetSecondaryToken(DSWebRequest request, bool allowCredUi, ref string secondaryToken);

        /// <summary>
        /// Reports whether a logon to the auth token service at that URL already exists.
        /// </summary>
        bool IsLoggedOnToAuthService(string authTokenServiceUrl);

        /// <summary>
        /// Writes the trampoline URL into outTrampolineUrl. Read it only when the method returns
        /// true.
        /// </summary>
        bool GenerateTrampolineUrlForAuth(string serviceUrl, bool allowCredUi, string optionalReferenceUrl, ref string outTrampolineUrl);
        string GetTranslatedUrl(string storeUrl, bool allowCredUI = false);
        string GetSessionCookie(string onPremGatewayUrl);
    }
}
