/*
 * Declares one read-write string slot for a secondary token.
 */
namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public interface ISecondaryTokenStore
    {
        string SecondaryTokenForCLSync { get; set; }
    }
}
