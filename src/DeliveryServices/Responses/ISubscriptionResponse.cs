using Dazzle.Model;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// Default implementation of the ISubscriptionResponse interface
    /// </summary>
    public interface ISubscriptionResponse : IProcessedResponse
    {
        /// <summary>
        /// ResourceState and SubscriptionData reflect the server's view. They are meaningful when
        /// Conflict is None.
        /// </summary>
        ServerSubscriptionState ResourceState { get; }
        ISubscriptionData SubscriptionData { get; }
        SubscriptionConflictStatus Conflict { get; }
    }
}
