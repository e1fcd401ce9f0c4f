/*
 * Turns a reply carrying one resource into Resource. The body is optionally converted from V1 form
 * and deserialised into a ResourceDto. It is then loaded again as an XmlDocument whose root
 * element goes to the converter with the DTO; no config metadata is merged here. A failed reply
 * only logs, and a parse error logs, sets GeneralError and leaves Resource null.
 */
using System;
using System.IO;
using System.Xml;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;
using Obrotro.DeliveryServices.ResourcesHelpers;
using Dazzle.BaseClassLibrary.Xml.Serialization;
using Dazzle.ResourceProvider;
using Dazzle.Logger;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class SingleResourceResponse : AbstractProcessedResponse
    {
        public Resource? Resource { get; private set; }
   
        public SingleResourceResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessSuccessResponse()
        {
            Resource = ParseResourceAndSetStatus(Response);
        }

        /// <summary>
        /// Resource stays null and Status is not changed here.
        /// </summary>
        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Single resource request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
        
        private Resource? ParseResourceAndSetStatus(DSWebResponse response)
        {
            try
            {
                var transformed = response.Content;
                var isV1Request = DeliveryServicesV1Handler.IsV1Request(response.RequestUri);
                if (isV1Request)
                {
                    transformed = DeliveryServicesV1Handler.ConvertEnumerationResponse(transformed);
                }

                var resourceDto = XmlSerializerEx.Deserialize<ResourceDto>(transformed);
                var memoryStream = new MemoryStream(transformed);
                var xmlDocument = new XmlDocument();
                xmlDocument.Load(memoryStream);
                // The root element stands in the position that an individual resource element
                // holds in the enumeration response.
                var xmlClLaunchMetadata = xmlDocument.DocumentElement;
                return ResourceDtoConverter.ToResource(resourceDto, isV1Request, xmlClLaunchMetadata);
            }
            catch (Exception exception)
            {
                Tracer.DServices.Error(exception, "Failed to parse single resource response from service at {0}", response.RequestUri);
                Status = ResponseStatus.GeneralError;
                // Callers see a null Resource both here and when the converter itself returns
                // null.
                return null;
            }
        }
    }
}
