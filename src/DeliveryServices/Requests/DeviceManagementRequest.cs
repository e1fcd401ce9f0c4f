/*
 * Builds the POST that sends a caller-supplied JSON body to the device management URL. The
 * customer, instance and user identifiers travel as headers.
 */
using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    internal class DeviceManagementRequest : DSWebRequest
    {
        public DeviceManagementRequest(Uri DeviceManagementUrl, string customerId, string InstanceId, string UserId, string body) : base(DeviceManagementUrl)
        {
            Accept = ContentType.Json;
            ContentType = ContentType.Json;
            Headers.Add("Obrotro-CustomerId", customerId);
            Headers.Add("Obrotro-InstanceId", InstanceId);
            Headers.Add("Obrotro-UserId", UserId);
            Method = HttpMethod.POST;
            Content = body;
            // The URL is used exactly as given, with no placeholder replacement, unlike the
            // application deregistration request.
            Uri = DeviceManagementUrl;
        }
        public override string ToString()
        {
            return $"IWS Register/Deregister Device uri {Uri}";
        }
    }
}
