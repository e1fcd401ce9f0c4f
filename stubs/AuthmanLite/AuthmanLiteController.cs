// Stand-in for the AuthmanLite controller. It signs nobody in: it sends each request over HTTP
// itself and answers with the status, headers and body the server sent, as the JSON the library
// parses; a request that gets no answer comes back with the WinHTTP-style code of the failure.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Obrotro.DeliveryServices.Clients.AuthManager;

namespace AuthmanLite
{
    public class AuthmanLiteController : IAuthmanLiteController
    {
        private static readonly AuthmanLiteController Instance = new AuthmanLiteController();

        public static AuthmanLiteController GetInstance()
        {
            return Instance;
        }

        /// <summary>
        /// Nobody is signed in, silently or otherwise.
        /// </summary>
        public bool IsSilentLoginInProgress => false;

        public bool IsLoggedOnToAuthService(string authTokenServiceUrl, string userName)
        {
            return false;
        }

        public IAMLResponse SendReceive(string amlRequest, string body, string requestHeaders)
        {
            return Send(amlRequest, body, requestHeaders);
        }

        public Task<IAMLResponse> SendReceiveAsync(string amlRequest, string body, string requestHeaders)
        {
            return Task.Run<IAMLResponse>(() => Send(amlRequest, body, requestHeaders));
        }

        public Task<IAMLResponse> SendReceiveAsyncWithToken(string amlRequest, string body, string requestHeaders)
        {
            return Task.Run<IAMLResponse>(() => Send(amlRequest, body, requestHeaders));
        }

        /// <summary>
        /// Like SendReceive, but the token comes back encrypted for the request's reference URI;
        /// DecryptSecondaryToken with the same URI reads it.
        /// </summary>
        public IAMLResponse GetSecondaryToken(string amlRequest, string body, string requestHeaders)
        {
            var response = Send(amlRequest, body, requestHeaders);
            if (!string.IsNullOrEmpty(response.Token))
            {
                string referenceUri = (string)JObject.Parse(amlRequest)["referenceUri"];
                byte[] encrypted = ProtectedData.Protect(
                    Encoding.UTF8.GetBytes(response.Token), Encoding.UTF8.GetBytes(referenceUri), DataProtectionScope.CurrentUser);
                response.Token = Convert.ToBase64String(encrypted);
            }
            return response;
        }

        public string DecryptSecondaryToken(string referenceUri, string token)
        {
            byte[] decrypted = ProtectedData.Unprotect(
                Convert.FromBase64String(token), Encoding.UTF8.GetBytes(referenceUri), DataProtectionScope.CurrentUser);
            return Encoding.UTF8.GetString(decrypted);
        }

        /// <summary>
        /// No session means no gateway to translate through, so the URL comes back as given.
        /// </summary>
        public string getTranslatedUrl(string storeUrl)
        {
            return storeUrl;
        }

        /// <summary>
        /// No gateway sign-in, so there is no session cookie.
        /// </summary>
        public string getSessionCookie(string onPremGatewayUrl)
        {
            return null;
        }

        /// <summary>
        /// amlRequest is the JSON the library builds (method, url, referenceUri, returnSecondaryToken...);
        /// requestHeaders is a JSON object of header names and values.
        /// </summary>
        private static AMLResponse Send(string amlRequest, string body, string requestHeaders)
        {
            JObject request = JObject.Parse(amlRequest);
            var httpRequest = new AMHttpRequest
            {
                Uri = new Uri((string)request["url"]),
                Method = (string)request["method"],
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                Body = Encoding.UTF8.GetBytes(body ?? string.Empty)
            };
            foreach (var header in JsonConvert.DeserializeObject<Dictionary<string, string>>(requestHeaders))
            {
                httpRequest.AddHeader(header.Key, header.Value);
            }

            IAMHttpResponse httpResponse;
            try
            {
                httpResponse = httpRequest.GetResponse();
            }
            catch (AuthManagerException e)
            {
                return new AMLResponse
                {
                    ErrorCode = WinHttpErrorCode(((WebException)e.InnerException).Status).ToString(),
                    ErrorMsg = e.Message
                };
            }

            var headers = new Dictionary<string, string>();
            foreach (string line in httpResponse.Headers)
            {
                int colon = line.IndexOf(':');
                string name = line.Substring(0, colon);
                string value = line.Substring(colon + 1);
                headers[name] = headers.TryGetValue(name, out string earlier) ? earlier + "," + value : value;
            }
            byte[] responseBody;
            using (var bodyStream = httpResponse.GetResponseBodyStream())
            using (var copy = new MemoryStream())
            {
                bodyStream.CopyTo(copy);
                responseBody = copy.ToArray();
            }

            var json = new JObject
            {
                ["statusCode"] = (int)httpResponse.StatusCode,
                ["headers"] = JsonConvert.SerializeObject(headers),
                ["body"] = Convert.ToBase64String(responseBody)
            };
            return new AMLResponse
            {
                // Indented, so the status reads "statusCode": NNN as the library looks for it.
                Response = json.ToString(Formatting.Indented),
                Token = (string)request["returnSecondaryToken"] == "true" ? httpResponse.GetSecondaryToken : null
            };
        }

        /// <summary>
        /// The WinHTTP error a native client reports for each way a request can get no answer; 1000
        /// is the generic code for any other failure.
        /// </summary>
        private static int WinHttpErrorCode(WebExceptionStatus status)
        {
            switch (status)
            {
                case WebExceptionStatus.Timeout:
                    return 12002;
                case WebExceptionStatus.NameResolutionFailure:
                    return 12007;
                case WebExceptionStatus.ConnectFailure:
                    return 12029;
                case WebExceptionStatus.ConnectionClosed:
                case WebExceptionStatus.ReceiveFailure:
                case WebExceptionStatus.SendFailure:
                case WebExceptionStatus.KeepAliveFailure:
                    return 12030;
                case WebExceptionStatus.ServerProtocolViolation:
                    return 12152;
                case WebExceptionStatus.SecureChannelFailure:
                case WebExceptionStatus.TrustFailure:
                    return 12175;
                default:
                    return 1000;
            }
        }
    }
}
