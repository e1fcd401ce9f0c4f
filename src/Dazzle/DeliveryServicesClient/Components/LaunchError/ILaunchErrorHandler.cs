namespace Dazzle.DeliveryServicesClient.Components.LaunchError
{
    /// <summary>
    /// The host's handler of launch errors, handed to a provider. Its members come with the code
    /// that calls them.
    /// </summary>
    public interface ILaunchErrorHandler
    {
    }
}
