namespace Dazzle.Model
{
    /// <summary>
    /// The kind of resource in the model. Only the alias in IDeliveryServicesResource.cs names it,
    /// and there the namespace's own Dazzle.DeliveryServicesClient.ResourceType wins, so it needs
    /// no values.
    /// </summary>
    public enum ResourceType
    {
    }
}
