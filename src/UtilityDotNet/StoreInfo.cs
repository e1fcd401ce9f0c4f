namespace UtilityDotNet
{
    /// <summary>
    /// The values of one store account that its GACS settings requests are made from. All are
    /// null for a store the library keeps no account of.
    /// </summary>
    public class StoreInfo
    {
        public string serviceRecordId { get; set; }
        public string StoreId { get; set; }
        public string configUrl { get; set; }
        public string authDomain { get; set; }
        public string PublicGACSEndpoint { get; set; }
        public string PrivateGACSEndpoint { get; set; }

        /// <summary>
        /// "True" or "False": whether the store's GACS settings need the user signed in.
        /// </summary>
        public string requiresClientAuthentication { get; set; }
    }
}
