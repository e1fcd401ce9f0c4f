/*
 * Copies an existing request through the base copy constructor and points the copy at a different
 * URI given as text.
 */
using System;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public class UriTranslatedRequest : DSWebRequest
    {
        public UriTranslatedRequest(DSWebRequest request, string authUrl)
            : base(request)
        {
            Uri = new Uri(authUrl);
        }
    }
}
