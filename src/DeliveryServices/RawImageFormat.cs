/*
 * Lists five image formats, with implicit values running from zero to four.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public enum RawImageFormat
    {
        Png,
        Gif,
        Jpg,
        Bmp,
        Tiff,
    }
}
