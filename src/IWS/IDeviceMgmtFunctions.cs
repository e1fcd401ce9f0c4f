/*
 * Declares writing a device id and reading it back when one is present.
 */
namespace Dazzle.DeliveryServicesClient.IWS
{
    public interface IDeviceMgmtFunctions
    {
        string WriteToDeviceIdFile(string value);
        string fetchDeviceIdIfPresent();
    }
}
