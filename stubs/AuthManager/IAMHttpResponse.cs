// Stand-in for the auth manager client's HTTP response interface.
using System.Collections.ObjectModel;
using System.IO;
using System.Net;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    public interface IAMHttpResponse
    {
        HttpStatusCode StatusCode { get; }

        /// <summary>
        /// Response headers, each one "name:value" string.
        /// </summary>
        ReadOnlyCollection<string> Headers { get; }

        /// <summary>
        /// The secondary token the server sent with the response, or null.
        /// </summary>
        string GetSecondaryToken { get; }

        ReadOnlyCollection<string> GetHeaderValues(HttpResponseHeader header);

        Stream GetResponseBodyStream();
    }
}
