using Dazzle.BaseClassLibrary.Xml.Serialization;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionParameters;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    public class SessionEnumerationRequest : DSWebRequest
    {
        #region Constructors

        /// <summary>
        /// Creates a new request for enumerating sessions.
        /// </summary>
        /// <param name="sessionsUri">URI from which to enumerate sessions.</param>
        /// <param name="sessionParameters">Session parameters.</param>
        public SessionEnumerationRequest(System.Uri sessionsUri, SessionParametersDto sessionParameters) : base(sessionsUri)
        {
            // Session parameters go in a POST body serialized with the base UTF-8 encoding.
            Method = HttpMethod.POST;
            ContentType = ContentType.SessionParams;
            Content = XmlSerializerEx.Serialize(sessionParameters, ContentEncoding);
        }

        #endregion

        #region ToString

        /// <summary>
        /// Returns a simple string representation of this instance.
        /// </summary>
        public override string ToString()
        {
            return "Enumerate sessions (" + Uri + ")";
        }

        #endregion
    }
}
