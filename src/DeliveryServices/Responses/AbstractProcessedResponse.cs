using Dazzle.BaseClassLibrary.Net;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    using Logger;
    using System;
    using System.Net;

    /// <summary>
    /// This class takes care of the general error logic processing for all responses. The cases
    /// where a specific response needs more, or different logic, require a derived class to
    /// override and supplement the behavior of this class.
    /// </summary>
    public abstract class AbstractProcessedResponse : IProcessedResponse
    {
        protected readonly DSWebResponse Response;
        public bool ShowAsCouldNotContactStore
        {
            get
            {
                // Only HTTP 503 counts as "could not contact store"; WinHTTP network errors do
                // not.
                return Response != null && Response.Status == HttpStatusCode.ServiceUnavailable;
            }
        }

        public ResponseStatus Status { get; protected set; }

        /// <summary>
        /// The raw WinHTTP error code, populated whenever the response contains a WinHttpError.
        /// Use this to make fine-grained retry decisions beyond the coarse Status enum.
        /// Defaults to 0 (not set) when no WinHTTP error is present.
        /// </summary>
        public int WinHttpErrorCode { get; protected set; }

        protected AbstractProcessedResponse(DSWebResponse response)
        {
            Response = response;
            // Runs inside the base constructor, before the derived constructor body, so the
            // overrides called from here see derived fields not yet initialised.
            ProcessResponse();
        }

        private void ProcessResponse()
        {
            if (IsSuccessfulResponse())
            {
                SetStatusOnSuccess();
                ProcessSuccessResponse();
            }
            else
            {
                SetStatusOnFailure();
                ProcessFailureResponse();
            }
        }

        protected abstract void ProcessSuccessResponse();

        protected abstract void ProcessFailureResponse();

        /// <summary>
        /// The base success condition is just that the HTTP status code is 200 or 204. There may be derived
        /// cases which require more restrictive conditions, so we allow derived classes to override
        /// this to return false for response co-nditions that otherwise return 200, but are not to be
        /// considered a success.
        /// </summary>
        protected virtual bool IsSuccessfulResponse()
        {
            // Any other 2xx, such as 201, takes the failure path.
            return Response.Status == HttpStatusCode.OK || Response.Status == HttpStatusCode.NoContent;
        }

        private void SetStatusOnSuccess()
        {
            Status = Response.IsNoContent ? ResponseStatus.NoContent : ResponseStatus.Success;
        }

        private void SetStatusOnFailure()
        {
            // The first matching flag sets the status, so a cancelled request with bad credentials
            // reports UserCancelled.
            if (Response.WasCancelled)
                Status = ResponseStatus.UserCancelled;
            else if (Response.IsCredentialsError)
                Status = ResponseStatus.CredentialsError;
            else if (Response.IsCertificateError)
                Status = ResponseStatus.CertificateError;
            else if (Response.AuthDomainChangedError)
                Status = ResponseStatus.AuthDomainChanged;
            else if (IsWinHttpError(Response.Status))
                ClassifyWinHttpError(Response.Status);
            else
                Status = ResponseStatus.GeneralError;

            Tracer.DServices.Error("Request failed with HTTP code {0} from service at {1}", Response.Status,
                Response.RequestUri);
        }

        /// <summary>
        /// Returns true if the status code is a known WinHTTP error (either the generic 1000 sentinel
        /// from HTTPFetch's domain layer, or a specific WinHTTP error in the known list).
        /// </summary>
        private static bool IsWinHttpError(HttpStatusCode status)
        {
            int code = (int)status;
            // 1000 is the fetch layer's generic code; it goes to ClassifyWinHttpError and lands in
            // the default GeneralError branch unless it matches a listed constant.
            return code == DSWebResponse.GenericFetchError
                || Array.Exists(HTTPFetchConstants.CommonWinHttpErrorCodes, c => c == code);
        }

        /// <summary>
        /// Classifies a WinHTTP/HTTPFetch error code into a ResponseStatus and stores the
        /// raw error code in WinHttpErrorCode for caller inspection.
        ///
        /// ResponseStatus mapping:
        ///   - Timeout (12002)          -> RequestTimeout
        ///   - Known connection errors  -> NetworkError
        ///   - All other WinHTTP errors -> GeneralError
        ///
        /// Callers can inspect WinHttpErrorCode for finer-grained distinctions.
        /// </summary>
        private void ClassifyWinHttpError(HttpStatusCode status)
        {
            int code = (int)status;
            // Set only on this path; other failures leave it at 0.
            WinHttpErrorCode = code;

            switch (code)
            {
                case HTTPFetchConstants.TimedOut:
                    Status = ResponseStatus.RequestTimeout;
                    Tracer.DServices.Error("Request timed out (WinHTTP error {0}) from service at {1}", code, Response.RequestUri);
                    break;

                case HTTPFetchConstants.HostNameNotResolved:
                    Status = ResponseStatus.NetworkError;
                    Tracer.DServices.Error("DNS name resolution failed (WinHTTP error {0}) from service at {1}", code, Response.RequestUri);
                    break;

                case HTTPFetchConstants.CannotConnect:
                    Status = ResponseStatus.NetworkError;
                    Tracer.DServices.Error("Could not connect to server (WinHTTP error {0}) from service at {1}", code, Response.RequestUri);
                    break;

                case HTTPFetchConstants.ConnectionError:
                    Status = ResponseStatus.NetworkError;
                    Tracer.DServices.Error("Connection error (WinHTTP error {0}) from service at {1}", code, Response.RequestUri);
                    break;

                case HTTPFetchConstants.SecureFailure:
                    Status = ResponseStatus.NetworkError;
                    Tracer.DServices.Error("Secure connection failure (WinHTTP error {0}) from service at {1}", code, Response.RequestUri);
                    break;

                case HTTPFetchConstants.InternalError:
                    Status = ResponseStatus.NetworkError;
                    Tracer.DServices.Error("WinHTTP internal error (WinHTTP error {0}) from service at {1}", code, Response.RequestUri);
                    break;

                case HTTPFetchConstants.InvalidUrl:
                    Status = ResponseStatus.NetworkError;
                    Tracer.DServices.Error("Invalid URL (WinHTTP error {0}) from service at {1}", code, Response.RequestUri);
                    break;

                case HTTPFetchConstants.HeaderNotFound:
                    Status = ResponseStatus.NetworkError;
                    Tracer.DServices.Error("Header not found (WinHTTP error {0}) from service at {1}", code, Response.RequestUri);
                    break;

                case HTTPFetchConstants.InvalidServerResponse:
                    Status = ResponseStatus.NetworkError;
                    Tracer.DServices.Error("Invalid server response (WinHTTP error {0}) from service at {1}", code, Response.RequestUri);
                    break;

                default:
                    Status = ResponseStatus.GeneralError;
                    Tracer.DServices.Error("Network error (WinHTTP/HTTPFetch error {0}) from service at {1}", code, Response.RequestUri);
                    break;
            }
        }
    }
}
