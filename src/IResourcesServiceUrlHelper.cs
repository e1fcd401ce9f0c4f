/*
 * Declares URL format checking, normalization, and server-ping validation that also outputs the
 * actual URL.
 */
using Dazzle.Model;
namespace Dazzle.DeliveryServicesClient
{
    public interface IResourcesServiceUrlHelper
    {
        bool IsFormatValid(string url);
        ValidateURLStatus ValidateUrlWithServerPing(string configUrl, out string actualUrl);
        string NormalizeUrl(string configUrl);
    }
}
