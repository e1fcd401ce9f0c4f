/*
 * Requests a store's resource list using only the base defaults.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    public class ResourceEnumerationRequest : DSWebRequest
    {
        #region Constructors

        /// <summary>
        /// Nothing is changed after the base constructor, so this is a GET with no body, an Accept
        /// of anything and redirects not followed.
        /// </summary>
        public ResourceEnumerationRequest(System.Uri resourcesUri) : base(resourcesUri)
        {
        }

        #endregion

        #region ToString

        /// <summary>
        /// Returns a simple string representation of this instance.
        /// </summary>
        public override string ToString()
        {
            return "Enumerate resources (" + Uri + ")";
        }

        #endregion
    }
}
