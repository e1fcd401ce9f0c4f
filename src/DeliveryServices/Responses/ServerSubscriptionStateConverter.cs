/*
 * Converts subscription status DTOs into ServerSubscriptionState through a fixed table. It lifts
 * any not-subscribed state to PreparationNeeded when the workflow value is exactly Interactive.
 * The single-argument FromDto uses the table alone; the two-argument form also handles a missing
 * DTO and applies the workflow rule.
 */
using System.Collections.Generic;
using Obrotro.DeliveryServices.DazzleResources.Contract;
using Dazzle.Model;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public static class ServerSubscriptionStateConverter
    {
        /// <summary>
        /// A DTO value not in the table throws KeyNotFoundException.
        /// </summary>
        public static ServerSubscriptionState FromDto(SubscriptionStatusDto status)
        {
            return stateMap[status];
        }

        public static ServerSubscriptionState FromDto(SubscriptionStatusDto? dto, WorkflowTypes workflowTypes)
        {
            // A missing DTO counts as NotSubscribed; a DTO NotSubscribed maps to Unsubscribed.
            var serverState = dto.HasValue ? stateMap[dto.Value] : ServerSubscriptionState.NotSubscribed;
            return FromStateAndWorkflowFlags(serverState, workflowTypes);
        }

        /// <summary>
        /// For example, Unsubscribed with Interactive gives PreparationNeeded, Subscribed with
        /// Interactive stays Subscribed, and Unsubscribed with any other workflow value stays
        /// Unsubscribed.
        /// </summary>
        public static ServerSubscriptionState FromStateAndWorkflowFlags(ServerSubscriptionState resourceState, WorkflowTypes workflowTypes)
        {
            if (IsNotSubscribed(resourceState) && HasWFSButNotWFIWorkflow(workflowTypes))
            {
                return ServerSubscriptionState.PreparationNeeded;
            }

            return resourceState;
        }

        private static bool HasWFSButNotWFIWorkflow(WorkflowTypes workflowTypes)
        {
            // This is exact equality, so a value that combines Interactive with other bits does
            // not match.
            return workflowTypes == WorkflowTypes.Interactive;
        }

        private static bool IsNotSubscribed(ServerSubscriptionState resourceState)
        {
            // Unknown, NotSubscribed and Unsubscribed all count as not subscribed for the workflow
            // rule.
            return resourceState == ServerSubscriptionState.Unknown || resourceState == ServerSubscriptionState.NotSubscribed
                || resourceState == ServerSubscriptionState.Unsubscribed;
        }
        /// <summary>
        /// The table never yields NotSubscribed or PreparationNeeded; those come only from a
        /// missing DTO or the workflow rule.
        /// </summary>
        private static readonly Dictionary<SubscriptionStatusDto, ServerSubscriptionState> stateMap =
            new Dictionary<SubscriptionStatusDto, ServerSubscriptionState>
                {
                    { SubscriptionStatusDto.Unknown, ServerSubscriptionState.Unknown},
                    { SubscriptionStatusDto.NotSubscribed, ServerSubscriptionState.Unsubscribed},
                    { SubscriptionStatusDto.Subscribed, ServerSubscriptionState.Subscribed},
                    { SubscriptionStatusDto.Subscribing, ServerSubscriptionState.Subscribing},
                    { SubscriptionStatusDto.Unsubscribing, ServerSubscriptionState.Unsubscribing},
                    { SubscriptionStatusDto.NotSubscribableOnDevice, ServerSubscriptionState.NotSubscribableOnDevice},
                    { SubscriptionStatusDto.RequiresForcedUnsubscribe, ServerSubscriptionState.RequiresForcedUnsubscribe},
                };
    }
}
