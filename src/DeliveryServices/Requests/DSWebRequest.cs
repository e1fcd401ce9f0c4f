using System;
using System.Net;
using System.Text;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    /// <summary>
    /// Base class of the requests sent to Delivery Services endpoints.
    /// </summary>
    public class DSWebRequest
    {
        #region Properties

        /// <summary>
        /// URI of the request.
        /// </summary>
        public Uri Uri { get; protected set; }

        /// <summary>
        /// Value of the Accept header.
        /// </summary>
        public AcceptHeaderValue Accept { get; set; }

        /// <summary>
        /// Whether redirects are followed automatically.
        /// </summary>
        public bool AllowAutoRedirect { get; set; }

        /// <summary>
        /// Decompression applied to responses.
        /// </summary>
        public DecompressionMethods AutomaticDecompression { get; set; }

        /// <summary>
        /// Body of the request.
        /// </summary>
        public string Content { get; set; }

        /// <summary>
        /// Encoding of the body.
        /// </summary>
        public Encoding ContentEncoding { get; set; }

        /// <summary>
        /// Content type of the body.
        /// </summary>
        public ContentType ContentType { get; set; }

        /// <summary>
        /// HTTP method.
        /// </summary>
        public HttpMethod Method { get; set; }

        /// <summary>
        /// Request timeout.
        /// </summary>
        public TimeSpan Timeout { get; set; }

        /// <summary>
        /// Additional headers.
        /// </summary>
        public WebHeaderCollection Headers { get; set; }

        /// <summary>
        /// Reference URI.
        /// </summary>
        public Uri ReferenceUri { get; set; }

        /// <summary>
        /// Whether the request carries a body.
        /// </summary>
        public bool HasContent
        {
            // Only POST counts as carrying a body; a Content set on a GET request is not treated
            // as a body.
            get { return Method == HttpMethod.POST; }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Creates a new request with default settings.
        /// </summary>
        public DSWebRequest()
        {
            SetDefaults();
        }

        /// <summary>
        /// Creates a new request for the given URI.
        /// </summary>
        /// <param name="requestUri">URI of the request.</param>
        public DSWebRequest(Uri requestUri)
        {
            Uri = requestUri;
            SetDefaults();
        }

        /// <summary>
        /// Creates a copy of the given request.
        /// </summary>
        /// <param name="copy">Request to copy.</param>
        public DSWebRequest(DSWebRequest copy)
        {
            // Accept and Headers get fresh instances, so changing them on the copy leaves the
            // source untouched; the other members are assigned as they stand.
            Uri = copy.Uri;
            Accept = new AcceptHeaderValue(copy.Accept);
            AllowAutoRedirect = copy.AllowAutoRedirect;
            AutomaticDecompression = copy.AutomaticDecompression;
            Content = copy.Content;
            ContentEncoding = copy.ContentEncoding;
            ContentType = copy.ContentType;
            Method = copy.Method;
            Timeout = copy.Timeout;
            Headers = new WebHeaderCollection();
            Headers.Add(copy.Headers);
            ReferenceUri = copy.ReferenceUri;
        }

        #endregion

        /// <summary>
        /// Defaults are GET, no body, no automatic redirects, gzip and deflate decompression, a 100
        /// second timeout, and UTF-8 without a byte order mark.
        /// </summary>
        private void SetDefaults()
        {
            Accept = AcceptHeaderValue.Anything;
            AllowAutoRedirect = false;
            AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate;
            Content = "";
            // UTF-8 is used without a byte order mark, so serialized bodies do not begin with BOM
            // bytes.
            ContentEncoding = new UTF8Encoding(false);
            ContentType = ContentType.None;
            Headers = new WebHeaderCollection();
            Method = HttpMethod.GET;
            Timeout = TimeSpan.FromSeconds(100);
            ReferenceUri = null;
        }

        /// <summary>
        /// Appends the client name and address to the request URI.
        /// </summary>
        public void AddAssignedInformation()
        {
            // Nothing is appended when no client address is found, leaving the URI as it was.
            string clientAddress = HostIPAddr.GetClientIPAddress(Uri);
            Tracer.DServices.Trace("Add Assigned Information -- {0} - {1} - {2}", Environment.MachineName, clientAddress, Uri.ToString());
            if (!string.IsNullOrEmpty(clientAddress))
            {
                if (string.IsNullOrEmpty(Uri.Query))
                {
                    // Machine name and address are concatenated without escaping; calling this
                    // again appends a second copy of both pairs.
                    Uri = new Uri(Uri.AbsoluteUri + "?clientName=" + Environment.MachineName + "&clientAddress=" + clientAddress);
                }
                else
                {
                    Uri = new Uri(Uri.AbsoluteUri + "&clientName=" + Environment.MachineName + "&clientAddress=" + clientAddress);
                }
                Tracer.DServices.Trace("New AbsoluteUri -- {0}", Uri.AbsoluteUri);
            }
        }

        #region Equality

        public override bool Equals(object obj)
        {
            return Equals(obj as DSWebRequest);
        }

        public bool Equals(DSWebRequest other)
        {
            if (ReferenceEquals(null, other))
            {
                return false;
            }
            if (ReferenceEquals(this, other))
            {
                return true;
            }
            // ReferenceUri is not compared, so two requests that differ only in their reference
            // URI are equal.
            return Equals(other.Uri, Uri)
                && Equals(other.Accept, Accept)
                && other.AllowAutoRedirect.Equals(AllowAutoRedirect)
                && Equals(other.AutomaticDecompression, AutomaticDecompression)
                && Equals(other.Content, Content)
                && Equals(other.ContentEncoding, ContentEncoding)
                && Equals(other.ContentType, ContentType)
                && Equals(other.Method, Method)
                && other.Timeout == Timeout
                && HeadersEqual(other.Headers, Headers);
        }

        /// <summary>
        /// Compares header values by position only and ignores header names; both collections must
        /// hold the same count in the same order.
        /// </summary>
        private static bool HeadersEqual(WebHeaderCollection left, WebHeaderCollection right)
        {
            if (ReferenceEquals(left, right))
            {
                return true;
            }
            if (left == null || right == null)
            {
                return false;
            }
            if (left.Count != right.Count)
            {
                return false;
            }
            for (int i = 0; i < left.Count; i++)
            {
                if (left.Get(i) != right.Get(i))
                {
                    return false;
                }
            }
            return true;
        }

        public override int GetHashCode()
        {
            unchecked
            {
                int result = Uri != null ? Uri.GetHashCode() : 0;
                result = (result * 397) ^ (Accept != null ? Accept.GetHashCode() : 0);
                result = (result * 397) ^ AllowAutoRedirect.GetHashCode();
                result = (result * 397) ^ AutomaticDecompression.GetHashCode();
                // Content uses a persistent string hash so equal bodies hash the same way, apart
                // from the default string hash.
                result = (result * 397) ^ (Content != null ? Shared.ObrotroExtensions.GetPersistentHashCode(Content) : 0);
                result = (result * 397) ^ (ContentEncoding != null ? ContentEncoding.GetHashCode() : 0);
                result = (result * 397) ^ (ContentType != null ? ContentType.GetHashCode() : 0);
                result = (result * 397) ^ Method.GetHashCode();
                // Timeout takes part as whole milliseconds, cast to int.
                result = (result * 397) ^ (int)Timeout.TotalMilliseconds;
                // Only the header count takes part, as Equals compares header values by position.
                result = (result * 397) ^ (Headers != null ? Headers.Count : 0);
                return result;
            }
        }

        #endregion

        /// <summary>
        /// Returns a simple string representation of this request.
        /// </summary>
        public override string ToString()
        {
            return "Delivery Services request (" + Uri + ")";
        }
    }
}
