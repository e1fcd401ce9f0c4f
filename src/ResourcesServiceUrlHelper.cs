/*
 * Turns a configured store address into a full absolute http or https URL and can check that URL
 * by pinging the server. Every public entry point first goes through TryCreateFullStoreUrl, which
 * parses the text, checks the scheme and rewrites the path to a default store path with a
 * normalized service ending. ValidateUrlWithServerPing then pings the rewritten URL through the
 * injected IPingable and maps the ping status to a ValidateURLStatus. The only state is the ping
 * service passed to the constructor.
 */
using System;
using System.Linq;
using Dazzle.Model;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;

namespace Dazzle.DeliveryServicesClient
{
    public class ResourcesServiceUrlHelper : IResourcesServiceUrlHelper
    {
        private readonly IPingable _pingableService;

        public ResourcesServiceUrlHelper(IPingable pingableService)
        {
            _pingableService = pingableService;
        }

        /// <summary>
        /// Applies the same parse, scheme and rewrite steps as NormalizeUrl, then discards the
        /// rewritten URI.
        /// </summary>
        public bool IsFormatValid(string stringUrl) => TryCreateFullStoreUrl(stringUrl, out _);

        public string NormalizeUrl(string configUrl)
        {
            if (!TryCreateFullStoreUrl(configUrl, out Uri fullUrl))
            {
                // Any text that is not an absolute http or https URI gives null rather than an
                // exception.
                return null;
            }

            return fullUrl.ToString();
        }

        public ValidateURLStatus ValidateUrlWithServerPing(string configUrl, out string actualUrl)
        {
            if (!TryCreateFullStoreUrl(configUrl, out Uri fullUrl))
            {
                // On a format error the caller gets its own input back. Past this point actualUrl
                // is the rewritten URL, even when the ping fails.
                actualUrl = configUrl;
                return ValidateURLStatus.Error_URL_InvalidFormat;
            }

            ResponseStatus pingResult = TryPingServer(fullUrl);

            actualUrl = fullUrl.ToString();

            return TranslatePingResult(pingResult);
        }

        /// <summary>
        /// The scheme comparison ignores case, so "HTTP" and "https" both pass.
        /// </summary>
        private static bool IsSchemeAny(Uri uri, params string[] schemes) =>
            schemes.Any(scheme => scheme.Equals(uri.Scheme, StringComparison.InvariantCultureIgnoreCase));

        /// <summary>
        /// An exception from Ping becomes GeneralError, which TranslatePingResult reports as a
        /// communications problem. Both paths call ProblemReporter.CallComplete, and the failure
        /// path calls NoteError before it.
        /// </summary>
        private ResponseStatus TryPingServer(Uri fullUrlToTest)
        {
            using (Tracer.DServices.Block(TraceKind.Info, $"Pinging {fullUrlToTest}"))
            {
                try
                {
                    IPingResponse pingSvcResponse = _pingableService.Ping(fullUrlToTest);

                    Tracer.DServices.Trace("Ping result = " + pingSvcResponse.Status);

                    ProblemReporter.CallComplete();

                    return pingSvcResponse.Status;
                }
                catch
                {
                    ProblemReporter.NoteError();
                    ProblemReporter.CallComplete();
                    return ResponseStatus.GeneralError;
                }
            }
        }

        /// <summary>
        /// For example, CertificateError maps to Error_URL_Certificate, while GeneralError or any
        /// other non-success status maps to Error_URL_CommunicationsProblem.
        /// </summary>
        private static ValidateURLStatus TranslatePingResult(ResponseStatus pingResult) =>
            pingResult switch
            {
                ResponseStatus.Success => ValidateURLStatus.Success,
                ResponseStatus.CertificateError => ValidateURLStatus.Error_URL_Certificate,
                _ => ValidateURLStatus.Error_URL_CommunicationsProblem
            };

        /// <summary>
        /// Pairs of (ending to match, replacement), read two at a time; only the first match in
        /// list order is rewritten. The empty ending matches any path, so it must stay last: a bare
        /// store path like "/Obrotro/Store" becomes "/Obrotro/Store/discovery".
        /// </summary>
        private static readonly string[] RewriteEndings =
        [
            "/resources/v1", "/resources/v1",
            "/resources", "/discovery",
            "/resources/v2", "/discovery",
            "/resourceswithautoprovision", "/discovery",
            "/resourceswithautoprovision/v2", "/discovery",
            "/discovery", "/discovery",
            "/discovery/v1", "/discovery",
            "", "/discovery"
        ];

        private static bool TryCreateFullStoreUrl(string url, out Uri fullStoreUri)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri u))
            {
                fullStoreUri = null;
                return false;
            }

            if (!IsSchemeAny(u, "http", "https"))
            {
                fullStoreUri = null;
                return false;
            }

            fullStoreUri = AddDefaultStoreAndResoucesPathIfMissing(u);
            return true;
        }

        private static Uri AddDefaultStoreAndResoucesPathIfMissing(Uri uri)
        {
            string absPath;
            // A host-only URL has AbsolutePath "/", which is handled the same as an empty path.
            if (!string.IsNullOrEmpty(uri.AbsolutePath) && !uri.AbsolutePath.Equals("/"))
            {
                absPath = uri.AbsolutePath;
            }
            else
            {
                absPath = "";
            }

            if (string.IsNullOrEmpty(absPath))
            {
                absPath = "/Obrotro/Store";
            }


            // Trims one trailing slash so that "/Obrotro/Store/" and "/Obrotro/Store" match the same
            // endings.
            if (absPath[^1] == '/')
            {
                absPath = absPath[..^1];
            }

            // For example, "/Obrotro/Store/resources/v2" passes "/resources/v1" and "/resources",
            // matches "/resources/v2" and becomes "/Obrotro/Store/discovery". A path ending in
            // "/resources/v1" is kept as it is. Matching ignores case.
            for (int n = 0; n < RewriteEndings.Length; n += 2)
            {
                string currEnding = RewriteEndings[n];
                string newEnding = RewriteEndings[n + 1];

                if (absPath.EndsWith(currEnding, StringComparison.OrdinalIgnoreCase))
                {
                    absPath = absPath[..^currEnding.Length] + newEnding;
                    break;
                }
            }

            // The path starts with "/", so resolving it against the original URI keeps the scheme,
            // host and port and replaces the whole path.
            return new(uri, absPath);
        }
    }
}
