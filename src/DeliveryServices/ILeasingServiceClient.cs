/*
 * Declares a client that fetches call-home and lease-properties responses from given endpoints,
 * passing customer, instance, user and store identifiers.
 */
using System;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public interface ILeasingServiceClient
    {
        /// <summary>
        /// Unlike the lease-properties call, this one also sends a JSON payload and takes a
        /// silent-login flag that defaults to false.
        /// </summary>
        CallHomeResponse GetCallHomeResponse(bool allowCredUi, string displayName, Uri CallHomeEndPoint, string jsonPayload, string customerId, string instanceId, string userId, string storeBaseUrl, bool isSilentLogin = false );

        LeasePropertiesResponse GetLeasePropertiesResponse(bool allowCredUi, string displayName, Uri leasePropertiesUrl, string customerId, string instanceId, string userId, string storeBaseUrl);
    }
}
