/*
 * Contract for getting user info as a token validation response from a given service URL.
 */
using System;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public interface IUserInfoService
    {
        TokenValidationResponse GetUserInfo(bool allowCredUi, String displayName, Uri tokenValidationServiceUrl);
    }
}
