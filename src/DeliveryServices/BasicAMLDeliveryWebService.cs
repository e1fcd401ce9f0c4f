using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.Model;
using System.Threading.Tasks;
using System.Threading;
using Config = Dazzle.Model.Config;
using Newtonsoft.Json.Linq;
using System.Diagnostics;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    using AuthmanLite;
    using Newtonsoft.Json;
    /// <summary>
    /// Service implementation which use AuthenticationManager.
    /// Currently there can be only a single basic authentication manager instance.
    /// So all first level requests can be only single threaded.
    /// </summary>
    public class BasicAMLDeliveryWebService : IBasicDeliveryWebServiceWithToken
    {
        /// <summary>
        /// Sentinel value (never a real request URI) used for failure responses when
        /// no usable URI is available.
        /// </summary>
        private static readonly Uri NullRequestUri = new Uri("https://null");
        /// <summary>
        /// Optional injected controller; when null, Aml falls back to the shared controller
        /// instance on every access.
        /// </summary>
        private readonly IAuthmanLiteController authmanLiteController;
        /// <summary>
        /// Accumulates flags across UseAuthenticationFlags calls; bits are only ever added here,
        /// never cleared.
        /// </summary>
        AuthenticationFlags AuthenticationFlags;

        /// <summary>
        /// Validates that the given <see cref="Uri"/> is absolute and uses an HTTP or HTTPS scheme.
        /// </summary>
        private static bool IsValidRequestUri(Uri uri)
        {
            // Rejects null, relative and any non-HTTP(S) scheme, so a null request or null Uri
            // fails here before any dereference.
            return uri != null && uri.IsAbsoluteUri
                && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
        }

        /// <summary>
        /// Returns the scheme of an absolute <see cref="Uri"/>, or a descriptive string such as
        /// <c>"null"</c> or <c>"relative"</c> when the URI is null or relative; used in
        /// exception messages for URIs that cannot supply an absolute scheme.
        /// </summary>
        private static string GetUriSchemeForError(Uri uri)
            => uri == null ? "null" : (!uri.IsAbsoluteUri ? "relative" : uri.Scheme);

        /// <summary>
        /// Attempts to rebuild <paramref name="original"/> from its normalized <see
        /// cref="Uri.GetComponents(UriComponents, UriFormat)"/> representation.
        /// Returns a failed response when the URI scheme is unsupported.
        /// </summary>
        private static DSWebResponse TrySanitizeUri(Uri original, out Uri sanitized)
        {
            // Assigned before the try so the out parameter is set on every return path, including
            // the exception path.
            sanitized = null;
            try
            {
                // Rebuilding from the escaped absolute form can still throw for inputs the
                // original Uri accepted, which is caught below.
                sanitized = new Uri(original.GetComponents(UriComponents.AbsoluteUri, UriFormat.UriEscaped));
            }
            catch (UriFormatException ex)
            {
                // Falls back to the sentinel when the original is null so Failure always receives
                // a Uri.
                return DSWebResponse.Failure(new ArgumentException(
                    "Malformed URI could not be sanitized: " + GetUriSchemeForError(original), ex),
                    original ?? NullRequestUri, "ServiceUnavailable");
            }

            // Checked again after rebuilding because the scheme is re-parsed from the escaped
            // string and is not assumed to match the original.
            if (sanitized.Scheme != Uri.UriSchemeHttps && sanitized.Scheme != Uri.UriSchemeHttp)
            {
                return DSWebResponse.Failure(new ArgumentException(
                    "Unsupported URI scheme after sanitization: " + sanitized.Scheme), sanitized, "ServiceUnavailable");
            }

            // Null means success; callers treat any non-null return as the failure response to
            // hand back.
            return null;
        }

        /// <summary>
        /// Returns <see cref="Uri"/> for the given absolute <paramref name="url"/>, or <see cref="NullRequestUri"/>
        /// when parsing fails or the parsed URI is not absolute, so that sentinel URIs are passed to <see cref="DSWebResponse.Failure"/>
        /// instead of constructing a <see cref="Uri"/> from an arbitrary string.
        /// </summary>
        private static Uri SafeCreateUri(string url)
        {
            // Only absolute URIs are accepted; a relative or unparsable string yields the sentinel
            // rather than throwing.
            if (Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return uri;
            }
            return NullRequestUri;
        }

        /// <summary>
        /// Resolved on each use, so with no injected controller every access goes through
        /// GetInstance.
        /// </summary>
        private IAuthmanLiteController Aml { get => this.authmanLiteController ?? AuthmanLiteController.GetInstance(); }
        public BasicAMLDeliveryWebService(IAuthmanLiteController authmanLiteController = null) { this.authmanLiteController = authmanLiteController; }

        /// <summary>
        /// Builds the controller's JSON request by string concatenation and hands back the body and
        /// the serialized headers through the ref parameters.
        /// </summary>
        private string ConstructAMLRequest(DSWebRequest dwsRequest, bool allowCredUi, ref string body, ref string requestHeaders, bool includeSecondaryToken, bool isSilentLogin = false)
        {
            string amlrequest = String.Empty;
            string authType = "DSAuth";
            // A silent login already in progress overrides the caller: credential UI is forced off
            // and the silent-login flag is forced on.
            if (Aml != null && Aml.IsSilentLoginInProgress)
            {
                allowCredUi = false;
                isSilentLogin = true;
            }
            try
            {
                // Copies the request headers so that defaults added below never change the
                // caller's request.
                var dictHeaders = dwsRequest.Headers.AllKeys.ToDictionary(k => k, k => dwsRequest.Headers[k]);
                body = dwsRequest.Content;
                //we need to pass append Content-Type header correctly so that the webservice
                //does not resort to the default(application/XML) if it is NULL so
                //check for the type if it is null append CONTENTTYPE_NULL
                if (dwsRequest.HasContent && ContentType.None != dwsRequest.ContentType && !dictHeaders.ContainsKey("Content-Type"))
                {
                    // Content-Type is added only when the caller did not set one, so an explicit
                    // header always wins.
                    dictHeaders.Add("Content-Type", dwsRequest.ContentType.ToString());
                }
                else if (body.Length > 0 && dwsRequest.Headers["Content-Type"] == null && !dictHeaders.ContainsKey("Content-Type"))
                {
                    // For non-empty content, if Content-Type was not specified, it's important to specify it correctly (if we know it).
                    // Depending on the server configuration, the server may decode the request content based upon a declared
                    // Content-Type header value; by default, ASP.NET Web API expects the content to be either XML or JSON, and
                    // returns an HTTP 415 Unsupported Media Type error code if the request has non-empty content with some other specified
                    // content-type and the content cannot be deserialized based upon this content-type.
                    dictHeaders.Add("Content-Type", "text/plain");
                }

                // Accept and the app-protection header follow the same rule: defaults are added
                // only when absent.
                if (!dictHeaders.ContainsKey("Accept"))
                    dictHeaders.Add("Accept", dwsRequest.Accept.ToString());
                // The app-protection header is sent only when not running on Windows Server.
                if (!ConfigUtils.IsWindowsServer() && !dictHeaders.ContainsKey(Config.AppProtectionHeader))
                    dictHeaders.Add(Config.AppProtectionHeader, true.ToString());

                requestHeaders = JsonConvert.SerializeObject(dictHeaders);
                // Values are inserted without JSON escaping; AbsoluteUri is already escaped, and
                // the method and flags come from fixed enum or bool text.
                amlrequest = $@"{{""authType"":""{authType}"","
                            + $@"""method"":""{dwsRequest.Method}"","
                            + $@"""url"":""{dwsRequest.Uri.AbsoluteUri}"","
                            + $@"""referenceUri"":""{dwsRequest.ReferenceUri.AbsoluteUri}"",";
                // Optional keys sit before allowCredUi, which is always last and closes the
                // object, so no trailing comma is ever left.
                amlrequest += (includeSecondaryToken ? @"""returnSecondaryToken"":""true"",": "");
                amlrequest += (isSilentLogin ? @"""allowSilentLogin"":""true"",": "");
                // Lower-cased so the value reads "true" or "false" rather than .NET's "True" or
                // "False".
                amlrequest += @"""allowCredUi"":""" + allowCredUi.ToString().ToLowerInvariant() + "\"}";
                return amlrequest;

            }
            catch (Exception)
            { throw; }

        }
        /// <summary>
        /// Blocking version to support backwards compatibility
        /// </summary>
        /// <param name="dwsRequest"></param>
        /// <param name="allowCredUi"></param>
        /// <returns></returns>
        public DSWebResponse SendAndReceive(DSWebRequest dwsRequest, bool allowCredUi, bool isSilentLogin = false)
        {
            // Throws rather than returning a failure response, because blocking the UI thread is a
            // caller error.
            CheckForUiThreadCall();
            if (!IsValidRequestUri(dwsRequest?.Uri))
            { return DSWebResponse.Failure(new ArgumentException("Unsupported URI scheme: " + GetUriSchemeForError(dwsRequest?.Uri)), dwsRequest?.Uri ?? NullRequestUri, "ServiceUnavailable"); }
            if (!IsValidRequestUri(dwsRequest?.ReferenceUri))
            { return DSWebResponse.Failure(new ArgumentException("Unsupported URI scheme: " + GetUriSchemeForError(dwsRequest?.ReferenceUri)), dwsRequest?.ReferenceUri ?? NullRequestUri, "ServiceUnavailable"); }
            // Only the sanitize result matters here; the rebuilt Uri is discarded and the original
            // Uri is still sent.
            DSWebResponse sanitizeFailure = TrySanitizeUri(dwsRequest.Uri, out _);
            if (sanitizeFailure != null) return sanitizeFailure;

            try
            {
                String body = String.Empty;
                String requestHeaders = String.Empty;
                string referenceUri = dwsRequest.ReferenceUri.AbsoluteUri;
                string amlRequest = ConstructAMLRequest(dwsRequest, allowCredUi, ref body, ref requestHeaders, false, isSilentLogin);
     
                IAMLResponse authmanLiteResponse = Aml.SendReceive(amlRequest, body, requestHeaders);
                if (String.IsNullOrEmpty(authmanLiteResponse.ErrorCode))
                {
                    // Responses are keyed by the reference URI here, while the async variants use
                    // the request URI.
                    return ParseResponseFromURL(authmanLiteResponse.Response, String.Empty, referenceUri);
                }
                else
                {
                    return ReturnErrorAsException(authmanLiteResponse, referenceUri);
                }
            }
            catch (Exception e)
            {
                DSWebResponse dsResponse = DSWebResponse.Failure(e, dwsRequest.Uri, "");
                Trace(dsResponse);
                return dsResponse;
            }
        }


        /// <summary>
        /// Set by the host to its UI thread; while it is null the check below never throws.
        /// </summary>
        public static Thread mainThreadContext { get; set; } = null;
        public static void CheckForUiThreadCall()
        {
            if (Thread.CurrentThread == mainThreadContext)
            {
                throw new Exception("SendAndReceive should not be called from UI thread.");
            }
        }

        /// <summary>
        /// Has no UI-thread check, because awaiting does not block the caller.
        /// </summary>
        public async Task<DSWebResponse> SendAndReceiveAsync(DSWebRequest dwsRequest, bool allowCredUi, bool isSilentLogin = false)
        {
            if (!IsValidRequestUri(dwsRequest?.Uri))
            { return DSWebResponse.Failure(new ArgumentException("Unsupported URI scheme: " + GetUriSchemeForError(dwsRequest?.Uri)), dwsRequest?.Uri ?? NullRequestUri, "ServiceUnavailable"); }
            if (!IsValidRequestUri(dwsRequest?.ReferenceUri))
            { return DSWebResponse.Failure(new ArgumentException("Unsupported URI scheme: " + GetUriSchemeForError(dwsRequest?.ReferenceUri)), dwsRequest?.ReferenceUri ?? NullRequestUri, "ServiceUnavailable"); }
            DSWebResponse sanitizeFailure = TrySanitizeUri(dwsRequest.Uri, out _);
            if (sanitizeFailure != null) return sanitizeFailure;

            try
            {
                string body = string.Empty;
                string requestHeaders = String.Empty;
                string url = dwsRequest.Uri.AbsoluteUri;
                string amlRequest = ConstructAMLRequest(dwsRequest, allowCredUi, ref body, ref requestHeaders, false, isSilentLogin);
    
                IAMLResponse amlResponse = await Aml.SendReceiveAsync(amlRequest, body, requestHeaders);
                if (string.IsNullOrEmpty(amlResponse.ErrorCode))
                {
                    return ParseResponseFromURL(amlResponse.Response, String.Empty, url);
                }
                else
                {
                    return ReturnErrorAsException(amlResponse, url);
                }
            }
            catch (Exception e)
            {
                DSWebResponse dsResponse = DSWebResponse.Failure(e, dwsRequest.Uri, "");
                Trace(dsResponse);
                return dsResponse;
            }
        }

        /// <summary>
        /// This method sends an asynchronous web request to the specified URL and retrieves the response along with a token.
        /// </summary>
        /// <param name="dwsRequest">The DeliveryServices Web Request object.</param>
        /// <param name="allowCredUi">Flag to allow or disallow credential UI for interactive login during authentication</param>
        /// <returns>DSWebResponse for the given DeliveryServices Web Request, containing success/failure status of the request and the response details</returns>
        public async Task<DSWebResponse> SendAndReceiveAsyncWithToken(DSWebRequest dwsRequest, bool allowCredUi, bool isSilentLogin = false)
        {
            if (!IsValidRequestUri(dwsRequest?.Uri))
            { return DSWebResponse.Failure(new ArgumentException("Unsupported URI scheme: " + GetUriSchemeForError(dwsRequest?.Uri)), dwsRequest?.Uri ?? NullRequestUri, "ServiceUnavailable"); }
            if (!IsValidRequestUri(dwsRequest?.ReferenceUri))
            { return DSWebResponse.Failure(new ArgumentException("Unsupported URI scheme: " + GetUriSchemeForError(dwsRequest?.ReferenceUri)), dwsRequest?.ReferenceUri ?? NullRequestUri, "ServiceUnavailable"); }
            DSWebResponse sanitizeFailure = TrySanitizeUri(dwsRequest.Uri, out _);
            if (sanitizeFailure != null) return sanitizeFailure;

            try
            {
                string body = string.Empty;
                string requestHeaders = String.Empty;
                string url = dwsRequest.Uri.AbsoluteUri;
                string amlRequest = ConstructAMLRequest(dwsRequest, allowCredUi, ref body, ref requestHeaders, true, isSilentLogin);
            
                // The token variant passes the controller's token straight into the parsed
                // response.
                IAMLResponse amlResponse = await Aml.SendReceiveAsyncWithToken(amlRequest, body, requestHeaders);

                if (string.IsNullOrEmpty(amlResponse.ErrorCode))
                {
                    return ParseResponseFromURL(amlResponse.Response, amlResponse.Token, url);
                }
                else
                {
                    return ReturnErrorAsException(amlResponse, url);
                }
            }
            catch (Exception e)
            {
                DSWebResponse dsResponse = DSWebResponse.Failure(e, dwsRequest.Uri, "");
                Trace(dsResponse);
                return dsResponse;
            }
        }

        public DSWebResponse SendAndReceiveWithToken(DSWebRequest dwsRequest, bool allowCredUi, ref string tokenVal)
        {
            // Checked explicitly so that a null request produces a traced failure; the URI checks
            // below would also reject it, but without tracing.
            if (dwsRequest == null)
            {
                DSWebResponse nullResponse = DSWebResponse.Failure("null request", NullRequestUri);
                Trace(nullResponse);
                return nullResponse;
            }
            if (!IsValidRequestUri(dwsRequest?.Uri))
            { return DSWebResponse.Failure(new ArgumentException("Unsupported URI scheme: " + GetUriSchemeForError(dwsRequest?.Uri)), dwsRequest?.Uri ?? NullRequestUri, "ServiceUnavailable"); }
            if (!IsValidRequestUri(dwsRequest?.ReferenceUri))
            { return DSWebResponse.Failure(new ArgumentException("Unsupported URI scheme: " + GetUriSchemeForError(dwsRequest?.ReferenceUri)), dwsRequest?.ReferenceUri ?? NullRequestUri, "ServiceUnavailable"); }
            DSWebResponse sanitizeFailure = TrySanitizeUri(dwsRequest.Uri, out _);
            if (sanitizeFailure != null) return sanitizeFailure;

            // Runs after validation, so invalid requests fail with a response before the thread
            // check can throw.
            CheckForUiThreadCall();
            try
            {

                String body = String.Empty;
                String requestHeaders = String.Empty;
                string referenceUri = dwsRequest.ReferenceUri.AbsoluteUri;
                string amlRequest = ConstructAMLRequest(dwsRequest, allowCredUi, ref body, ref requestHeaders, true)
                ;
                IAMLResponse authmanLiteResponse = Aml.SendReceive(amlRequest, body, requestHeaders);
                // The token is copied out even when the controller reports an error, so the caller
                // can see whatever the controller returned.
                tokenVal = authmanLiteResponse.Token;


                if (String.IsNullOrEmpty(authmanLiteResponse.ErrorCode))
                {
                    return ParseResponseFromURL(authmanLiteResponse.Response, String.Empty, referenceUri);
                }
                else
                {
                    return ReturnErrorAsException(authmanLiteResponse, referenceUri);
                }
            }
            catch (Exception e)
            {
                DSWebResponse exResponse = DSWebResponse.Failure(e, dwsRequest.Uri, "");
                Trace(exResponse);
                return exResponse;
            }
        }

        /// <summary>
        /// Expects JSON with "headers" (a JSON string), a base64 "body" and a "statusCode" given as
        /// an enum name or number; any missing or malformed part becomes a failure response.
        /// </summary>
        private static DSWebResponse ParseResponseFromURL(string response, string token, string requestUrl)
        {
            try
            {
                Tracer.DServices.Trace("Enter ParseResponseFromURL for URL : {0}", requestUrl);
                WebHeaderCollection headers = new WebHeaderCollection();
                JObject responseData = JObject.Parse(response);

                string headerString = responseData["headers"].ToString();
                string body = responseData["body"].ToString();

                byte[] receiveBuffer = Convert.FromBase64String(body);
                // Enum.Parse ignores case and also accepts numeric text, so "200" and "ok" both
                // map to OK.
                HttpStatusCode statusCode = (HttpStatusCode)Enum.Parse(typeof(HttpStatusCode), responseData["statusCode"].ToString(), true);
                // CR/LF pairs are stripped before the nested header JSON is parsed.
                var headerValues = JObject.Parse(headerString.Replace("\r\n", "")).ToObject<Dictionary<string, string>>();
                foreach (string header in headerValues.Keys)
                { headers.Add(header, headerValues[header]); }
                string contentType = headers[HttpResponseHeader.ContentType];

                Uri responseUri = SafeCreateUri(requestUrl);
                return DSWebResponse.Success(statusCode, receiveBuffer, contentType, responseUri, headers, token);
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error("AuthmanLite Exception in ReadResponseStream()/Headers: {0})", ex.StackTrace);
                return DSWebResponse.Failure(ex, SafeCreateUri(requestUrl), "");
            }
        }

        private DSWebResponse ReturnErrorAsException(IAMLResponse response, string url)
        {
            Tracer.DServices.Trace("Got Error from AML Error Code:{0}, ErrorMsg{1}", response.ErrorCode, response.ErrorMsg);
            bool success = false;

            //Status code will be in the Response JSON. Wherever we have Correct Response JSON check it there
            String stCode = String.Empty;
            // With an empty response body the error code itself carries the status.
            if (String.IsNullOrEmpty(response.Response))
            {
                stCode = response.ErrorCode; //Wherever Response is not proper like Policy blocked or NW error. Here correct status code is in ErrorCode.
            }
            else
            {
                string statusCodeKey="\"statusCode\": ";
                // Finds the first "statusCode": key, which must have exactly one space after the
                // colon, and takes the next 3 characters; "statusCode": 401 gives "401".
                Int32 statusCodeKeyIndex = response.Response.IndexOf(statusCodeKey, StringComparison.OrdinalIgnoreCase);
                // Substring throws if fewer than 3 characters follow; that exception reaches the
                // caller's catch.
                if (statusCodeKeyIndex >= 0) { stCode = response.Response.Substring(statusCodeKeyIndex + statusCodeKey.Length, 3); }
            }
            Exception e = CommsErrorConverter.ConvertAMLResponseToException(this, response, url, ref success);

            // The converter may set success, which marks a user cancellation rather than a
            // failure.
            return success ? DSWebResponse.Cancelled(SafeCreateUri(url)) : DSWebResponse.Failure(e, SafeCreateUri(url), stCode);
        }


        /// <summary>
        /// Retrieves the secondary token for a given web request using the Authentication Manager (AuthManager).
        /// This method handles cases when a call to an endpoint fails with a SAML authentication exception
        /// indicating an expired token, requiring a re-login with a persistent session.
        /// </summary>
        /// <param name="webRequest">DeliveryServices Web Request for which the secondary token needs to be retrieved.</param>
        /// <param name="allowCredUi">Flag to allow or disallow credential UI for interactive login during authentication.</param>
        /// <param name="secondaryToken">Out parameter to store the retrieved secondary token.</param>
        /// <returns>DeliveryServices Web Response containing success/failure status and other relevant information.</returns>
        public DSWebResponse GetSecondaryToken(DSWebRequest webRequest, bool allowCredUi, ref string secondaryToken)
        {
            try
            {
                if (webRequest == null)
                {
                    DSWebResponse nullResponse = DSWebResponse.Failure("null request", NullRequestUri);
                    Trace(nullResponse);
                    return nullResponse;
                }
                CheckForUiThreadCall();
                if (!IsValidRequestUri(webRequest?.Uri))
                { return DSWebResponse.Failure(new ArgumentException("Unsupported URI scheme: " + GetUriSchemeForError(webRequest?.Uri)), webRequest?.Uri ?? NullRequestUri, "ServiceUnavailable"); }
                if (!IsValidRequestUri(webRequest?.ReferenceUri))
                { return DSWebResponse.Failure(new ArgumentException("Unsupported URI scheme: " + GetUriSchemeForError(webRequest?.ReferenceUri)), webRequest?.ReferenceUri ?? NullRequestUri, "ServiceUnavailable"); }
                DSWebResponse sanitizeFailure = TrySanitizeUri(webRequest.Uri, out _);
                if (sanitizeFailure != null) return sanitizeFailure;

                String body = String.Empty;
                String requestHeaders = String.Empty;
                string referenceUri = webRequest.ReferenceUri.AbsoluteUri;
                string amlRequest = ConstructAMLRequest(webRequest, allowCredUi, ref body, ref requestHeaders, true);

                IAMLResponse amlResponse = Aml.GetSecondaryToken(amlRequest, body, requestHeaders);
                // A non-blank token is the success signal here, not an empty error code as in the
                // other send methods.
                if (!string.IsNullOrWhiteSpace(amlResponse.Token))
                {
                    // The token is decrypted with the reference URI, so the same reference must be
                    // used when the token is issued and when it is read.
                    secondaryToken = Aml.DecryptSecondaryToken(referenceUri , amlResponse.Token);
                    return ParseResponseFromURL(amlResponse.Response, String.Empty, referenceUri);
                }
                return ReturnErrorAsException(amlResponse, referenceUri);
            }
            catch (Exception ex)
            {
                DSWebResponse errorResponse = DSWebResponse.Failure(ex, webRequest.Uri, "");
                Trace(errorResponse);
                return errorResponse;
            }
        }

        /// <summary>
        /// Set Authentication Flags for this instance. These will be then used by AuthManager.
        /// </summary>
        /// <param name="authenticationFlags"></param>
        /// <returns></returns>
        public AuthenticationFlags UseAuthenticationFlags(AuthenticationFlags authenticationFlags)
        {
            // Ors the new flags into the stored ones and returns the combined set; earlier flags
            // are never removed.
            AuthenticationFlags |= authenticationFlags;
            return AuthenticationFlags;
        }

        private void ApplyAnyAuthmanAuthenticationFlags(IAMHttpRequest amRequest)
        {
            amRequest.AuthenticationFlags |= AuthenticationFlags;
        }

        private static void ApplyHeaders(DSWebRequest dwsRequest, IAMHttpRequest amRequest)
        {
            // Actually clear all basic HTTP UserAgent Headers
            amRequest.Headers.Clear();
            // Add custom header strings - AM mistakenly obfuscates the separator
            for (int i = 0; i < dwsRequest.Headers.Count; ++i)
            {
                string key = dwsRequest.Headers.GetKey(i);
                string value = dwsRequest.Headers.Get(i);
                if (value != null)
                {
                    // Headers are sent as single "key:value" strings; a null value leaves only the
                    // bare key.
                    key = key + @":" + value;
                }
                amRequest.Headers.Add(key);
            }

            // Accept is always appended after the copied headers, so a caller-supplied Accept is
            // sent twice.
            amRequest.Headers.Add("Accept:" + dwsRequest.Accept.ToString());
        }

        private static void ApplyParameters(DSWebRequest dwsRequest, IAMHttpRequest amRequest, bool allowCredUi)
        {
            if (allowCredUi)
            {
                // Allow BA UI Pro
                amRequest.AuthenticationFlags = AuthenticationFlags.AllowCredUiAuthentication | AuthenticationFlags.OnlyUseSSOCredentialIfExactMatch;
            }
            else
            {
                // Don't allow BA UI Pro
                amRequest.AuthenticationFlags = AuthenticationFlags.OnlyUseSSOCredentialIfExactMatch;
            }
            amRequest.AddHeader(HttpRequestHeader.Accept, dwsRequest.Accept.ToString());
            amRequest.Method = dwsRequest.Method.ToString();
            amRequest.AutomaticDecompression = dwsRequest.AutomaticDecompression;
            // The cast truncates to whole milliseconds and overflows for timeouts longer than
            // int.MaxValue milliseconds, about 24.8 days.
            amRequest.Timeout = new TimeSpan(0, 0, 0, 0, (int)dwsRequest.Timeout.TotalMilliseconds);
        }

        /// <summary>
        /// Allows subclasses to override the actual creation of the HttpWebRequest
        /// instance. Normally this will create the default implementation of
        /// HttpWebRequest, but it may be useful in some cases (e.g. testing) to return a
        /// version specific to the subclass.
        /// </summary>
        /// <param name="requestUri">the <see cref="Uri"/> for the request</param>
        /// <returns>an <see cref="IHttpWebRequest"/> instance</returns>
        protected virtual IHttpWebRequest NewHttpWebRequest(Uri requestUri)
        {
            IHttpWebRequest httpWebRequest = LiveHttpWebRequest.Wrap(WebRequest.Create(requestUri) as HttpWebRequest);
            
            Utils.UpdateUserAgent(httpWebRequest);

            return httpWebRequest;
        }

        private static void Trace(DSWebResponse dswResponse)
        {
            if (dswResponse.Status == HttpStatusCode.Unauthorized)
            {
                Tracer.DServices.Trace("Delivery Services request requires authentication: {0}", dswResponse.ToString());
            }
            else if (dswResponse.AmException != null)
            {
                Tracer.DServices.Trace("Delivery Services request returned AuthMgr Exception: {0}", dswResponse.AmException.Message);
            }
            else
            {
                Tracer.DServices.Trace("Delivery Services request completed: {0}", dswResponse.ToString());
            }
        }

        private static void TraceIfUnsuccessful(DSWebResponse dswResponse)
        {
            // Only non-OK statuses are traced.
            if (dswResponse.Status != HttpStatusCode.OK)
            {
                Trace(dswResponse);
            }
        }

        public string GetTranslatedUrl(string storeUrl, bool allowCredUI = false)
            => Aml.getTranslatedUrl(storeUrl);

        public string GetSessionCookie(string onPremGatewayUrl) =>
            Aml.getSessionCookie(onPremGatewayUrl);
    }
}
