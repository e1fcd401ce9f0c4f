namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    ///     Represents the processed response from a Delivery Services web service
    /// </summary>
    public interface IProcessedResponse
    {
        #region Interface implementation - IIcaFile
        /// <summary>
        /// Gets the response result status
        /// </summary>
        ResponseStatus Status { get; }
        /// <summary>
        /// When true, the UI should show a generic "could not contact store" message instead of
        /// Status.
        /// </summary>
        bool ShowAsCouldNotContactStore { get; }
        /// <summary>
        /// The raw WinHttp code, kept for diagnostics alongside Status.
        /// </summary>
        int WinHttpErrorCode { get; }
        #endregion
    }
}
