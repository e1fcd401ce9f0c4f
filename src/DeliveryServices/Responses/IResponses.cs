namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// Enumeration of response status as a consequence of a request to a Delivery Services web service
    /// </summary>
    public enum ResponseStatus
    {
        // Request was successful.
        Success,

        // User cancelled via the Credential UI.
        UserCancelled,

        /// <summary>
        /// A catch-all status code - no detailed information available
        /// </summary>
        GeneralError,

        /// <summary>
        /// A 401, 403 or other credentials related error code
        /// </summary>
        CredentialsError,

        /// <summary>
        /// A generic 500 error occurred - blame IIS
        /// </summary>
        CertificateError,

        // No Content (204) resource not available.
        NoContent,

        // Bad Request is used when WebStation returns a 400 but there is
        // no Prepare RESULT tag within the HTTP content.
        BadRequest,

        // 4xx and 5xx HTTP errors which contain the xml tahs for AppRemoved Error
        AppRemoved,
        /// <summary>
        /// The status codes from here on map specific server launch errors so that the UI can show
        /// a precise message.
        /// </summary>
        UnavailableDesktop,
        SessionLimitExceeded,
        NotLicensed,
        CouldNotConnectToWorkstation,
        WorkstationInMaintenance,
        AuthDomainChanged,
        ServiceUnavailable,
        // 4xx and 5xx HTTP errors which contain the xml PREPARERESULT tags
        RequestTimeout,
        ResourceDisabled,
        ResourceNotFound,
        UnavailableAppProtectedDesktop,
        NoConnectionToVda,
        PrepareResultFailed,
        PrepareResultOverload,
        PrepareResultCredsNotSupported,
        ProtocolMismatch,
        MaxTotalInstancesExceeded,
        MaxPerUserInstancesExceeded,
        MaxPerMachineInstancesExceeded,
        MaxPerEntitlementInstancesExceeded,
        ApplicationDisabled,
        SpinUpFailed,
        /// <summary>
        /// A 500 response whose body has no PREPARERESULT tag.
        /// </summary>
        GeneralFail,    // received 500, but the contents don't have PREPARERESULT tag. Likely a .lic file issue.
        NoSessionToReconnect,

        // indicate no connection to VDC.
        NetworkError,
    }

    /// <summary>
    /// Partial means some resources were enumerated, so the caller should not treat the list as
    /// complete.
    /// </summary>
    public enum ResourceEnumerationStatus
    {
        Full,
        Partial,
        Failed
    }

    /// <summary>
    ///     Provides details about the type the response
    /// </summary>
    public enum IcaLaunchResponseStatus
    {
        /// <summary>
        ///     There is an ICA file available
        /// </summary>
        OK,

        /// <summary>
        ///     The caller should try to launch the resource again at some point in the future
        /// </summary>
        Retry,

        /// <summary>
        ///     There has been a failure in launching the resource
        /// </summary>
        Failed,
    }

    /// <summary>
    ///     Response provides the status regards the conflict resolution attempt
    /// </summary>
    public enum SubscriptionConflictStatus
    {
        /// <summary>
        ///     There was no conflict resolution attempt
        /// </summary>
        None,

        /// <summary>
        ///     The subscription was not processed because the current resource state on the client
        ///     is not in a valid state to be subscribed/unsubscribed
        /// </summary>
        InvalidResourceState,

        /// <summary>
        ///     The subscription was not processed because the information required was not available and
        ///     was received in workflow
        /// </summary>
        Workflow
    }
}
