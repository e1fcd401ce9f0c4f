/*
 * Describes a GET to the device-management endpoints discovery URI. It uses the same Accept type
 * as the push-events discovery request, and ToString names the service and URI.
 */
using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    public class DeviceManagementEndpointsServiceRequest : DSWebRequest
    {
        public DeviceManagementEndpointsServiceRequest(Uri DeviceManagementEndpointsServiceUri) : base(DeviceManagementEndpointsServiceUri)
        {
            Method = HttpMethod.GET;            
            Accept = ContentType.PushEventsServiceResponse;
        }
        public override string ToString()
        {
            return string.Format("Get {0} uri ({1})", "DeviceManagementEndpointsService", Uri);
        }
    }
}
