/*
 * Builds a GET request for lease properties, sending identity values as headers and a fresh
 * transaction id for each instance.
 */
using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    public class LeasePropertiesRequest : DSWebRequest
    {
        public LeasePropertiesRequest(Uri leasePropertiesUrl, string customerId, string instanceId, string userId, string secondaryToken)
            : base(leasePropertiesUrl)
        {
            Method = HttpMethod.GET;
            ContentType = ContentType.Json;

            // With a null or empty token no Authorization header is sent; otherwise the value is
            // the same "ObrotroAuth " prefix as Constants.SecondaryTokenPrefix followed by the
            // token.
            if (!string.IsNullOrEmpty(secondaryToken))
            {
                // Add authorization header
                Headers.Add("Authorization", "ObrotroAuth " + secondaryToken);
            }

            // The customer id is sent under two header names.
            Headers.Add("Obrotro-CustomerId", customerId);
            Headers.Add("X-XD-CustomerId", customerId);
            Headers.Add("Obrotro-InstanceId", instanceId);
            Headers.Add("Obrotro-UserId", userId);

            Headers.Add("Obrotro-TransactionId", Guid.NewGuid().ToString());
            Accept = ContentType.Json;
        }

        /// <summary>
        /// Returns a simple string representation of this request.
        /// </summary>
        public override string ToString()
        {
            return "LeasePropertiesRequest  (" + Uri + ")";
        }
    }
}
