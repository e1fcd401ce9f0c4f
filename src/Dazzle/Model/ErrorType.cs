/*
 * Names the store's reason that a launch or session activation failed. CommsError carries it in
 * ErrorType so that the host can show a precise message.
 */
namespace Dazzle.Model
{
    /// <summary>
    /// The failure a CommsError reports, so that the host can show a precise message.
    /// </summary>
    public enum ErrorType
    {
        /// <summary>
        /// The values have no explicit numbers, so each takes its position counting from zero.
        /// Inserting a value shifts the number of every value after it.
        /// </summary>
        RuntimeAuthorizationFailure,
        SessionActivationFailureAppRemoved,
        SessionActivationFailureNoSessionExists,
        SessionActivationFailureSessionLimitReached,
        SessionActivationFailureNotLicensed,
        SessionActivationFailureConnectionErrorVDAConnection,
        SessionActivationFailureConnectionErrorVDAMaintenanceMode,
        SessionActivationFailureDesktopServiceUnavailable,
        SessionActivationFailureDesktopRequestTimeout,
        SessionActivationFailureDesktopResourceDisabled,
        SessionActivationFailureDesktopResourceNotFound,
        SessionActivationFailureNoConnectionToVda,
        SessionActivationFailurePrepareResultFailed,
        SessionActivationFailurePrepareResultOverload,
        SessionActivationFailurePrepareResultCredsNotSupported,
        SessionActivationFailureDesktopProtocolMismatch,
        /// <summary>
        /// These four values split instance-limit failures by scope: total, per user, per machine
        /// and per entitlement.
        /// </summary>
        MaxTotalInstancesExceeded,
        MaxPerUserInstancesExceeded,
        MaxPerMachineInstancesExceeded,
        MaxPerEntitlementInstancesExceeded,
        SessionActivationFailureAppProtectedDesktopUnavailable,
        SessionActivationFailureResourceDisabled,
        SessionActivationFailureVDAPowerOnFailed,
        SessionActivationFailureRetryLimitExceeded,
        SessionActivationFailureNoSessionToReconnect,
        SessionActivationFailureNetworkConnectionError
    }
}
