/*
 * Interprets the reply to a subscription request. Only 200 and 202 count as success, and a success
 * with an empty body leaves every property at its default. A body with the subscription-conflict
 * content type is read as a conflict DTO that forces NotSubscribed and GeneralError, and any other
 * body is read as a result DTO; both pass through DeliveryServicesV1Handler first. Any parse error
 * is logged and sets GeneralError.
 */
using System;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using Obrotro.DeliveryServices.DazzleResources.Contract;
using Dazzle.BaseClassLibrary.Collections.Generic;
using Dazzle.BaseClassLibrary.Xml.Serialization;
using Dazzle.Model;
using Dazzle.Logger;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class SubscriptionResponse : AbstractProcessedResponse, ISubscriptionResponse
    {
        /// <summary>
        /// These keep their default values, with SubscriptionData null, when the body is empty or
        /// parsing fails before they are set.
        /// </summary>
        public ServerSubscriptionState ResourceState { get; private set; }
        public ISubscriptionData SubscriptionData { get; private set; }
        public SubscriptionConflictStatus Conflict { get; private set; }

        public SubscriptionResponse(DSWebResponse response)
            : base(response)
        {
        }

        /// <summary>
        /// For example, 201 Created or 204 No Content return false here even though they are 2xx
        /// codes.
        /// </summary>
        protected override bool IsSuccessfulResponse()
        {
            return Response.Status == HttpStatusCode.OK || Response.Status == HttpStatusCode.Accepted;
        }

        protected override void ProcessFailureResponse()
        {
            Tracer.DServices.Error("Subscription request failed with HTTP code {0}, mime type {1}, from service at {2}", Response.Status, Response.ContentType, Response.RequestUri);
        }

        protected override void ProcessSuccessResponse()
        {
            try
            {
                // An empty body is still a success: Status is not changed and no state is read.
                if (Response.Content.Length == 0)
                {
                    return;
                }

                if (Response.ContentType == ContentType.SubscriptionConflict)
                {
                    DeserialzeConflictDtoAndSetData();
                }
                else
                {
                    DeserialzeDtoAndSetData();
                }
            }
            catch (Exception exception)
            {
                Tracer.DServices.Error(exception, "Error while parsing subscription response.");
                SetErrorStatus();
            }
        }

        private void DeserialzeDtoAndSetData()
        {
            var subscriptionResultDto = Deserialize<SubscriptionResultDto>(DeliveryServicesV1Handler.ConvertLegacySubscriptionResponseifNecessary(Response.Content, Response.RequestUri));
            // The single-argument FromDto applies no workflow rule, so PreparationNeeded never
            // comes from here; a status missing from its table throws and ends in GeneralError via
            // the catch.
            ResourceState = ServerSubscriptionStateConverter.FromDto(subscriptionResultDto.Status);
            SubscriptionData = DSSubscriptionData.FromDto(subscriptionResultDto.Properties);
            Conflict = SubscriptionConflictStatus.None;
            Trace(SubscriptionData);
        }

        private void DeserialzeConflictDtoAndSetData()
        {
            var subscriptionConflictDto = Deserialize<SubscriptionConflictDto>(DeliveryServicesV1Handler.ConvertLegacySubscriptionResponseifNecessary(Response.Content, Response.RequestUri));
            // A conflict forces NotSubscribed and GeneralError even though the HTTP status was 200
            // or 202.
            ResourceState = ServerSubscriptionState.NotSubscribed;
            SubscriptionData = DSSubscriptionData.FromDto(subscriptionConflictDto.Properties);
            Conflict = ParseConflictReason(subscriptionConflictDto.Reason);
            Status = ResponseStatus.GeneralError;
            Trace(SubscriptionData);
        }

        /// <summary>
        /// Turning a null result into SerializationException lets the caller's catch handle it like
        /// any other parse failure.
        /// </summary>
        private static T Deserialize<T>(byte[] responseContent)
        {
            var deserializedObject = XmlSerializerEx.Deserialize<T>(responseContent);
            if (deserializedObject != null)
            {
                return deserializedObject;
            }
            throw new SerializationException(typeof(T) + " was deserialized to a null object");
        }

        private void SetErrorStatus()
        {
            Status = ResponseStatus.GeneralError;
        }

        /// <summary>
        /// The comparison is ordinal and case-sensitive: "GeneralWorkflowConflict" gives Workflow,
        /// while null, "generalworkflowconflict" or any other text gives InvalidResourceState.
        /// </summary>
        private static SubscriptionConflictStatus ParseConflictReason(string? reason)
        {
            if (reason == "GeneralWorkflowConflict" ||
                reason == "MissingSubscriptionReasonAnswer")
            {
                return SubscriptionConflictStatus.Workflow;
            }

            return SubscriptionConflictStatus.InvalidResourceState;
        }

        private static void Trace(ISubscriptionData subscriptionData)
        {
            // Items must be non-null, and nothing is traced when there are none. Each item becomes
            // its key, "=", and its values joined with ", ", and the items are joined with "; ".
            if (subscriptionData.Items!.Any())
            {
                var items = subscriptionData.Items!.Select(item => item.Key + "=" + item.Value!.StringJoin(", "));
                Tracer.DServices.Trace("Got subscription properties: " + items.StringJoin("; "));
            }
        }
    }
}
