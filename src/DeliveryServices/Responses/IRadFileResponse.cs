namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// Default implementation of the IRadFile interface. Represents the response from
    /// a Delivery Services web service for a request for a Rad file document
    /// </summary>
    public interface IRadFileResponse : IProcessedResponse
    {
        #region Interface implementation - IIcaFile

        /// <summary>
        /// Gets the Rad file contents
        /// </summary>
        string RadFile { get; }

        #endregion

    }
}
