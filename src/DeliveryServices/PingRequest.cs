/*
 * Builds a resource enumeration request for the given URI, with its timeout shortened to ten
 * seconds.
 */
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public class PingRequest : ResourceEnumerationRequest
    {
        public PingRequest(Uri uri) : base(uri)
        {
            Timeout = TimeSpan.FromSeconds(10);
        }
    }
}
