/*
 * Holds auth domain and Fqdn settings and fills an SSO message and a secondary token by reference.
 */
using Obrotro.Workspace.Client.SDK;

namespace Dazzle.DeliveryServicesClient
{
    public interface ISSOProvider
    {
        string AuthDomain { get; set; }
        string Fqdn { get; set; }
        void FillSSOInformation(ref SsoIPCMessage sfMsg, ref string secondaryToken);
    }
}
