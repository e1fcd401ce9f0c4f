/*
 * Turns the reply to a device management POST into a status, the new item's id, a failure reason
 * and, for 400 replies, a parsed error description. It also defines the two JSON shapes read from
 * those replies. Classification runs in the constructor after the base constructor, and the base
 * hooks are left empty.
 */
using System;
using System.Net;
using Dazzle.Logger;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Text;
using System.Collections.Generic;
using System.Linq;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public interface IDeviceManagementResponse : IProcessedResponse
    {
        string AuthenticationFailureReason { get; set; }
        BadRequestResponse badReqResponse { get; set; }
        /// <summary>
        /// Set only from a 201 reply; it stays null for every other code.
        /// </summary>
        string Id { get; set; }
    }
    public class DeviceManagementResponse : AbstractProcessedResponse, IDeviceManagementResponse
    {
        public string Id { get; set; }
        public string AuthenticationFailureReason { get; set; }
        public BadRequestResponse badReqResponse { get; set; }
        public DeviceManagementResponse(DSWebResponse response) : base(response)
        {
            ProcessDeviceManagementResponse();
        }

        protected override void ProcessSuccessResponse()
        {
        }

        protected override void ProcessFailureResponse()
        {
        }

        /// <summary>
        /// Uses the same code-to-status mapping as the application deregistration response, and
        /// additionally reads an id from 201 replies.
        /// </summary>
        private void ProcessDeviceManagementResponse()
        {
            switch (Response.Status)
            {
                case HttpStatusCode.Created:
                    {
                        // A body such as {"id":"abc"} gives Id "abc". This case has no try block,
                        // so a body that is not JSON throws out of the constructor, and a body of
                        // null makes the .id access throw.
                        Id = JsonConvert.DeserializeObject<SuccessResponse>(Encoding.UTF8.GetString(Response.Content)).id;
                        Status = ResponseStatus.Success;
                        break;
                    }
                // 204 stays separate from Success, so no Id is read for it.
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
                            var error = JObject.Parse(Encoding.UTF8.GetString(Response.Content));
                            // Because the object is created before the keys are read, a missing
                            // key leaves it partly filled when the exception is caught.
                            badReqResponse = new BadRequestResponse();
                            badReqResponse.detail = error["detail"].Value<string>();
                            badReqResponse.parameters = new List<string>();
                            // Each entry contributes only its property value, and other fields of
                            // the entry are dropped.
                            foreach (var parameter in error["parameters"])
                            {
                                badReqResponse.parameters.Add(parameter["property"].Value<string>());
                            }
                            // ToString keeps a non-string type token in its JSON text form.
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
                        // Takes the first WWW-Authenticate value, or null when the reply carries
                        // none.
                        AuthenticationFailureReason = Response.GetHeaders(HttpResponseHeader.WwwAuthenticate).FirstOrDefault();
                        Status = ResponseStatus.CredentialsError;
                        break;
                    }
                case HttpStatusCode.NotFound:
                    {
                        // The fixed message shares the failure-reason field, but the status stays
                        // GeneralError.
                        AuthenticationFailureReason = "Invalid End point URI";
                        Status = ResponseStatus.GeneralError;
                        break;
                    }
                default:
                    {
                        // Every unlisted code ends here, including 200 OK.
                        Status = ResponseStatus.GeneralError;
                        break;
                    }
            }
        }
    }

    /// <summary>
    /// Target for the 201 body; Json.NET fills id from the JSON key id.
    /// </summary>
    public class SuccessResponse
    {
        public string id { get; set; }
    }
    /// <summary>
    /// Filled only from 400 bodies; parameters holds each entry's property name.
    /// </summary>
    public class BadRequestResponse
    {
        public string detail { get; set; }
        public string type { get; set; }
        public List<string> parameters { get; set; }
    }
}
