/*
 * Plain data classes that Newtonsoft.Json maps to and from JSON. StoreInformation holds the public
 * and private GACS endpoints, a config URL, a store id, an auth flag and a nested set of request
 * headers. GacsHeaders uses header-style key names, and ClientUrl holds four service URLs. None of
 * them has behavior; keys missing from the JSON leave strings null and AuthCall false.
 */
using System.Diagnostics.CodeAnalysis;
using Shared;
using System.Windows;
using System.Security.Cryptography;
using Microsoft.Win32;
using System.Security.Principal;
using Newtonsoft.Json;

namespace Shared
{
    public class StoreInformation
    {
        /// <summary>
        /// The JSON key is "Headers", not the property name, so the attribute is required for this
        /// property to be filled.
        /// </summary>
        [JsonProperty("Headers")]
        public GacsHeaders GacsHeaders { get; set; }
        [JsonProperty("PublicGACSEndpoint")]
        public string PublicGACSEndpoint { get; set; }
        [JsonProperty("PrivateGACSEndpoint")]
        public string PrivateGACSEndpoint { get; set; }
        [JsonProperty("AuthCall")]
        public bool AuthCall { get; set; }
        [JsonProperty("ConfigUrl")]
        public string ConfigUrl { get; set; }
        [JsonProperty("StoreId")]
        public string StoreId { get; set; }
    }
    public class GacsHeaders
    {
        /// <summary>
        /// Keys contain hyphens, which C# names cannot, so each one is mapped explicitly.
        /// </summary>
        [JsonProperty("Obrotro-Client-Url")]
        public string ObrotroClientUrl { get; set; }
        [JsonProperty("Obrotro-Client-DeviceId")]
        public string ObrotroClientDeviceId { get; set; }
        [JsonProperty("Obrotro-Authdomain")]
        public string ObrotroAuthdomain { get; set; }
        [JsonProperty("Authorization")]
        public string Authorization { get; set; }
        [JsonProperty("Obrotro-TransactionId")]
        public string ObrotroTransactionId { get; set; }
        [JsonProperty("Obrotro-Client-InstallMetadata")]
        public string ObrotroClientInstallMetadata { get; set; }
    }
    public class ClientUrl
    {
        /// <summary>
        /// The lowercase property names match their JSON keys exactly; the attributes keep the
        /// mapping fixed even if a naming policy is applied.
        /// </summary>
        [JsonProperty("workspaceURL")]
        public string workspaceURL { get; set; }
        [JsonProperty("webstoreURL")]
        public string webstoreURL { get; set; }
        [JsonProperty("storefrontURL")]
        public string storefrontURL { get; set; }
        [JsonProperty("gatewayURL")]
        public string gatewayURL { get; set; }
    }
}
