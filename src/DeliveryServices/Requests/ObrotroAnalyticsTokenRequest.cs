/*
 * Builds a POST to the given endpoint whose ContentType and Accept are both the CAS ticket
 * response type; no body or extra headers are set, and ToString labels it with the URI.
 */
using System;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    public class ObrotroAnalyticsTokenRequest : DSWebRequest
    {
        public ObrotroAnalyticsTokenRequest(Uri CASEndPointUri)
            : base(CASEndPointUri)
        {
            Method = HttpMethod.POST;
            ContentType = Dazzle.DeliveryServicesClient.DeliveryServices.ContentType.CASTicketResponse;
            Accept = Dazzle.DeliveryServicesClient.DeliveryServices.ContentType.CASTicketResponse;
        }

        public override string ToString()
        {
            return "Get anlytics token (" + Uri + ")";
        }
    }
}
