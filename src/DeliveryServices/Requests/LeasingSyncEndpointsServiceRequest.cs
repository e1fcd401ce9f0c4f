using Dazzle.DeliveryServicesClient.DeliveryServices;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    /// <summary>
    /// Request to retrieve the endpoints for the different Delivery Services
    /// services for a Leasing Sync store.
    /// </summary>
    internal class LeasingSyncEndpointsServiceRequest : DSWebRequest
    {
        /// <summary>
        /// Each request gets a fresh transaction id, so two instances differ in that header even
        /// for the same URI.
        /// </summary>
        public LeasingSyncEndpointsServiceRequest(System.Uri leasingSyncEndpointsServiceUri) : base(leasingSyncEndpointsServiceUri)
        {
            Method = HttpMethod.GET;
            Accept = ContentType.LeasingEndpointsResponse;
            Headers.Add(Constants.ObrotroTransactionId, System.Guid.NewGuid().ToString());
        }

        #region ToString

        /// <summary>
        /// Returns a simple string representation of this request.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Get {0} uri ({1})", "LeasingSyncServiceEndpointsService", this.Uri);
        }

        #endregion
    }
}
