using System;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// An object that supports pings, using the HTTP 'HEAD' method.
    /// </summary>
    public interface IPingable
    {
        /// <summary>
        /// Sends a ping
        /// </summary>
        /// <param name="uri">URI to use for HTTP request</param>
        /// <returns> Object with details about the request</returns>
        IPingResponse Ping(Uri uri);
    }       
}
