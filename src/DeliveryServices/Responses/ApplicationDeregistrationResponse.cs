/*
 * Turns the reply to an application deregistration request into a status, a failure reason and,
 * for 400 replies, a parsed error description. The classification runs inside the constructor,
 * right after the base constructor. The success and failure hooks are left empty, so all the work
 * happens in the switch in ProcessApplicationDeregistrationResponse.
 */
using System;
using System.Net;
using Dazzle.Logger;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public interface IApplicationDeregistrationResponse : IProcessedResponse
    {
        /// <summary>
        /// Holds the WWW-Authenticate value for 401 replies, or a fixed message for 404 replies.
        /// </summary>
        string AuthenticationFailureReason { get; set; }
        BadRequestResponse badReqResponse { get; set; }
    }
    public class ApplicationDeregistrationResponse : AbstractProcessedResponse, IApplicationDeregistrationResponse
    {
        public string AuthenticationFailureReason { get; set; }
        public BadRequestResponse badReqResponse { get; set; }
        public ApplicationDeregistrationResponse(DSWebResponse response) : base(response)
        {
            ProcessApplicationDeregistrationResponse();
        }
        protected override void ProcessSuccessResponse()
        {

        }

        protected override void ProcessFailureResponse()
        {
        }
        /// <summary>
        /// Maps HTTP codes to statuses: 201 becomes Success, 204 NoContent, 400 BadRequest, 401
        /// CredentialsError, and 404 or any other code GeneralError.
        /// </summary>
        private void ProcessApplicationDeregistrationResponse()
        {
            switch (Response.Status)
            {
                case HttpStatusCode.Created:
                    {
                        Status = ResponseStatus.Success;
                        break;
                    }
                // 204 gets its own status rather than Success, so a caller that only checks for
                // Success treats it as a non-success.
                case HttpStatusCode.NoContent:
                    {
                        Status = ResponseStatus.NoContent;
                        break;
                    }
                case HttpStatusCode.BadRequest:
                    {
                        // The status is set first, so a body that is not JSON or lacks a key
                        // still leaves the error classified.
                        Status = ResponseStatus.BadRequest;
                        try
                        {
                            // The expected body shape is
                            // {"detail":..,"type":..,"parameters":[{"property":..}]}. For example,
                            // parameters [{"property":"userId"}] produces the list ["userId"].
                            var error = JObject.Parse(Encoding.UTF8.GetString(Response.Content));
                            // The object is created before any key is read. If a key is missing or
                            // a property is not a string, the caught exception leaves a partly
                            // filled object rather than null.
                            badReqResponse = new BadRequestResponse();
                            badReqResponse.detail = error["detail"].Value<string>();
                            badReqResponse.parameters = new List<string>();
                            foreach (var parameter in error["parameters"])
                            {
                                badReqResponse.parameters.Add(parameter["property"].Value<string>());
                            }
                            // Type is read with ToString rather than Value<string>, so a
                            // non-string token is kept in its JSON text form.
                            badReqResponse.type = error["type"].ToString();
                        }
                        catch (Exception ex)
                        {
                            Tracer.DServices.Error(ex, "Failed to read the bad request body from {0}", Response.RequestUri);
                        }
                        break;
                    }                    
                case HttpStatusCode.Unauthorized:
                    {
                        // FirstOrDefault takes the first challenge value, or null when the reply
                        // has none.
                        AuthenticationFailureReason = Response.GetHeaders(HttpResponseHeader.WwwAuthenticate).FirstOrDefault();
                        Status = ResponseStatus.CredentialsError;
                        break;
                    }
                case HttpStatusCode.NotFound:
                    {
                        // A 404 reuses the failure-reason field for a fixed message but is classed
                        // as a general error, not a credentials error.
                        AuthenticationFailureReason = "Invalid End point URI";
                        Status = ResponseStatus.GeneralError;
                        break;
                    }
                // Any other code ends here, including 200 OK, which only the Created case counts
                // as success.
                default:
                    {
                        Status = ResponseStatus.GeneralError;
                        break;
                    }
            }
        }
    }
}
