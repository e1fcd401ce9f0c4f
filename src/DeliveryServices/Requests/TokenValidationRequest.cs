namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{

    #region TokenValidationRequest

    /// <summary>
    /// Request to validate a token.
    /// </summary>
    /// 
    public class TokenValidationRequest : DSWebRequest
    {
        #region Constructors

        /// <summary>
        /// Creates a new request for validating a token.
        /// </summary>
        /// <param name="docUri">URI of the token validation endpoint.</param>
        public TokenValidationRequest(System.Uri docUri) : base(docUri)
        {
        }

        #endregion

        /// <summary>
        /// Returns a simple string representation of this request.
        /// </summary>
        public override string ToString()
        {
            // Plain GET with the base defaults.
            return "Get token validation (" + Uri + ")";
        }
    }

    #endregion
}
