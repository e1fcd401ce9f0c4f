/*
 * Turns a delivery service ICA launch reply into a launch outcome. On a successful HTTP reply the
 * XML body is deserialized into LaunchResultDto, and its status picks one of three paths: success
 * stores the ICA file text, retry stores when and where to retry, and failure maps an error id to
 * a ResponseStatus. On a failed HTTP reply the status code chooses the ResponseStatus, and for 404
 * the X-Obrotro-Error-Reason header decides it. Failure paths that name a specific ResponseStatus
 * go through SetErrorStatus or SetGeneralExtendIdWithErrorCode, which set LaunchStatus to Failed
 * together with Status.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Xml;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;
using Dazzle.BaseClassLibrary.Xml.Serialization;
using Dazzle.Logger;
using LaunchResultDto = Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.LaunchResultDto;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class IcaFileResponse : AbstractProcessedResponse, IIcaFileResponse
    {
        // success
        public IcaLaunchResponseStatus LaunchStatus { get; private set; }
        public string IcaFile { get; private set; }

        // retry
        public DateTime RetryTime { get; private set; }
        public Uri RetryUri { get; private set; }
        public string RetryReason { get; private set; }

        // error
        public string ErrorCode { get; protected set; }

        public IcaFileResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessFailureResponse()
        {
            // Set first so every failed HTTP reply reports Failed, even for status codes that
            // match no branch below and leave Status as it was.
            LaunchStatus = IcaLaunchResponseStatus.Failed;

            // If the response is Resource not Found we need to check for specific failure reason
            if (Response.Status == HttpStatusCode.NotFound)
            {
                // A 404 never reaches the gateway or timeout checks below.
                ProcessFileNotFoundResponse();
                return;
            }

            // 502 and 503 both map to ServiceUnavailable.
            if (Response.Status == HttpStatusCode.BadGateway || Response.Status == HttpStatusCode.ServiceUnavailable)
            {
                SetErrorStatus(ResponseStatus.ServiceUnavailable);
                Tracer.DServices.Trace("Failed to launch ICA file from service at {0}; reason: Service Unavailable", Response.RequestUri);
                return;
            }

            if (Response.Status == HttpStatusCode.RequestTimeout)
            {
                SetErrorStatus(ResponseStatus.RequestTimeout);
                Tracer.DServices.Trace("Failed to launch ICA file from service at {0}; reason: Request Timeout", Response.RequestUri);
                return;
            }
        }

        private void ProcessFileNotFoundResponse()
        {
            const string HTTP_X_OBROTRO_ERROR_REASON = "X-Obrotro-Error-Reason";
            // Copies the headers into a dictionary keyed by AllKeys. The lookup below uses its
            // default case-sensitive comparison, so the header name must match in case.
            var headers = Response.Headers.AllKeys.ToDictionary(k => k, k => Response.Headers[k]);

            if (headers.ContainsKey(HTTP_X_OBROTRO_ERROR_REASON))
            {
                // The lowered value is compared case-insensitively with the two known reasons. Any
                // other non-empty reason leaves Status unchanged, with LaunchStatus already
                // Failed.
                var errorReason = headers[HTTP_X_OBROTRO_ERROR_REASON].ToLowerInvariant();

                if (!string.IsNullOrEmpty(errorReason))
                {
                    if (errorReason.Equals("resourcedisabled", StringComparison.OrdinalIgnoreCase))
                    {
                        SetErrorStatus(ResponseStatus.ResourceDisabled);
                        Tracer.DServices.Trace("Failed to launch ICA file from service at {0}; reason: {1}", Response.RequestUri, errorReason);
                        return;
                    }

                    if (errorReason.Equals("resourcenotfound", StringComparison.OrdinalIgnoreCase))
                    {
                        SetErrorStatus(ResponseStatus.ResourceNotFound);
                        Tracer.DServices.Trace("Failed to launch ICA file from service at {0}; reason: {1}", Response.RequestUri, errorReason);
                        return;
                    }
                }
            }
            else
            {
                // With no such header the 404 only records Failed in LaunchStatus.
                Tracer.DServices.Trace("Response headers does not contain [{0}] header", HTTP_X_OBROTRO_ERROR_REASON);
            }
        }

        protected override void ProcessSuccessResponse()
        {
            // A null dto means the body could not be deserialized, and the exception was already
            // logged there.
            var dto = DeserializeLaunchResult();

            if (dto == null)
            {
                SetErrorStatus(ResponseStatus.GeneralError);
                return;
            }

            switch (dto.Status)
            {
                case LaunchResultDto.LaunchStatus.Success:
                    SetSuccessResponse(dto);
                    break;

                case LaunchResultDto.LaunchStatus.Retry:
                    SetRetryResponse(dto);
                    break;

                case LaunchResultDto.LaunchStatus.Failure:
                    SetFailureResponse(dto);
                    break;

                default:
                    // A LaunchResultDto status outside Success, Retry and Failure throws out of
                    // the success hook instead of setting a status.
                    throw new ArgumentOutOfRangeException();
            }
        }

        private LaunchResultDto DeserializeLaunchResult()
        {
            try
            {
                // Any exception from the deserializer is logged and turned into null, so the
                // caller can report GeneralError.
                return XmlSerializerEx.DeserializeEx<LaunchResultDto>(Response.Content);
            }
            catch (Exception ex)
            {
                Tracer.DServices.Error(ex, "Failed to deserialize ICA launch response from service at {0}", Response.RequestUri);
                return null;
            }
        }

        private void SetSuccessResponse(LaunchResultDto launchResultDto)
        {
            LaunchStatus = IcaLaunchResponseStatus.OK;
            // IcaFile receives the Ica text from the result detail unchanged.
            IcaFile = launchResultDto.ResultDetail.Ica;
        }

        private void SetRetryResponse(LaunchResultDto launchResultDto)
        {
            LaunchStatus = IcaLaunchResponseStatus.Retry;
            // Retry.After is a count of seconds added to the local clock, e.g. After 30 at
            // 10:00:00 gives a RetryTime of 10:00:30.
            RetryTime = DateTime.Now.AddSeconds(launchResultDto.ResultDetail.Retry.After);
            // Constructing the Uri throws if Retry.Url is null or not an absolute URI, and that
            // exception is not caught here.
            RetryUri = new Uri(launchResultDto.ResultDetail.Retry.Url);
            RetryReason = launchResultDto.ResultDetail.Retry.Reason;
        }

        private void SetErrorStatus(ResponseStatus ResStatus)
        {
            LaunchStatus = IcaLaunchResponseStatus.Failed;
            // Every branch that names a specific failure uses this, so LaunchStatus and Status are
            // set together on those paths.
            Status = ResStatus;
        }

        private void SetFailureResponse(LaunchResultDto dto)
        {
            // An extendedId element in the XML body takes precedence over ResultDetail.Error.Id
            // when choosing the failure status.
            var extendedId = this.CheckAndReturnExtendedId(this.Response);
            if (!string.IsNullOrEmpty(extendedId))
            {
                // Only the extended id path logs here; the Error.Id path logs at the end of
                // SetErrorIdStatus.
                Tracer.DServices.CallCompletedWithError("ICA launch failed from delivery service at {0}; reason: {1}", Response.RequestUri, extendedId);
                SetExtendIdErrorStatus(extendedId, dto);
            }
            else
            {
                SetErrorIdStatus(dto);
            }
        }

        private void SetErrorIdStatus(LaunchResultDto dto)
        {
            // Error.Id is compared with ordinal, case-sensitive string equality, so only exact
            // matches map to a specific status and anything else becomes GeneralError.
            if (dto.ResultDetail.Error.Id == "NoMoreActiveSessions")
            {
                SetErrorStatus(ResponseStatus.SessionLimitExceeded);
            }
            else if (dto.ResultDetail.Error.Id == "UnavailableDesktop")
            {
                SetErrorStatus(ResponseStatus.UnavailableDesktop);
            }
            else if (dto.ResultDetail.Error.Id == "AppRemoved")
            {
                SetErrorStatus(ResponseStatus.AppRemoved);
            }
            else if (dto.ResultDetail.Error.Id == "NotLicensed")
            {
                SetErrorStatus(ResponseStatus.NotLicensed);
            }
            else if (dto.ResultDetail.Error.Id == "CouldNotConnectToWorkstation")
            {
                SetErrorStatus(ResponseStatus.CouldNotConnectToWorkstation);
            }
            else if (dto.ResultDetail.Error.Id == "WorkstationInMaintenance")
            {
                SetErrorStatus(ResponseStatus.WorkstationInMaintenance);
            }
            else if (dto.ResultDetail.Error.Id == "UnavailableAppProtectedDesktop")
            {
                SetErrorStatus(ResponseStatus.UnavailableAppProtectedDesktop);
            }
            else
            {
                SetErrorStatus(ResponseStatus.GeneralError);
            }

            Tracer.DServices.CallCompletedWithError("ICA launch failed from delivery service at {0}; reason: {1}", Response.RequestUri, dto.ResultDetail.Error.Id);
        }

        private void SetGeneralExtendIdWithErrorCode(string extendedErrorId)
        {
            LaunchStatus = IcaLaunchResponseStatus.Failed;
            Status = ResponseStatus.GeneralError;
            ErrorCode = extendedErrorId;
        }

        private void SetExtendIdErrorStatus(string extendIdDetail, LaunchResultDto dto)
        {
            // Known extended ids are matched ignoring case. Both session-limit-reached here and
            // NoMoreActiveSessions in SetErrorIdStatus map to SessionLimitExceeded.
            if (extendIdDetail.Equals("no-connection-to-vda", StringComparison.OrdinalIgnoreCase))
            {
                SetErrorStatus(ResponseStatus.NoConnectionToVda);
            }
            else if (extendIdDetail.Equals("prepare-result-failed", StringComparison.OrdinalIgnoreCase))
            {
                SetErrorStatus(ResponseStatus.PrepareResultFailed);
            }
            else if (extendIdDetail.Equals("prepare-result-overloaded", StringComparison.OrdinalIgnoreCase))
            {
                SetErrorStatus(ResponseStatus.PrepareResultOverload);
            }
            else if (extendIdDetail.Equals("prepare-result-credentials-type-not-supported", StringComparison.OrdinalIgnoreCase))
            {
                SetErrorStatus(ResponseStatus.PrepareResultCredsNotSupported);
            }
            else if (extendIdDetail.Equals("session-limit-reached", StringComparison.OrdinalIgnoreCase))
            {
                SetErrorStatus(ResponseStatus.SessionLimitExceeded);
            }
            else if (extendIdDetail.Equals("prepare-result-protocol-mismatch", StringComparison.OrdinalIgnoreCase))
            {
                SetErrorStatus(ResponseStatus.ProtocolMismatch);
            }
            else if (extendIdDetail.Equals("max-total-instances-exceeded", StringComparison.OrdinalIgnoreCase))
            {
                SetErrorStatus(ResponseStatus.MaxTotalInstancesExceeded);
            }
            else if (extendIdDetail.Equals("max-per-user-instances-exceeded", StringComparison.OrdinalIgnoreCase))
            {
                SetErrorStatus(ResponseStatus.MaxPerUserInstancesExceeded);
            }
            else if (extendIdDetail.Equals("max-per-machine-instances-exceeded", StringComparison.OrdinalIgnoreCase))
            {
                SetErrorStatus(ResponseStatus.MaxPerMachineInstancesExceeded);
            }
            else if (extendIdDetail.Equals("max-per-entitlement-instances-exceeded", StringComparison.OrdinalIgnoreCase))
            {
                SetErrorStatus(ResponseStatus.MaxPerEntitlementInstancesExceeded);
            }
            else if (extendIdDetail.Equals("application-disabled", StringComparison.OrdinalIgnoreCase))
            {
                SetErrorStatus(ResponseStatus.ApplicationDisabled);
            }
            else if (extendIdDetail.Equals("no-session-to-reconnect", StringComparison.OrdinalIgnoreCase))
            {
                SetErrorStatus(ResponseStatus.NoSessionToReconnect);
            }
            else if (extendIdDetail.Equals("spin-up-failed", StringComparison.OrdinalIgnoreCase))
            {
                SetErrorStatus(ResponseStatus.SpinUpFailed);
            }
            else if (extendIdDetail.Equals("general-fail", StringComparison.OrdinalIgnoreCase))
            {
                SetErrorStatus(ResponseStatus.GeneralFail);
            }
            else
            {
                // An unknown id still fails the launch as GeneralError, but keeps the id, lowered,
                // in ErrorCode for the caller.
                this.SetGeneralExtendIdWithErrorCode(extendIdDetail.ToLowerInvariant());
            }
        }

        private string CheckAndReturnExtendedId(DSWebResponse response)
        {
            // A missing or empty body yields an empty string, which SetFailureResponse treats as
            // no extended id.
            if (response == null || response.Content == null || response.Content.Length == 0)
            {
                return string.Empty;
            }

            var xdoc = new XmlDocument();
            // Clearing the resolver keeps the parser from fetching external resources referenced
            // by the document.
            xdoc.XmlResolver = null;
            using (var memStream = new MemoryStream(response.Content))
            {
                // A body that is not well-formed XML makes Load throw, and that exception leaves
                // this method uncaught.
                xdoc.Load(memStream);
                var namespaceManager = new XmlNamespaceManager(xdoc.NameTable);
                // The XPath takes the first error/extendedId pair anywhere in the document, and
                // only in this namespace. Elements with the same local names in another namespace
                // or none are not found.
                namespaceManager.AddNamespace("ns", "http://obrotro.com/delivery-services/1-0/launch");
                var extendedId = xdoc.SelectSingleNode("//ns:error/ns:extendedId", namespaceManager);
                if (extendedId != null && !string.IsNullOrEmpty(extendedId.InnerText))
                {
                    return extendedId.InnerText;
                }
            }

            return string.Empty;
        }
    }
}
