/*
 * Rebuilds an existing request for an auth URL through UriTranslatedRequest and appends the
 * non-empty auth header lines. It keeps the wrapped request's text so ToString can report whether
 * auth headers were supplied.
 */
using System.Collections.Generic;
using System.Linq;
using Dazzle.BaseClassLibrary.Collections.Generic;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    public class AuthenticatedRequest : UriTranslatedRequest
    {
        private readonly bool _haveAuthHeaders;
        private readonly string _originalRequestText;

        public AuthenticatedRequest(DSWebRequest dwsRequest, IEnumerable<string> authHeaders, string authUrl) : base(dwsRequest, authUrl)
        {
            // Captured from the wrapped request before any header is added here.
            _originalRequestText = dwsRequest.ToString();
            if (authHeaders != null && authHeaders.Any())
            {
                // The flag follows the input, not what is added: a list holding only empty strings
                // sets it yet adds no header.
                _haveAuthHeaders = true;
                AddAllHeaders(authHeaders);
            }
        }

        private void AddAllHeaders(IEnumerable<string> authHeaders)
        {
            var validHeaders = authHeaders.ExceptWhere(string.IsNullOrEmpty);
            foreach (var authHeader in validHeaders)
            {
                Headers.Add(authHeader);
            }
        }

        public override string ToString()
        {
            if (!_haveAuthHeaders)
            {
                return "Non authenticated " + _originalRequestText;
            }

            return "Authenticated " + _originalRequestText;
        }
    }
}
