namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// The processed reply to a ping; only its status matters.
    /// </summary>
    public interface IPingResponse : IProcessedResponse
    {
    }
}
