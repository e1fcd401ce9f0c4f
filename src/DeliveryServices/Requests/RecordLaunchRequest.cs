using System;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;
namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    public class RecordLaunchRequest : DSWebRequest
    {
        #region Constructors

        /// <summary>
        /// Constructor to record launch in WSP
        /// </summary>
        /// <param name="RecordLaunchUrl"></param>
        public RecordLaunchRequest(Uri RecordLaunchUrl) : base(RecordLaunchUrl)
        {
            this.Method = HttpMethod.POST;

            // The scheme check ignores case, so HTTPS and https both give "Yes".
            bool isHttpsChannel = RecordLaunchUrl.Scheme.Equals("https", StringComparison.OrdinalIgnoreCase);
            this.Headers.Set("X-Obrotro-IsUsingHTTPS", (isHttpsChannel ? @"Yes" : @"No"));
        }

        #endregion

        /// <summary>
        /// Returns a simple string representation of this request.
        /// </summary>
        public override string ToString()
        {
            return "Record launch url(" + Uri + ")";
        }
    }
}
