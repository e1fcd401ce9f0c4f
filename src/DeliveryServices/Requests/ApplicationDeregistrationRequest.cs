/*
 * Builds the HTTP DELETE that deregisters an application. JSON is set for both Accept and
 * ContentType, and the customer, instance and user identifiers go in three request headers. The id
 * and application identifier are written into placeholders in the endpoint path, and the request
 * URI is then replaced with the result.
 */
using System;
using System.Diagnostics.CodeAnalysis;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    internal class ApplicationDeregistrationRequest : DSWebRequest
    {
        public ApplicationDeregistrationRequest(Uri ApplicationDeregistrationUrl, string customerId, string InstanceId, string UserId, string applicationIdentifier, string id) : base(ApplicationDeregistrationUrl)
        {
            Accept = ContentType.Json;
            ContentType = ContentType.Json;
            this.Headers.Add("Obrotro-CustomerId", customerId);
            this.Headers.Add("Obrotro-InstanceId", InstanceId);
            this.Headers.Add("Obrotro-UserId", UserId);
            this.Method = HttpMethod.DELETE;
            // AbsolutePath comes back escaped, so a template path written with {id} arrives as
            // %7Bid%7D; that is why Interpolate searches for the encoded braces.
            string DeregistrationUrl = Interpolate(ApplicationDeregistrationUrl.AbsolutePath, id, applicationIdentifier);
            // Only the rewritten path is resolved against the original URL, so its scheme and host
            // are kept but any query string is dropped.
            Uri = new Uri(ApplicationDeregistrationUrl, DeregistrationUrl);
        }
        private string Interpolate(string absolutePath, string id, string applicationIdentifier)
        {
            // A null value becomes an empty segment: /apps/%7Bid%7D/x with id null gives /apps//x.
            return (absolutePath.Replace("%7Bid%7D", id ?? "").Replace("%7BapplicationIdentifier%7D", applicationIdentifier ?? ""));
        }
        public override string ToString()
        {
            return $"IWS Deregister Application uri {Uri}";
        }
    }
}
