using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    ///     Default implementation of the IIcaFile interface. Represents the response from
    ///     a Delivery Services web service for a request for an Ica file document
    /// </summary>
    public interface IIcaFileResponse : IProcessedResponse
    {
        #region Interface implementation - IIcaFile

        /// <summary>
        ///     Gets the status of the launch request
        /// </summary>
        IcaLaunchResponseStatus LaunchStatus { get; }

        /// <summary>
        ///     Gets the Ica file contents
        /// </summary>
        string IcaFile { get; }

        /// <summary>
        /// RetryTime, RetryUri and RetryReason are meaningful only when LaunchStatus is Retry.
        /// </summary>
        System.DateTime RetryTime { get; }
        System.Uri RetryUri { get; }
        string RetryReason { get; }
        #endregion
    }
}
