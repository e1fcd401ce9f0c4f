/*
 * Parses a session state XML reply into Sessions, skipping null entries. A failed reply or any
 * parse error leaves Sessions empty, and a parse error also sets Status to GeneralError.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionState;
using Obrotro.DeliveryServices.ResourcesHelpers;
using Dazzle.Logger;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class SessionEnumerationResponse : AbstractProcessedResponse
    {
        public IEnumerable<SessionDto> Sessions { get; private set; }

        public SessionEnumerationResponse(DSWebResponse response)
            : base(response)
        {
        }

        protected override void ProcessFailureResponse()
        {
            SetFailureStatus();
        }

        protected override void ProcessSuccessResponse()
        {
            try
            {
                // The whole body is parsed at once; malformed XML throws into the catch below.
                var sessionsDto = XmlParser<SessionStateDto>.Parse(new MemoryStream(Response.Content));

                var sessions = new List<SessionDto>();
                // Published before filling; if the loop throws, the catch replaces it with an
                // empty sequence, so no partial list survives.
                Sessions = sessions;
                
                foreach (var sessionDto in sessionsDto.Sessions)
                {
                    if (sessionDto != null)
                    {
                        sessions.Add(sessionDto);
                    }
                }
            }
            catch (Exception exception)
            {
                Tracer.DServices.Error(exception, "Failed to parse sessions from service at {0}", Response.RequestUri);
                SetFailureStatus();
                Status = ResponseStatus.GeneralError;
            }
        }
        
        /// <summary>
        /// Unlike the resource enumeration response, there is no enumeration status to reset, and
        /// Status is left unchanged.
        /// </summary>
        private void SetFailureStatus()
        {
            Sessions = Enumerable.Empty<SessionDto>();
        }
    }
}
