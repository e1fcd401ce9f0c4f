namespace Dazzle.Model
{
    /// <summary>
    /// The kind of resource in the model. Delivery Services code uses
    /// Dazzle.DeliveryServicesClient.ResourceType, which has the same values.
    /// </summary>
    public enum ResourceType
    {
        None = 0,
        Application,
        Desktop,
        Document
    }
}
