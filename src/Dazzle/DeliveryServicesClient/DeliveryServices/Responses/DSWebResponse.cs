using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// What a store request came back with: the server's answer, or why there was none. A failure
    /// carries an empty body, no headers and a status that is either the code it was given or
    /// one worked out from its exception.
    /// </summary>
    public class DSWebResponse
    {
        /// <summary>
        /// Status of a failure that gives no code and no network error to take one from.
        /// </summary>
        internal const int GenericFetchError = 1000;

        /// <summary>
        /// A comma that starts the next cookie, "name=" following it.
        /// </summary>
        private static readonly Regex CookieSeparator = new Regex(@",\s*(?=[^;,=\s]+=)");

        private DSWebResponse(HttpStatusCode status, byte[] content, string contentType, Uri requestUri,
            WebHeaderCollection headers, string token, Exception amException, bool wasCancelled)
        {
            Status = status;
            Content = content ?? new byte[0];
            ContentType = ContentType.ConvertAndCreateContentTypeIfAbsent(MediaType(contentType));
            RequestUri = requestUri;
            Headers = headers ?? new WebHeaderCollection();
            Token = token;
            AmException = amException;
            WasCancelled = wasCancelled;
        }

        #region Properties

        /// <summary>
        /// The HTTP status, or for a request that got no answer the WinHTTP-style error code.
        /// </summary>
        public HttpStatusCode Status { get; }

        public byte[] Content { get; }

        public ContentType ContentType { get; }

        public Uri RequestUri { get; }

        public WebHeaderCollection Headers { get; }

        /// <summary>
        /// The secondary token that came with the answer, or null.
        /// </summary>
        public string Token { get; }

        /// <summary>
        /// Why the request failed, or null for an answer.
        /// </summary>
        public Exception AmException { get; }

        /// <summary>
        /// The message of AmException, or null for an answer.
        /// </summary>
        public string errorMsg
        {
            get { return AmException?.Message; }
        }

        /// <summary>
        /// The user cancelled the sign-in the request needed.
        /// </summary>
        public bool WasCancelled { get; }

        public bool IsNoContent
        {
            get { return Status == HttpStatusCode.NoContent; }
        }

        /// <summary>
        /// The server refused the user, or signing in failed for want of usable credentials.
        /// </summary>
        public bool IsCredentialsError
        {
            get
            {
                var failure = (AmException as CommsError)?.CredentialsFailure;
                return Status == HttpStatusCode.Unauthorized
                    || Status == HttpStatusCode.Forbidden
                    || failure == CredentialsFailure.InvalidCredentials
                    || failure == CredentialsFailure.UsingDefaultAccount;
            }
        }

        /// <summary>
        /// The server's certificate was not trusted.
        /// </summary>
        public bool IsCertificateError
        {
            get
            {
                return (AmException as CommsError)?.IsCertificateError == true
                    || FindWebException(AmException)?.Status == WebExceptionStatus.TrustFailure;
            }
        }

        /// <summary>
        /// The sign-in failed because the store's authentication domain is not the one the user
        /// signed in to.
        /// </summary>
        public bool AuthDomainChangedError
        {
            get { return (AmException as CommsError)?.CredentialsFailure == CredentialsFailure.HslPovUnsupported; }
        }

        #endregion

        #region Factories

        public static DSWebResponse Success(HttpStatusCode status, byte[] content, string contentType, Uri requestUri,
            WebHeaderCollection headers, string token = null)
        {
            return new DSWebResponse(status, content, contentType, requestUri, headers, token, null, false);
        }

        public static DSWebResponse Failure(Exception exception, Uri requestUri)
        {
            return Failure(exception, requestUri, null);
        }

        /// <summary>
        /// statusCode is a status name or number, such as "ServiceUnavailable" or "12002"; when it
        /// is empty or neither, the status comes from the exception.
        /// </summary>
        public static DSWebResponse Failure(Exception exception, Uri requestUri, string statusCode)
        {
            HttpStatusCode status;
            if (string.IsNullOrEmpty(statusCode) || !Enum.TryParse(statusCode, true, out status))
            {
                status = StatusFromException(exception);
            }
            return new DSWebResponse(status, null, null, requestUri, null, null, exception, false);
        }

        public static DSWebResponse Failure(string message, Uri requestUri)
        {
            return Failure(new Exception(message), requestUri);
        }

        /// <summary>
        /// The user cancelled the sign-in; the status is the 401 that asked for it.
        /// </summary>
        public static DSWebResponse Cancelled(Uri requestUri)
        {
            return new DSWebResponse(HttpStatusCode.Unauthorized, null, null, requestUri, null, null, null, true);
        }

        #endregion

        /// <summary>
        /// The media type of a Content-Type value, without its parameters; null when there is
        /// none.
        /// </summary>
        private static string MediaType(string contentType)
        {
            string mediaType = contentType?.Split(';')[0].Trim();
            return string.IsNullOrEmpty(mediaType) ? null : mediaType;
        }

        #region Headers

        /// <summary>
        /// Every value of the header as the server sent it, empty when it is absent. Cookies that
        /// arrived joined in one Set-Cookie line are split apart; commas inside a cookie, as in its
        /// Expires date, are kept.
        /// </summary>
        public IEnumerable<string> GetHeaders(HttpResponseHeader header)
        {
            string name = HeaderName(header);
            for (int i = 0; i < Headers.Count; i++)
            {
                if (string.Equals(Headers.GetKey(i), name, StringComparison.OrdinalIgnoreCase))
                {
                    string[] values = Headers.GetValues(i);
                    return header == HttpResponseHeader.SetCookie
                        ? values.SelectMany(value => CookieSeparator.Split(value)).ToArray()
                        : values;
                }
            }
            return new string[0];
        }

        /// <summary>
        /// All headers as raw lines, "name: value" each.
        /// </summary>
        public string GetAllHeaders()
        {
            return Headers.ToString();
        }

        private static string HeaderName(HttpResponseHeader header)
        {
            // WebHeaderCollection knows the wire name of each HttpResponseHeader.
            var named = new WebHeaderCollection();
            named.Add(header, string.Empty);
            return named.GetKey(0);
        }

        #endregion

        /// <summary>
        /// The WinHTTP code a native client reports for a request that got no answer, or the
        /// status of the answer a WebException carries.
        /// </summary>
        private static HttpStatusCode StatusFromException(Exception exception)
        {
            var webException = FindWebException(exception);
            if (webException?.Response is HttpWebResponse response)
            {
                return response.StatusCode;
            }
            switch (webException?.Status)
            {
                case WebExceptionStatus.Timeout:
                    return (HttpStatusCode)HTTPFetchConstants.TimedOut;
                case WebExceptionStatus.NameResolutionFailure:
                    return (HttpStatusCode)HTTPFetchConstants.HostNameNotResolved;
                case WebExceptionStatus.ConnectFailure:
                    return (HttpStatusCode)HTTPFetchConstants.CannotConnect;
                case WebExceptionStatus.ConnectionClosed:
                case WebExceptionStatus.ReceiveFailure:
                case WebExceptionStatus.SendFailure:
                case WebExceptionStatus.KeepAliveFailure:
                    return (HttpStatusCode)HTTPFetchConstants.ConnectionError;
                case WebExceptionStatus.ServerProtocolViolation:
                    return (HttpStatusCode)HTTPFetchConstants.InvalidServerResponse;
                case WebExceptionStatus.SecureChannelFailure:
                case WebExceptionStatus.TrustFailure:
                    return (HttpStatusCode)HTTPFetchConstants.SecureFailure;
                default:
                    return (HttpStatusCode)GenericFetchError;
            }
        }

        private static WebException FindWebException(Exception exception)
        {
            for (var e = exception; e != null; e = e.InnerException)
            {
                if (e is WebException webException)
                {
                    return webException;
                }
            }
            return null;
        }

        public override string ToString()
        {
            string text = string.Format("DSWebResponse status={0} ({1}) uri={2} type={3} length={4}",
                (int)Status, Status, RequestUri, ContentType, Content.Length);
            if (WasCancelled)
            {
                text += " cancelled";
            }
            if (AmException != null)
            {
                text += " error=" + AmException.Message;
            }
            return text;
        }
    }
}
