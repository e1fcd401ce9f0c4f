/*
 * Declares two property-bag structs: internal ShareFile URL and SSO fields, and public auth-domain
 * and CEM FQDN values.
 */
namespace Dazzle.DeliveryServicesClient
{
    internal struct ShareFileData
    {
        public string m_Url { get; set; }
        public string m_ssoData { get; set; }
        public string m_ssoAddressUrl { get; set; }
    }

    public struct CemData
    {
        public string AuthDomain { get; set; }
        public string CemFqdn { get; set; }
    }
}
