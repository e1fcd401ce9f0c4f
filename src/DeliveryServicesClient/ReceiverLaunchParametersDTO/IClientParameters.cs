/*
 * Exposes read-only client values: device ID, client name, address and share-file data.
 */
namespace DeliveryServicesClient.ReceiverLaunchParametersDTO
{
    public interface IClientParameters
    {
        string DeviceId { get; }
        string ClientName { get; }
        string ClientAddress { get; }
        string ShareFileData { get; }
    }
}
