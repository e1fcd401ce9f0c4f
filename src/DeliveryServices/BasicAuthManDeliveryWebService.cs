/*
 * Sends delivery service requests through an AuthManager connection and turns each reply into a
 * DSWebResponse; it also looks up translated store URLs and session cookies. Each public send
 * checks the request URI and any reference URI before opening a connection. It then copies the
 * request's parameters, headers, body and authentication flags onto an AuthManager request. Next
 * it sanitizes the URI, performs the call, and copies the status, body, headers and content type
 * into the result, with an optional secondary token. Flags set through UseAuthenticationFlags are
 * kept on the instance and ORed into every later request.
 */
using System;
using System.Collections.ObjectModel;
using System.Net;
using System.Threading.Tasks;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Dazzle.BaseClassLibrary.IO;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model.Authentication;
using Dazzle.Model;
using AuthenticationFlags = Obrotro.DeliveryServices.Clients.AuthManager.AuthenticationFlags;
using HttpRequestHeader = System.Net.HttpRequestHeader;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// Most failures come back as DSWebResponse.Failure values rather than as thrown exceptions.
    /// Only AuthManagerException is caught, so other exceptions still reach the caller.
    /// </summary>
    public class BasicAuthManDeliveryWebService : IBasicDeliveryWebServiceWithToken, IBasicDeliveryWebService
    {
        #region Authentication Methods
        /// <summary>
        /// Holds flags accumulated by UseAuthenticationFlags. It starts at zero, and nothing shown
        /// here clears it, so once a flag is added it applies to every later request from this
        /// instance.
        /// </summary>
        private AuthenticationFlags AuthenticationFlags;

        /// <summary>
        /// Placeholder URI attached to failure responses when the request or its URI is null, so a
        /// Failure always carries a non-null URI.
        /// </summary>
        private static readonly Uri NullRequestUri = new Uri("https://null");

        /// <summary>
        /// Accepts only absolute http or https URIs. A null URI, a relative path such as "/store",
        /// and schemes such as ftp or file all return false.
        /// </summary>
        private static bool IsValidRequestUri(Uri uri)
        {
            return uri != null && uri.IsAbsoluteUri && (uri.Scheme == Uri.UriSchemeHttps || uri.Scheme == Uri.UriSchemeHttp);
        }

        /// <summary>
        /// Describes a rejected URI for error text by its scheme only, or by "null" or "relative",
        /// and never includes the full address.
        /// </summary>
        private static string GetUriSchemeForError(Uri uri)
        {
            if (uri == null) return "null";
            if (!uri.IsAbsoluteUri) return "relative";
            return uri.Scheme;
        }

        /// <summary>
        /// Returns null on success, with the rebuilt URI in sanitized; otherwise it returns a ready
        /// Failure and sanitized may still be null. Callers must check the return value before
        /// using sanitized.
        /// </summary>
        private static DSWebResponse TrySanitizeUri(Uri original, out Uri sanitized)
        {
            sanitized = null;
            try
            {
                // Rebuilds the URI from its escaped absolute form, so characters such as a space
                // in the path come back percent-encoded as %20.
                sanitized = new Uri(original.GetComponents(UriComponents.AbsoluteUri, UriFormat.UriEscaped));
            }
            catch (UriFormatException e)
            {
                return DSWebResponse.Failure(
                    new ArgumentException("Malformed URI could not be sanitized: " + GetUriSchemeForError(original), e),
                    original ?? NullRequestUri);
            }
            // Re-check scheme after sanitization in case escaping changed the effective scheme.
            if (sanitized.Scheme != Uri.UriSchemeHttps && sanitized.Scheme != Uri.UriSchemeHttp)
            {
                return DSWebResponse.Failure(
                    new ArgumentException("Unsupported URI scheme after sanitization: " + sanitized.Scheme),
                    sanitized);
            }
            return null;
        }

        /// <summary>
        /// The URI checks run before any AuthManager connection is opened, so a bad request never
        /// creates one. The dwsRequest?. guards mean a null request also ends here as a Failure
        /// with NullRequestUri instead of throwing.
        /// </summary>
        public DSWebResponse SendAndReceive(DSWebRequest dwsRequest, bool allowCredUi, bool isSilentLogin = false)
        {
            if (!IsValidRequestUri(dwsRequest?.Uri))
            {
                return DSWebResponse.Failure(
                    new ArgumentException(
                        "Unsupported or null URI scheme: " + GetUriSchemeForError(dwsRequest?.Uri)),
                    dwsRequest?.Uri ?? NullRequestUri);
            }

            // Validate ReferenceUri scheme if provided.
            if (dwsRequest.ReferenceUri != null && !IsValidRequestUri(dwsRequest.ReferenceUri))
            {
                return DSWebResponse.Failure(
                    new ArgumentException("Unsupported URI scheme: " + GetUriSchemeForError(dwsRequest.ReferenceUri)),
                    dwsRequest.ReferenceUri);
            }

            try
            {
                // The connection and the request are both disposed when this block exits, even on
                // the early return of the response.
                using (var amConnection = Dazzle.Model.Authentication.AuthManager.CreateConnection())
                {
                    using (var amRequest = amConnection.CreateAMHttpRequest())
                    {
                        amRequest.Uri = dwsRequest.Uri;
                        if (dwsRequest.ReferenceUri != null)
                        {
                            amRequest.ReferenceUri = dwsRequest.ReferenceUri;
                        }
                        // The setup order below matters. ApplyParameters sets the flags first, the
                        // .svg rule may then replace them, and the instance flags are ORed in
                        // last. The body step runs after ApplyHeaders, so any Content-Type it adds
                        // comes after the Clear() in ApplyHeaders.
                        amRequest.UserAgentSuffix = Utils.DefaultUserAgent;
                        ApplyParameters(dwsRequest, amRequest, allowCredUi);
                        ApplyHeaders(dwsRequest, amRequest);
                        WriteAnyContentToRequestStream(dwsRequest, amRequest);
                        string urlStr = dwsRequest.Uri.ToString();
                        // The match is ordinal and case-sensitive, and it is checked against the
                        // whole URI string. "…/logo.svg" matches, but "…/logo.SVG" and
                        // "…/logo.svg?v=2" do not.
                        if (urlStr.EndsWith(".svg", StringComparison.Ordinal))
                        {
                            Tracer.DServices.Trace(
                            "amRequest url {0} include .svg, and its AuthenticationFlags is {1}. Setting AuthFlag to {2}.",
                            urlStr, amRequest.AuthenticationFlags, AuthenticationFlags.SuppressUserInteraction);
                            // Plain assignment replaces whatever ApplyParameters chose, including
                            // AllowCredentialUI. This keeps a credential prompt from appearing for
                            // an .svg resource, although the instance flags ORed in next can still
                            // add bits.
                            amRequest.AuthenticationFlags = AuthenticationFlags.SuppressUserInteraction;
                        }
                        ApplyAnyAuthmanAuthenticationFlags(amRequest);

                        var response = GetAndParseHttpResponse(amRequest);
                        TraceIfUnsuccessful(response);
                        return response;
                    }
                }
            }
            catch (AuthManagerException exception)
            {
                // Reached when creating the connection or setting up the request throws an
                // AuthManagerException. Failures from the HTTP call itself are already turned into
                // responses inside GetAndParseHttpResponse.
                var responseFailure = DSWebResponse.Failure(exception, dwsRequest.Uri);
                // Record Supportability Error
                Trace(responseFailure);
                return responseFailure;
            }
        }

        /// <summary>
        /// Runs the synchronous send on a thread-pool thread; the result and any uncaught exception
        /// come through the awaited task.
        /// </summary>
        public async Task<DSWebResponse> SendAndReceiveAsync(DSWebRequest dwsRequest, bool allowCredUi, bool isSilentLogin = false)
        {
            return await Task.Run(() =>
            {
                return SendAndReceive(dwsRequest, allowCredUi, isSilentLogin);
            });
        }

        /// <summary>
        /// Uses the same path as SendAndReceiveAsync, so no secondary token is captured here; only
        /// SendAndReceiveWithToken fills one.
        /// </summary>
        public async Task<DSWebResponse> SendAndReceiveAsyncWithToken(DSWebRequest dwsRequest, bool allowCredUi, bool isSilentLogin = false)
        {
            return await Task.Run(() =>
            {
                return SendAndReceive(dwsRequest, allowCredUi, isSilentLogin);
            });
        }

        /// <summary>
        /// Follows the same steps as SendAndReceive but without the .svg rule, and it reads the
        /// reply through the token-aware parser. tokenVal is written only when the server answers
        /// 200 and the token read succeeds; otherwise the caller's value is left as it was.
        /// </summary>
        public DSWebResponse SendAndReceiveWithToken(DSWebRequest dwsRequest, bool allowCredUi, ref string tokenVal)
        {
            if (dwsRequest == null)
            {
                // Unlike the checks below, the null-request failure is traced before it is
                // returned.
                var response = DSWebResponse.Failure("null Request", NullRequestUri);
                Trace(response);
                return response;
            }

            if (!IsValidRequestUri(dwsRequest.Uri))
            {
                return DSWebResponse.Failure(
                    new ArgumentException(
                        "Unsupported or null URI scheme: " + GetUriSchemeForError(dwsRequest.Uri)),
                    dwsRequest.Uri ?? NullRequestUri);
            }

            // Validate ReferenceUri scheme if provided.
            if (dwsRequest.ReferenceUri != null && !IsValidRequestUri(dwsRequest.ReferenceUri))
            {
                return DSWebResponse.Failure(
                    new ArgumentException("Unsupported URI scheme: " + GetUriSchemeForError(dwsRequest.ReferenceUri)),
                    dwsRequest.ReferenceUri);
            }

            try
            {
                using (var amConnection = Dazzle.Model.Authentication.AuthManager.CreateConnection())
                {
                    using (var amRequest = amConnection.CreateAMHttpRequest())
                    {
                        amRequest.Uri = dwsRequest.Uri;
                        if (dwsRequest.ReferenceUri != null)
                        {
                            amRequest.ReferenceUri = dwsRequest.ReferenceUri;
                        }
                        amRequest.UserAgentSuffix = Utils.DefaultUserAgent;
                        ApplyParameters(dwsRequest, amRequest, allowCredUi);
                        ApplyHeaders(dwsRequest, amRequest);
                        WriteAnyContentToRequestStream(dwsRequest, amRequest);
                        ApplyAnyAuthmanAuthenticationFlags(amRequest);

                        var response = GetAndParseHttpResponseWithToken(amRequest, ref tokenVal);
                        TraceIfUnsuccessful(response);
                        return response;
                    }
                }
            }
            catch (AuthManagerException exception)
            {
                var responseFailure = DSWebResponse.Failure(exception, dwsRequest.Uri);
                // Record Supportability Error
                Trace(responseFailure);
                return responseFailure;
            }
        }

        /// <summary>
        /// Works like GetAndParseHttpResponse, with one addition: on a 200 reply it copies the
        /// secondary token into tokenVal and also attaches the token to the success response.
        /// </summary>
        private static DSWebResponse GetAndParseHttpResponseWithToken(IAMHttpRequest amRequest, ref string tokenVal)
        {
            if (!IsValidRequestUri(amRequest.Uri))
            {
                return DSWebResponse.Failure(
                    new ArgumentException(
                        "Unsupported or null URI scheme: " + GetUriSchemeForError(amRequest.Uri)),
                    amRequest.Uri ?? NullRequestUri);
            }

            DSWebResponse failure = TrySanitizeUri(amRequest.Uri, out Uri sanitized);
            if (failure != null) return failure;
            // The request is sent to the sanitized URI, and that same URI is reported in the
            // response.
            amRequest.Uri = sanitized;

            IAMHttpResponse amResponse;

            using (Tracer.DServices.Block(TraceKind.Interprocess, "Do HTTP Request"))
            {
                try
                {
                    amResponse = amRequest.GetResponse();
                }
                catch (AuthManagerException e)
                {
                    Tracer.DServices.Error("AuthManager Exception in GetResponse(): {0}", e.Message);
                    Tracer.DServices.AOLogUserActivityError(
                        Config.SupportabilityPrefix + Config.SupportabilityAuthentication + " " + e.Message);
                    return DSWebResponse.Failure(e, amRequest.Uri);
                }

                // Ensure the response code is correct.
                if (amResponse.StatusCode != HttpStatusCode.OK)
                {
                    Tracer.DServices.Error("HTTP Response Code = {0}", amResponse.StatusCode);
                }

                if (amResponse.StatusCode == HttpStatusCode.OK)
                {
                    try
                    {
                        // A failure while reading the token is logged and swallowed, so the reply
                        // is still parsed and tokenVal keeps its earlier value.
                        tokenVal = amResponse.GetSecondaryToken;
                    }
                    catch (Exception e)
                    {
                        Tracer.DServices.Error("AuthManager Exception in GetSecondaryToken() {0})", e.Message);
                    }
                }

                try
                {
                    var headerCollection = new WebHeaderCollection();

                    byte[] data = ReadResponseStream(amResponse);
                    string contentType = string.Empty;

                    // Each entry is a raw header line from AuthManager, added whole to the
                    // WebHeaderCollection.
                    foreach (string header in amResponse.Headers)
                    {
                        headerCollection.Add(header);
                    }

                    //GetHeaderValues returns always  non-empty list, so counting content-Type and EnsureInventory test cases as per the legacy functionality
                    ReadOnlyCollection<string> contentTypeValues = amResponse.GetHeaderValues(HttpResponseHeader.ContentType);
                    if (contentTypeValues != null && contentTypeValues.Count > 0)
                        contentType = contentTypeValues[0];
                    // The token is read again here. This read sits inside the try that catches
                    // AuthManagerException, so a failure at this point turns the whole reply into
                    // a Failure.
                    return DSWebResponse.Success(amResponse.StatusCode,
                        data,
                        contentType,
                        amRequest.Uri, headerCollection, amResponse.GetSecondaryToken
                    );
                }
                catch (AuthManagerException e)
                {
                    // *** Could not read the data written by the DSService
                    Tracer.DServices.Error("AuthManager Exception in ReadResponseStream()/Headers: {0}", e.Message);
                    return DSWebResponse.Failure(e, amRequest.Uri);
                }
            }
        }

        /// <summary>
        /// Gets the token by making a full request through SendAndReceiveWithToken; the token
        /// arrives through secondaryToken and the reply is returned.
        /// </summary>
        public DSWebResponse GetSecondaryToken(DSWebRequest request, bool allowCredUi, ref string secondaryToken)
        {
            return SendAndReceiveWithToken(request, allowCredUi, ref secondaryToken);
        }

        /// <summary>
        /// ORs the new flags into the accumulated set and returns the combined value. For example,
        /// calling it with A and then with B leaves A|B.
        /// </summary>
        public AuthenticationFlags UseAuthenticationFlags(AuthenticationFlags authenticationFlags)
        {
            AuthenticationFlags |= authenticationFlags;
            return AuthenticationFlags;
        }

        private void ApplyAnyAuthmanAuthenticationFlags(IAMHttpRequest amRequest)
        {
            // ORs rather than assigns, so the per-request flags set earlier are kept and only
            // extra bits are added.
            amRequest.AuthenticationFlags |= AuthenticationFlags;
        }

        private static void ApplyHeaders(DSWebRequest dwsRequest, IAMHttpRequest amRequest)
        {
            // The request's own header list is cleared first, so only the DSWebRequest headers
            // plus the lines added below are sent.
            amRequest.Headers.Clear();
            for (int i = 0; i < dwsRequest.Headers.Count; ++i)
            {
                var key = dwsRequest.Headers.GetKey(i);
                var value = dwsRequest.Headers.Get(i);
                if (value != null)
                {
                    // Builds a raw "name:value" line, so "X-Id" with "7" becomes "X-Id:7". A
                    // header whose value is null is added as the bare name.
                    key = key + ":" + value;
                }
                amRequest.Headers.Add(key);
            }

            // adding support for Accept as header instead of property to avoid Authman restriction. (CTX185077)
            amRequest.Headers.Add("Accept:" + dwsRequest.Accept.ToString());

            // Adding support for App Protection
            if (!ConfigUtils.IsWindowsServer())
            {
                amRequest.AddHeader(Config.AppProtectionHeader, bool.TrueString);
            }
        }

        private static void ApplyParameters(DSWebRequest dwsRequest, IAMHttpRequest amRequest, bool allowCredUi)
        {
            if (allowCredUi)
            {
                // Assignment, not OR: this sets the base flags for the request, and the instance
                // flags are ORed on top later.
                amRequest.AuthenticationFlags = AuthenticationFlags.AllowCredentialUI;
            }
            else
            {
                amRequest.AuthenticationFlags = AuthenticationFlags.SuppressUserInteraction;
            }
            amRequest.AddHeader(HttpRequestHeader.Accept, dwsRequest.Accept.ToString());
            amRequest.Method = dwsRequest.Method.ToString();
            amRequest.AutomaticDecompression = dwsRequest.AutomaticDecompression;
            // The timeout is rebuilt from whole milliseconds; the int cast drops any fraction, so
            // 30.0004 s becomes 30000 ms.
            amRequest.Timeout = new TimeSpan(
                0, 0, 0, 0, (int)dwsRequest.Timeout.TotalMilliseconds);
        }

        protected virtual IHttpWebRequest NewHttpWebRequest(Uri requestUri)
        {
            // Wraps a plain HttpWebRequest that does not go through AuthManager; none of the send
            // paths in this class call this method.
            var wrappedRequest = LiveHttpWebRequest.Wrap(WebRequest.Create(requestUri) as HttpWebRequest);
            Utils.UpdateUserAgent(wrappedRequest);
            return wrappedRequest;
        }

        private static void WriteAnyContentToRequestStream(DSWebRequest dwsRequest, IAMHttpRequest amRequest)
        {
            // A null Content becomes an empty body, so Body is never null here and a request with
            // no content sends zero bytes.
            amRequest.Body = dwsRequest.ContentEncoding.GetBytes(dwsRequest.Content ?? "");

            if (amRequest.Body.Length > 0)
            {
                // Content-Type is set only when the body has bytes. The request's own declared
                // type is used first; "text/plain" is the fallback, and it is skipped if the
                // caller already gave a Content-Type header.
                if (dwsRequest.HasContent && (ContentType.None != dwsRequest.ContentType))
                {
                    amRequest.AddHeader(HttpRequestHeader.ContentType, dwsRequest.ContentType.ToString());
                }
                else if (dwsRequest.Headers["Content-Type"] == null)
                {
                    amRequest.AddHeader(HttpRequestHeader.ContentType, "text/plain");
                }
            }
        }

        /// <summary>
        /// Validates and sanitizes the URI again here, because this method reads the URI from the
        /// AuthManager request rather than from the caller's request.
        /// </summary>
        private static DSWebResponse GetAndParseHttpResponse(IAMHttpRequest amRequest)
        {
            if (!IsValidRequestUri(amRequest.Uri))
            {
                return DSWebResponse.Failure(
                    new ArgumentException(
                        "Unsupported or null URI scheme: " + GetUriSchemeForError(amRequest.Uri)),
                    amRequest.Uri ?? NullRequestUri);
            }

            DSWebResponse failure = TrySanitizeUri(amRequest.Uri, out Uri sanitized);
            if (failure != null) return failure;
            amRequest.Uri = sanitized;

            IAMHttpResponse amResponse;

            using (Tracer.DServices.Block(TraceKind.Interprocess, "Do HTTP Request"))
            {
                try
                {
                    // An AuthManagerException from the call is logged twice: once as a trace error
                    // and once as a supportability user-activity entry with the authentication
                    // prefix. It is then returned as a Failure.
                    amResponse = amRequest.GetResponse();
                }
                catch (AuthManagerException e)
                {
                    Tracer.DServices.Error("AuthManager Exception in GetResponse(): {0}", e.Message);
                    Tracer.DServices.AOLogUserActivityError(
                        Config.SupportabilityPrefix + Config.SupportabilityAuthentication + " " + e.Message);
                    return DSWebResponse.Failure(e, amRequest.Uri);
                }

                // Ensure the response code is correct.
                if (amResponse.StatusCode != HttpStatusCode.OK)
                {
                    Tracer.DServices.Error("HTTP Response Code = {0}", amResponse.StatusCode);
                }

                try
                {
                    var headerCollection = new WebHeaderCollection();

                    // The whole body is read into memory before the headers are copied, and a read
                    // failure is caught below as an AuthManagerException.
                    byte[] data = ReadResponseStream(amResponse);
                    string contentType = string.Empty;

                    foreach (string header in amResponse.Headers)
                    {
                        headerCollection.Add(header);
                    }

                    //GetHeaderValues returns always  non-empty list, so counting content-Type and EnsureInventory test cases as per the legacy functionality
                    ReadOnlyCollection<string> contentTypeValues = amResponse.GetHeaderValues(HttpResponseHeader.ContentType);
                    if (contentTypeValues != null && contentTypeValues.Count > 0)
                        contentType = contentTypeValues[0];
                    // Content type is the first Content-Type value, or empty if there is none. No
                    // secondary token is attached on this path.
                    return DSWebResponse.Success(amResponse.StatusCode,
                        data,
                        contentType,
                        amRequest.Uri, headerCollection);
                }
                catch (AuthManagerException e)
                {
                    // *** Could not read the data written by the DSService
                    Tracer.DServices.Error("AuthManager Exception in ReadResponseStream()/Headers: {0}", e.Message);
                    return DSWebResponse.Failure(e, amRequest.Uri);
                }
            }
        }

        private static byte[] ReadResponseStream(IAMHttpResponse amResponse)
        {
            // The reader is disposed after the stream is read to the end.
            using (var sr = new ByteStreamReader(amResponse.GetResponseBodyStream()))
            {
                return sr.ReadToEnd();
            }
        }

        /// <summary>
        /// Picks one trace message per response. Unauthorized is checked first, so a 401 that also
        /// carries an AuthManager exception is logged as needing authentication.
        /// </summary>
        private static void Trace(DSWebResponse dswResponse)
        {
            if (dswResponse.Status == HttpStatusCode.Unauthorized)
            {
                Tracer.DServices.Trace("Delivery Services request requires authentication: {0}", dswResponse.ToString());
            }
            else if (dswResponse.AmException != null)
            {
                Tracer.DServices.Trace(
                    "Delivery Services request returned AuthMgr Exception: {0}", dswResponse.AmException.Message);
            }
            else
            {
                Tracer.DServices.Trace("Delivery Services request completed: {0}", dswResponse.ToString());
            }
        }

        private static void TraceIfUnsuccessful(DSWebResponse dswResponse)
        {
            // Any status other than 200 is traced, so a 204 or 304 is logged through Trace as
            // well.
            if (dswResponse.Status != HttpStatusCode.OK) Trace(dswResponse);
        }

        #endregion Authentication Methods
        public string GetTranslatedUrl(string storeUrl, bool allowCredUI = false)
        {
            string normalUri = null;
            // Zero means no flags, so without allowCredUI the translation runs with no credential
            // UI and no AuthmanConnManaged bit.
            AuthenticationFlags authFlags = 0;
            if (allowCredUI)
            {
                authFlags = AuthenticationFlags.AllowCredentialUI | AuthenticationFlags.AuthmanConnManaged;
            }
            using (var amConnection = Dazzle.Model.Authentication.AuthManager.CreateConnection())
            {
                // The result comes only through the out parameter and is returned as-is, which may
                // be null if the call leaves it unset.
                amConnection.GetTranslatedUrl(storeUrl, authFlags, out normalUri);
            }
            return normalUri;
        }

        public string GetSessionCookie(string onPremGatewayUrl)
        {
            // The empty initial value is replaced by whatever the out parameter of
            // GetSessionCookie assigns.
            var sessionCookie = string.Empty;
            using (var amConnection = Dazzle.Model.Authentication.AuthManager.CreateConnection())
            {
                amConnection.GetSessionCookie(onPremGatewayUrl, out sessionCookie);
            }
            return sessionCookie;
        }
    }
}
