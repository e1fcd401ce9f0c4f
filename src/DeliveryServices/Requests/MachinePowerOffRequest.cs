using System;
using Dazzle.BaseClassLibrary.Xml.Serialization;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{   /// <summary>
    /// Request to power off a machine.
    /// </summary>
    public class MachinePowerOffRequest : DSWebRequest
    {
        #region Constructors

        /// <summary>
        /// Creates a new request for powering off a machine.
        /// </summary>
        /// <param name="MachinePowerOffUrl">URI to be used.</param>
        /// <param name="configUrl">Config URL to be used as a reference URI.</param>
        /// <param name="machinePowerOffParameters">Machine power off parameters</param> 
        public MachinePowerOffRequest(System.Uri MachinePowerOffUrl, string configUrl, MachinePowerOffParametersDto machinePowerOffParameters)
            : base(MachinePowerOffUrl)
        {
            // The content type goes straight into Headers here, and the ContentType property stays
            // at its None default.
            this.Method = HttpMethod.POST;
            this.Headers.Set("Content-Type", "application/vnd.obrotro.machinepoweroffparams+xml");
            this.Content = XmlSerializerEx.Serialize(machinePowerOffParameters, ContentEncoding);
            // Throws when configUrl is null or not an absolute URI.
            this.ReferenceUri = new Uri(configUrl);
        }

        #endregion

        /// <summary>
        /// Returns a simple string representation of this request.
        /// </summary>
        public override string ToString()
        {
            return "Machine power off url(" + Uri + ")";
        }
    }
}
