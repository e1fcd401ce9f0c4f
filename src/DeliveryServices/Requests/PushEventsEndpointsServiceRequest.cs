/*
 * Describes a GET to the push-events endpoints discovery URI with the push-events Accept type.
 * ToString names the service and URI.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    public class PushEventsEndpointsServiceRequest : DSWebRequest
    {
        public PushEventsEndpointsServiceRequest(Uri PushEventsEndpointsServiceUri) : base(PushEventsEndpointsServiceUri)
        {
            Method = HttpMethod.GET;
            Accept = ContentType.PushEventsServiceResponse;
        }


        public override string ToString()
        {
            return string.Format("Get {0} uri ({1})", "PushEventsEndpointsService", Uri);
        }
    }
}
