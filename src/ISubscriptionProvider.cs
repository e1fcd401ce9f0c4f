/*
 * Declares per-resource subscribe, unsubscribe and server display-order operations; only subscribe
 * takes and returns subscription data, and each takes a credential-UI flag.
 */
using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient
{
    public interface ISubscriptionProvider
    {
        ISubscriptionData Subscribe(IDeliveryServicesResource resource, ISubscriptionData subscriptionData, bool allowCredUi);
        void Unsubscribe(IDeliveryServicesResource resource, bool allowCredUi);
        void SetServerDisplayOrder(IDeliveryServicesResource resource, bool allowCredUi);
    }
}
