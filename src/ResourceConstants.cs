/*
 * Holds one shared constant, the lowercase tag for record-launch URLs.
 */
namespace Dazzle.DeliveryServicesClient
{
    public static class ResourceConstants
    {
        public const string RecordLaunchUrlTag = "recordlaunch";
    }
}
