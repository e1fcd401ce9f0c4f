// Stand-in for the auth manager client's HTTP request interface.
using System;
using System.Collections.Generic;
using System.Net;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    public interface IAMHttpRequest : IDisposable
    {
        Uri Uri { get; set; }

        Uri ReferenceUri { get; set; }

        string UserAgentSuffix { get; set; }

        AuthenticationFlags AuthenticationFlags { get; set; }

        /// <summary>
        /// Request headers, each one "name:value" string (or a bare name).
        /// </summary>
        IList<string> Headers { get; }

        string Method { get; set; }

        DecompressionMethods AutomaticDecompression { get; set; }

        TimeSpan Timeout { get; set; }

        byte[] Body { get; set; }

        void AddHeader(HttpRequestHeader header, string value);

        void AddHeader(string name, string value);

        /// <summary>
        /// Sends the request; an HTTP error status comes back as a response, a failure to get any
        /// answer throws AuthManagerException.
        /// </summary>
        IAMHttpResponse GetResponse();
    }
}
