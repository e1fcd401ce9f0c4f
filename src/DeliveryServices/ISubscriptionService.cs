/*
 * Declares add, delete and update operations on a subscription; each sends subscription data to a
 * subscription URI with a credential-UI flag and a display name, and returns a subscription
 * response.
 */
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public interface ISubscriptionService
    {
        ISubscriptionResponse AddSubscription(bool allowCredUi, string displayName, System.Uri subscriptionUri, ISubscriptionData subscriptionData);
        ISubscriptionResponse DeleteSubscription(bool allowCredUi, string displayName, System.Uri subscriptionUri, ISubscriptionData subscriptionData);
        ISubscriptionResponse UpdateSubscriptionData(bool allowCredUi, string displayName, System.Uri subscriptionUri, ISubscriptionData subscriptionData);
    }
}
