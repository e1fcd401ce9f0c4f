namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{

    #region SingleResourceRequest

    /// <summary>
    /// Request to retrieve a single resource node from the store.
    /// </summary>
    public class SingleResourceRequest : DSWebRequest
    {
        #region Constructors

        /// <summary>
        /// Creates a new single resource request.
        /// </summary>
        /// <param name="resourceUri">URI of the resource node.</param>
        public SingleResourceRequest(System.Uri resourceUri) : base(resourceUri)
        {
        }

        #endregion

        #region ToString

        /// <summary>
        /// Returns a string representation of this instance.
        /// </summary>
        public override string ToString()
        {
            // Plain GET on the resource node URI.
            return "Get single resource (" + Uri + ")";
        }

        #endregion
    }

    #endregion
}
