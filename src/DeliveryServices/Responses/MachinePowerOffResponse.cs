/*
 * Interprets the reply to a machine power-off request and reduces it to a Success or Failed status
 * plus an error id. An HTTP failure, a body that cannot be deserialized, or a deserialized result
 * whose status is Failed or unrecognised all go through SetFailureResponse, which fills in the
 * error id. Only a deserialized Success status sets Success.
 */
using System;
using Dazzle.Logger;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;
using Dazzle.BaseClassLibrary.Xml.Serialization;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class MachinePowerOffResponse : AbstractProcessedResponse
    {
        public byte[] ResponseBytes { get; private set; }

        /// <summary>
        /// Set only on the failure paths, where it holds the service's error id or GeneralError
        /// when none was given. On success it keeps its previous value, which is null for a fresh
        /// instance.
        /// </summary>
        public String MachinePowerOffErrorId { get; private set; }

        /// <summary>
        /// Reads as Success, the enum's first member and default value, until one of the process
        /// methods assigns it.
        /// </summary>
        public MachinePowerOffStatusEnum MachinePowerOffStatus { get; private set; }

        public enum MachinePowerOffStatusEnum
        {
            Success,
            Failed
        }
        public MachinePowerOffResponse(DSWebResponse response) : base(response)
        {
        }

        protected override void ProcessFailureResponse()
        {
            SetFailureResponse(new MachinePowerOffResultDto() { ErrorId = "GeneralError" });
            Tracer.DServices.Error("MachinePowerOffResponse failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }

        protected override void ProcessSuccessResponse()
        {
            MachinePowerOffResultDto machinePowerOffResultDto = DeserializeMachinePowerOffResult();
            if (machinePowerOffResultDto == null)
            {
                SetFailureResponse(new MachinePowerOffResultDto() { ErrorId = "GeneralError" });
                Tracer.DServices.Error("MachinePowerOffUrl failed to deserialize response");
                return;
            }

            // The default branch catches a status value outside the two known members, so an
            // unexpected value from the service is reported as Failed rather than left at the
            // default.
            switch (machinePowerOffResultDto.Status)
            {
                case MachinePowerOffResultDto.MachinePowerOffStatus.Success:
                    SetSuccessResponse();
                    Tracer.DServices.Trace("MachinePowerOffUrl succeeded with response status code: {0}", Response.Status);
                    break;
                case MachinePowerOffResultDto.MachinePowerOffStatus.Failed:
                    SetFailureResponse(machinePowerOffResultDto);
                    Tracer.DServices.Error("MachinePowerOffUrl failed with response status code: {0}, errorId: {1}", Response.Status, MachinePowerOffErrorId);
                    break;
                default:
                    SetFailureResponse(machinePowerOffResultDto);
                    Tracer.DServices.Error("MachinePowerOffUrl returned unknown status with response status code: {0}", Response.Status);
                    break;
            }
        }

        /// <summary>
        /// For example, a result with a null ErrorId yields GeneralError, while a result whose
        /// ErrorId is set keeps that value.
        /// </summary>
        private void SetFailureResponse(MachinePowerOffResultDto machinePowerOffResultDto)
        {
            MachinePowerOffStatus = MachinePowerOffStatusEnum.Failed;
            MachinePowerOffErrorId = machinePowerOffResultDto.ErrorId ?? "GeneralError";
        }

        private void SetSuccessResponse()
        {
            MachinePowerOffStatus = MachinePowerOffStatusEnum.Success;
        }

        /// <summary>
        /// Returns null instead of throwing on any deserialization exception, and
        /// ProcessSuccessResponse turns that null into a GeneralError failure.
        /// </summary>
        private MachinePowerOffResultDto DeserializeMachinePowerOffResult()
        {
            try
            {
                return XmlSerializerEx.DeserializeEx<MachinePowerOffResultDto>(Response.Content);
            }
            catch (Exception exception)
            {
                Tracer.DServices.Error(exception, "Failed to deserialize ICA launch response from service at {0}", Response.RequestUri);
                return null;
            }
        }
    }
}
