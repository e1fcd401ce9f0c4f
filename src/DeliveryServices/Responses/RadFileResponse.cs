/*
 * Turns the reply to a RADE launch request into the launch file text. On HTTP success the body is
 * deserialized into a launch result. A Success status stores ResultDetail.Rade in RadFile, while a
 * deserialization failure or any other status sets GeneralError. HTTP failures are only logged.
 */
using System;
using Dazzle.Logger;
using Dazzle.BaseClassLibrary.Xml.Serialization;

using AppServerData = Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class RadFileResponse : AbstractProcessedResponse, IRadFileResponse
    {
        public string RadFile { get; private set; }

        public RadFileResponse(DSWebResponse response) : base(response)
        {
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("RADE launch request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }

        protected override void ProcessSuccessResponse()
        {
            // RadFile is assigned only on the Success branch and stays null on every other path.
            AppServerData.LaunchResultDto dto = DeserializeLaunchResult(Response);
            if (dto == null)
            {
                Status = ResponseStatus.GeneralError;
            }
            else if (dto.Status == AppServerData.LaunchResultDto.LaunchStatus.Success)
            {
                RadFile = dto.ResultDetail.Rade;
            }
            else
            {
                ParseFailureResponseAndSetStatus(Response, dto);
            }
        }

        private static AppServerData.LaunchResultDto DeserializeLaunchResult(DSWebResponse httpResponse)
        {
            try
            {
                // Any exception is logged with the request URI and turned into null, which the
                // caller maps to GeneralError.
                return XmlSerializerEx.Deserialize<AppServerData.LaunchResultDto>(httpResponse.Content);
            }
            catch (Exception exception)
            {
                Tracer.DServices.Error(exception, "Failed to deserialize RADE launch response from service at {0}", httpResponse.RequestUri);
                return null;
            }
        }

        private void ParseFailureResponseAndSetStatus(DSWebResponse response, AppServerData.LaunchResultDto dto)
        {
            // Every non-success launch status maps to GeneralError; the service's error id is
            // logged but not kept on the response.
            Status = ResponseStatus.GeneralError;

            Tracer.DServices.Error("RADE launch failed from delivery service at {0}; reason: {1}", response.RequestUri, dto.ResultDetail.Error.Id);
        }
    }
}
