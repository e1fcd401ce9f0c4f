// Stand-in for the auth manager client's HTTP response: what the server sent back, read in full so
// the connection is released at once.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Net;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    internal class AMHttpResponse : IAMHttpResponse
    {
        /// <summary>
        /// The header the store server puts its secondary token in.
        /// </summary>
        private const string SecondaryTokenHeader = "X-Obrotro-SecondaryToken";

        private readonly WebHeaderCollection _headers;
        private readonly byte[] _body;

        public AMHttpResponse(HttpWebResponse response)
        {
            StatusCode = response.StatusCode;
            _headers = response.Headers;
            using (var responseStream = response.GetResponseStream())
            using (var body = new MemoryStream())
            {
                responseStream.CopyTo(body);
                _body = body.ToArray();
            }

            var lines = new List<string>();
            foreach (string name in _headers.AllKeys)
            {
                foreach (string value in _headers.GetValues(name) ?? new[] { string.Empty })
                {
                    lines.Add(name + ":" + value);
                }
            }
            Headers = lines.AsReadOnly();
        }

        public HttpStatusCode StatusCode { get; }

        public ReadOnlyCollection<string> Headers { get; }

        public string GetSecondaryToken => _headers[SecondaryTokenHeader];

        public ReadOnlyCollection<string> GetHeaderValues(HttpResponseHeader header)
        {
            string value = _headers[header];
            return Array.AsReadOnly(value == null ? new string[0] : new[] { value });
        }

        public Stream GetResponseBodyStream()
        {
            return new MemoryStream(_body, false);
        }
    }
}
