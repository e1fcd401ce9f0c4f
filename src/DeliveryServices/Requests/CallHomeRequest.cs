/*
 * Builds a JSON POST carrying jsonPayload, authorised with the dsAuthToken config value or, when
 * that is empty, the secondary token. It is tagged with customer, instance and user headers and a
 * per-request transaction id.
 */
using System;
using Dazzle.BaseClassLibrary.Utility;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    class CallHomeRequest : DSWebRequest
    {
        public CallHomeRequest(Uri callHomeURI, string jsonPayload, string customerId, string instanceId, string userId, string secondaryToken):
           base(callHomeURI)
        {
            Method = HttpMethod.POST;
            ContentType = Dazzle.DeliveryServicesClient.DeliveryServices.ContentType.Json;
            string authToken = ShieldConfig.GetConfigValue<string>("dsAuthToken");
            // The config token takes precedence; secondaryToken is used only when the config value
            // is null or empty.
            if (string.IsNullOrEmpty(authToken) && !string.IsNullOrEmpty(secondaryToken))
            {
                authToken = secondaryToken;
            }

            // With both tokens empty, the request goes out without an Authorization header.
            if (!string.IsNullOrEmpty(authToken))
            {
                Headers.Add("Authorization", "ObrotroAuth " + authToken);
            }

            Headers.Add("Obrotro-CustomerId", customerId);
            // The customer id is sent under two header names.
            Headers.Add("X-XD-CustomerId", customerId);
            Headers.Add("Obrotro-InstanceId", instanceId);
            Headers.Add("Obrotro-UserId", userId);
            // A new GUID per construction gives each request instance its own transaction id.
            Headers.Add("Obrotro-TransactionId", System.Guid.NewGuid().ToString());

            Content = jsonPayload;
            Accept = Dazzle.DeliveryServicesClient.DeliveryServices.ContentType.Json;
        }

        public override string ToString()
        {
            return "CallHomeRequest  (" + Uri + ")";
        }
    }
}
