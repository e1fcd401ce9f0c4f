using System;
using Dazzle.DeliveryServicesClient.DeliveryServices;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    /// <summary>
    /// Request to retrieve the endpoints for the different Delivery Services
    /// services for a Leasing store.
    /// </summary>
    public class LeasingEndpointsServiceRequest : DSWebRequest
    {
        #region Constructors

        /// <summary>
        /// Creates a new request for retrieving the WSP endpoints for a Leasing store.
        /// </summary>
        /// <param name="LeasingEndpointsServiceUri">URI of the leasing endpoints service.</param>
        public LeasingEndpointsServiceRequest(Uri LeasingEndpointsServiceUri)
            : base(LeasingEndpointsServiceUri)
        {
            // Same headers as the sync variant: GET, the leasing endpoints Accept type, and a
            // fresh transaction id for each instance.
            Method = HttpMethod.GET;
            Accept = ContentType.LeasingEndpointsResponse;
            Headers.Add(Constants.ObrotroTransactionId, Guid.NewGuid().ToString());
        }

        #endregion

        #region ToString

        /// <summary>
        /// Returns a simple string representation of this request.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Get {0} uri ({1})", "LeasingServiceEndpointsService", Uri);
        }

        #endregion
    }
}
