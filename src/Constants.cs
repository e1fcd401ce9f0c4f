namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// Constants used by DS clients. Please share only limited number of constants. Most constants must be in app specific class.
    /// </summary>
    public static class Constants
    {
        #region Constants
        /// <summary>
        /// Url pattern for SSO in ZTNA server
        /// </summary>
        public const string ZTNAServiceSSOUrlPattern = "{0}/cgi/login";

        /// <summary>
        /// Url pattern of the SSO address
        /// </summary>
        public const string SSOAddressUrlPattern = "https://{0}:8443/Obrotro/Workspace/v1/Mode";

        /// <summary>
        /// Athena Auth domain pattern which is passed to receiver cookies API to fetch cookies for the Auth domain
        /// </summary>
        public const string AuthDomainHeaderPattern = "X-Obrotro-Athena-Auth-Domain:{0}";

        /// <summary>
        /// GACS Auth domain pattern which is passed to receiver GetCookies headers to fetch cookies for the Auth domain
        /// </summary>
        public const string AuthDomainHeaderPatternForGacs = "Obrotro-AuthDomain:{0}";
        /// <summary>
        /// Header name alone, to be paired with the colon-joined pattern above.
        /// </summary>
        public const string AuthDomainHeaderNameForGacs = "Obrotro-AuthDomain";

        /// <summary>
        /// Not available string to return when a secondary token not found
        /// </summary>
        public const string DSAuthNotAvailable = "DSAuth Token is not available at this time";

        /// <summary>
        /// Server info url pattern in OpenCC
        /// </summary>
        public const string ServerInfoUriPattern = "https://{0}/zdm/cxf/public/getserverinfo";
        /// <summary>
        /// AuthDomain XPath 
        /// </summary>
        public const string AuthDomainXPath = "/result/result/serverInfo/clientPropertiesList/clientProperty//label[text() = 'athena.auth.domain']/following-sibling::value";

        /// <summary>
        /// The resource-id for the Obrotro Browser app.
        /// </summary>
        public const string ObrotroBrowserResourceID = "00000000-0000-0000-0000-9.Workspace.Browser";

        /// <summary>
        /// Secondary Token Prefix.
        /// </summary>
        public const string SecondaryTokenPrefix = "ObrotroAuth ";

        /// <summary>
        /// Session details HTTP header.
        /// </summary>
        public const string SessionDetailsHeader = "X-Obrotro-Session-Details";

        /// <summary>
        /// User ID.
        /// </summary>
        public const string UserId = "userId";

        /// <summary>
        /// Device ID.
        /// </summary>
        public const string DeviceId = "deviceId";

        /// <summary>
        /// Device Name.
        /// </summary>
        public const string DeviceName = "deviceName";

        /// <summary>
        /// Device IP.
        /// </summary>
        public const string DeviceIp = "deviceIp";

        /// <summary>
        /// Custom HTTP Header for asking translation from Store. Value = "yes" means store will be asked to return translated instead of marshalled objects.
        /// </summary>
        public const string RequireTranslate = "Require-Translate";

        /// <summary>
        /// Custom HTTP Header for Exchanging protocol between client and Store.
        /// </summary>
        public const string TransferProtocol = "Transfer-Protocol";
        /// <summary>
        /// Value sent with the TransferProtocol header.
        /// </summary>
        public const string Cginfra = "cginfra";

        /// <summary>
        /// Obrotro Client Url HTTP Header.
        /// </summary>
        public const string ObrotroClientUrl = "Obrotro-Client-Url";

        /// <summary>
        /// Obrotro TransactionId Http header
        /// </summary>
        public const string ObrotroTransactionId = "Obrotro-TransactionId";

        /// <summary>
        /// Obrotro Client Deviceid Http header
        /// </summary>
        public const string ObrotroClientDeviceId = "Obrotro-Client-DeviceId";

        /// <summary>
        /// Obrotro Client Time stamp http header
        /// </summary>
        public const string ObrotroClientTimestamp = "Obrotro-Client-Timestamp";

        /// <summary>
        /// Obrotro Client InstallMetadata Http header
        /// </summary>
        public const string ObrotroClientInstallMetadata = "Obrotro-Client-InstallMetadata";

        /// <summary>
        /// Obrotro Receiver Storage Folder
        /// </summary>
        public const string ObrotroReceiverStorageFolder = @"Obrotro\Receiver\Storage";

        /// <summary>
        /// These fragments are concatenated elsewhere, so their slashes and separators are part of
        /// the format and must be kept exactly.
        /// </summary>
        public const string DiscoveryFileExtension = ".json";
        public const string Public = "public";
        public const string Private = "private";
        public const string Http = "http://";
        public const string Https = "https://";
        public const string Obrotro = "/Obrotro/";
        public const char ForwardSlash = '/';
        public const char Hyphen = '-';
        public const string DiscoveryDocument = "DiscoveryDocument";
        public const string GacsSettingsFileName = "config_from_admin.json";
        public const string ServiceRecordId = "serviceRecordId";
        /// <summary>
        /// GACS Client Handle
        /// </summary>
        public const string GacsClientHandle = "gacsClientHandle";

        /// <summary>
        /// GACS Client Handle for a credential key associated with a store 
        /// </summary>
        public const string GacsClientHandleForStore = "gacsClientHandleForStore";

        /// <summary>
        /// GACS Client Handle for a credential key associated with user entered credentials (UI)
        /// </summary>
        public const string GacsClientHandleForUserInput = "gacsClientHandleForUserInput";

        /// <summary>
        /// Name of the id field for GACS Client Handle
        /// </summary>
        public const string GacsClientHandleId = "id";
        #endregion
    }
}
