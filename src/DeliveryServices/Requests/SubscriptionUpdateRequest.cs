using System.Collections.Generic;
using Dazzle.BaseClassLibrary.Net;
using Obrotro.DeliveryServices.DazzleResources.Contract;


namespace Dazzle.DeliveryServicesClient.DeliveryServices.Requests
{
    /// <summary>
    /// Request to update the subscriptions.
    /// </summary>
    public class SubscriptionUpdateRequest : DSWebRequest
    {
        #region Constructors

        /// <summary>
        /// Creates a new request for updating the subscriptions.
        /// </summary>
        /// <param name="subscriptionUri">URI from which to update the subscriptions.</param>
        /// <param name="updateType">Type of the update request.</param>
        /// <param name="subscriptionData">Subscription data</param>
        public SubscriptionUpdateRequest(System.Uri subscriptionUri, SubscriptionUpdateTypeDto updateType, Dazzle.Model.ISubscriptionData subscriptionData)
            : base(subscriptionUri)
        {
            // Fields are stored first because SerializeDataWithDto and ToString read them.
            _subscriptionData = subscriptionData;
            _updateType = updateType;
            Accept = new AcceptHeaderValue(ContentType.SubscriptionResult, ContentType.SubscriptionConflict);
            // Content is serialized before ContentType is set; it relies only on ContentEncoding
            // from the base defaults.
            Content = SerializeDataWithDto(_updateType, _subscriptionData, ContentEncoding);
            ContentType = ContentType.SubscriptionUpdate;
            Method = HttpMethod.POST;
        }

        private static string SerializeDataWithDto(SubscriptionUpdateTypeDto updateType, Dazzle.Model.ISubscriptionData data, System.Text.Encoding encoding)
        {
            SubscriptionUpdateDto dto = new SubscriptionUpdateDto();
            dto.UpdateType = updateType;
            dto.ClientName = System.Environment.MachineName;
            // The client address comes from a host lookup and may differ from the one
            // AddAssignedInformation finds for a given URI.
            dto.ClientAddress = HostIPAddr.GetClientIPAddress();
            if (data != null)
            {
                dto.Properties = DSSubscriptionData.ToDto(data).Properties;
            }
            else
            {
                // Null data still sends an empty property list, never a missing one.
                dto.Properties = new List<SubscriptionPropertyDto>();
            }
            return BaseClassLibrary.Xml.Serialization.XmlSerializerEx.Serialize(dto, encoding);
        }
        #endregion

        #region ToString

        /// <summary>
        /// Returns a simple string representation of this instance.
        /// </summary>
        public override string ToString()
        {
            return "SubscriptionUpdate:" + _updateType.ToString() + " (data = " + GetDataAsString() + "; URL = " + Uri + ")";
        }

        /// <summary>
        /// ToString must work when no subscription data was given.
        /// </summary>
        private string GetDataAsString()
        {
            if (_subscriptionData == null)
            {
                return "<null>";
            }
            return _subscriptionData.ToString();
        }

        #endregion

        #region Fields

        /// <summary>
        /// Workflow data used in the subscription update.
        /// </summary>
        private readonly Dazzle.Model.ISubscriptionData _subscriptionData;

        /// <summary>
        /// Type of subscription update.
        /// </summary>
        private readonly SubscriptionUpdateTypeDto _updateType;

        #endregion
    }
}
