using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// Responsible for interaction with access token endpoint.
    /// </summary>
    public interface ITokenService
    {
        /// <summary>
        /// Gets user info.
        /// </summary>
        /// <param name="allowCredUi">Indicates whether or not to display credential UI if necessary.</param>
        /// <param name="displayName">A user friendly name that can be used in the UI if necessary.</param>
        /// <param name="tokenValidationServiceUrl">The HTTP||HTTPS based URL for which to direct credentials.</param>
        /// <returns>An ITokenValidationResponse interface that contains details of the request.</returns>
        ITokenValidationResponse GetUserInfo(bool allowCredUi, string displayName, Uri tokenValidationServiceUrl);

        /// <summary>
        /// On return, secondaryToken may hold a token that has been updated. Pass in the same
        /// variable on later calls.
        /// </summary>
        DSWebResponse SendReceiveWithToken(DSWebRequest request, bool allowCredUi, ref string secondaryToken);

        /// <summary>
        /// Gets a secondary token and writes it into the ref argument. The web response gives the
        /// HTTP outcome.
        /// </summary>
        DSWebResponse GetSecondaryToken(DSWebRequest request, bool allowCredUi, ref string secondaryToken);

    }
}
