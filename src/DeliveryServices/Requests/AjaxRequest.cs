/*
 * Builds a request to docUri from caller values: the method name is parsed into HttpMethod, Accept
 * comes from the header map, data becomes the body, and every header entry is copied onto Headers.
 */
using System;
using System.Collections.Generic;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests

{
    public class AjaxRequest : DSWebRequest
    {
        public AjaxRequest(Uri docUri, string data, IDictionary<string, string> packedHeaders, string method)
            : base(docUri)
        {
            // Upper-casing lets "get" parse as GET; an unmatched name leaves the enum default,
            // since the TryParse result is ignored.
            Enum.TryParse<HttpMethod>(method.ToUpperInvariant(), out var enumMethod);
            Method = enumMethod;
            // The map must hold an "Accept" key, or the indexer throws KeyNotFoundException.
            Accept = Dazzle.DeliveryServicesClient.DeliveryServices.ContentType.ConvertAndCreateContentTypeIfAbsent(
                packedHeaders["Accept"]);
            Content = data;
            AddHeaders(packedHeaders);
        }

        private void AddHeaders(IDictionary<string, string> packedHeaders)
        {
            foreach (var key in packedHeaders.Keys)
            {
                Headers.Add(key, packedHeaders[key]);
            }
        }

        public override string ToString()
        {
            return "Ajax Request (" + Uri + ")";
        }
    }
}
