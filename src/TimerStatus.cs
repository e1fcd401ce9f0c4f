/*
 * Defines timer states (running, exception, not configured) with fixed values zero through two.
 */
using Dazzle.Logger;
namespace Dazzle.DeliveryServicesClient
{
    public enum TimerStatus
    {
        TimerRunning = 0,
        TimerException = 1,
        TimerNotConfigured = 2,
    }
}
