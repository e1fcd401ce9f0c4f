using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using System.Threading.Tasks;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// Ordered from least to most user interaction.
    /// </summary>
    public enum AllowLogon
    {
        None,
        Silent,
        Interactive
    }

    /// <summary>
    /// Unlike System.Net.Http.HttpMethod, this is an enum, so it can be switched on. Ordinals
    /// follow declaration order.
    /// </summary>
    public enum HttpMethod
    {
        GET,
        POST,
        DELETE,
        PUT,
        HEAD,
        OPTIONS,
        CONNECT,
        TRACE,
        PATCH,
    }

    /// <summary>
    /// Sends store requests without the display name or reference URL context needed for
    /// interactive auth.
    /// </summary>
    public interface IBasicDeliveryWebService
    {
        /// <summary>
        /// Sends and receives a request for a specific URI.
        /// Timeout value will be based on the request type and the number of retryies already attempted.
        /// </summary>
        /// <param name="dwsRequest"></param>
        /// <param name="allowCredUi"></param>
        /// <param name="isSilentLogin">Value indicates whether login should not display UI. Affects only auth service</param>
        /// <returns></returns>
        DSWebResponse SendAndReceive(DSWebRequest dwsRequest, bool allowCredUi, bool isSilentLogin = false);
        /// <summary>
        /// Asynchronous form of SendAndReceive, with the same meaning for credentials and silent
        /// login.
        /// </summary>
        Task<DSWebResponse> SendAndReceiveAsync(DSWebRequest dwsRequest, bool allowCredUi, bool isSilentLogin = false);
    }
}
