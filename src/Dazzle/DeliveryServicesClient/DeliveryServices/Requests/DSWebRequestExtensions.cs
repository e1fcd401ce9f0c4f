namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    public static class DSWebRequestExtensions
    {
        /// <summary>
        /// The address the request goes to; for a UriTranslatedRequest that is the translated one.
        /// </summary>
        public static string GetTranslatedUrl(this DSWebRequest request)
        {
            return request.Uri.ToString();
        }
    }
}
