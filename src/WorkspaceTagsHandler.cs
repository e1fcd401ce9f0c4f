/*
 * Defines two JSON message shapes sent from CWA to ZTNA, with property names fixed by Newtonsoft
 * attributes. The second form swaps the login-success flag for an SSO-enabled flag and adds an
 * event type and a transaction id.
 */
using System.IO.Pipes;

using Dazzle.Logger;
using Obrotro.DeliveryServices.ResourcesHelpers;

namespace Dazzle.DeliveryServicesClient
{
    // CWA to ZTNA message
    internal class CwaToZtnaMsgV1
    {
        [Newtonsoft.Json.JsonProperty("storeUrl")]
        internal string StoreUrl { get; set; }

        [Newtonsoft.Json.JsonProperty("isCwaLoginSuccess")]
        internal bool IsCwaLoginSuccess { get; set; }
    }

    internal class CwaToZtnaMsgV2
    {
        [Newtonsoft.Json.JsonProperty("storeUrl")]
        internal string StoreUrl { get; set; }

        [Newtonsoft.Json.JsonProperty("isCwaZtnaSsoEnabled")]
        internal bool IsCwaZtnaSsoEnabled { get; set; }

        [Newtonsoft.Json.JsonProperty("eventType")]
        internal CwaEventType EventType { get; set; }

        [Newtonsoft.Json.JsonProperty("transactionId")]
        internal string TransactionId { get; set; }
    }
}
