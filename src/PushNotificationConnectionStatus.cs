/*
 * Lists connection outcomes for push notifications: success, failure, or none.
 */
namespace Dazzle.DeliveryServicesClient
{
    public enum PushNotificationConnectionStatus
    {
        Success,
        Failure,
        /// <summary>
        /// Explicit 2 matches its implicit position after Failure.
        /// </summary>
        None = 2
    }
}
