// Stand-in for the auth manager client's HTTP request: sends itself over HTTP with HttpWebRequest
// and signs nobody in, so no credentials are added and the flags change nothing. Beside the system's
// trusted certificates it trusts the server certificate whose SHA-1 thumbprint the environment
// setting OBROTRO_TRUSTED_CERTIFICATE names (such as the store stand-in's, made at run time).
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Security;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    internal class AMHttpRequest : IAMHttpRequest
    {
        public Uri Uri { get; set; }

        public Uri ReferenceUri { get; set; }

        public string UserAgentSuffix { get; set; }

        public AuthenticationFlags AuthenticationFlags { get; set; }

        public IList<string> Headers { get; } = new List<string>();

        public string Method { get; set; }

        public DecompressionMethods AutomaticDecompression { get; set; }

        /// <summary>
        /// HttpWebRequest's own default until a caller sets one.
        /// </summary>
        public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(100);

        public byte[] Body { get; set; }

        public void AddHeader(HttpRequestHeader header, string value)
        {
            // WebHeaderCollection knows the wire name of each HttpRequestHeader.
            var named = new WebHeaderCollection();
            named.Add(header, value);
            AddHeader(named.GetKey(0), value);
        }

        public void AddHeader(string name, string value)
        {
            Headers.Add(name + ":" + value);
        }

        public IAMHttpResponse GetResponse()
        {
            var request = (HttpWebRequest)WebRequest.Create(Uri);
            request.Method = Method;
            request.AutomaticDecompression = AutomaticDecompression;
            request.Timeout = (int)Timeout.TotalMilliseconds;
            request.UserAgent = UserAgentSuffix;
            string trusted = Environment.GetEnvironmentVariable("OBROTRO_TRUSTED_CERTIFICATE");
            request.ServerCertificateValidationCallback = (sender, certificate, chain, errors) =>
                errors == SslPolicyErrors.None || string.Equals(certificate.GetCertHashString(), trusted, StringComparison.OrdinalIgnoreCase);
            foreach (string header in Headers)
            {
                // A bare name (no colon) goes out with an empty value.
                int colon = header.IndexOf(':');
                string name = colon < 0 ? header : header.Substring(0, colon);
                string value = colon < 0 ? string.Empty : header.Substring(colon + 1).Trim();
                SetHeader(request, name.Trim(), value);
            }

            try
            {
                if (Method != "GET" && Method != "HEAD")
                {
                    // Sent even when empty, so the server gets Content-Length: 0 rather than no length.
                    request.ContentLength = Body.Length;
                    using (var requestStream = request.GetRequestStream())
                    {
                        requestStream.Write(Body, 0, Body.Length);
                    }
                }
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return new AMHttpResponse(response);
                }
            }
            catch (WebException e) when (e.Response is HttpWebResponse errorResponse)
            {
                // The server answered with an error status: that is a response, not a failure.
                using (errorResponse)
                {
                    return new AMHttpResponse(errorResponse);
                }
            }
            catch (WebException e)
            {
                throw new AuthManagerException(e.Message, e);
            }
        }

        /// <summary>
        /// Headers HttpWebRequest keeps as properties go there; a repeated Accept is sent as one list.
        /// </summary>
        private static void SetHeader(HttpWebRequest request, string name, string value)
        {
            switch (name.ToLowerInvariant())
            {
                case "accept":
                    request.Accept = string.IsNullOrEmpty(request.Accept) ? value : request.Accept + ", " + value;
                    break;
                case "content-type":
                    request.ContentType = value;
                    break;
                default:
                    request.Headers.Add(name, value);
                    break;
            }
        }

        public void Dispose()
        {
        }
    }
}
