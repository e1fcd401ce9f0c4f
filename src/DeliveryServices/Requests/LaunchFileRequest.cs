using Dazzle.BaseClassLibrary.Xml.Serialization;
using DeliveryServicesClient.ReceiverLaunchParametersDTO;
using Dazzle.BaseClassLibrary.Net;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    /// <summary>
    /// Request to retrieve and ICA or RDP file for a published resource.
    /// </summary>
    public class LaunchFileRequest : DSWebRequest
    {
        #region Constructors

        /// <summary>
        /// Creates a new request.
        /// </summary>
        /// <param name="launchUri">Launch URI.</param>
        /// <param name="launchParameters">Launch parameters.</param>
        public LaunchFileRequest(System.Uri launchUri, ReceiverLaunchParametersDto launchParameters, string transactionId = "")
            : base(launchUri)
        {
            // A POST carrying the launch parameters serialized as XML in the body.
            this.Method = HttpMethod.POST;
            this.ContentType = ContentType.LaunchParams;
            // The transaction id header is added even when empty, its default.
            this.Headers.Add(HttpConstant.transactionId, transactionId);
            // Must run after the base constructor, which sets ContentEncoding to BOM-free UTF-8
            // used here.
            Content = XmlSerializerEx.Serialize(launchParameters, ContentEncoding);
        }

        #endregion

        #region ToString

        /// <summary>
        /// Returns a simple string representation of this instance.
        /// </summary>
        public override string ToString()
        {
            return "Launch (" + Uri + ")";
        }

        #endregion
    }
}
