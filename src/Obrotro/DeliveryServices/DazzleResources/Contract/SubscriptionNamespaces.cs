namespace Obrotro.DeliveryServices.DazzleResources.Contract
{
    /// <summary>
    /// XML namespace of the version-2 subscription documents, the one DeliveryServicesV1Handler's
    /// stylesheets write.
    /// </summary>
    internal static class SubscriptionNamespaces
    {
        public const string Subscriptions = "http://obrotro.com/delivery-services/2-0/subscriptions";
    }
}
