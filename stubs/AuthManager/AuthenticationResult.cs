// Stand-in for the auth manager client's AuthenticationResult: the outcomes the library tells apart.
namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    public enum AuthenticationResult
    {
        Failure,
        Detected,
        Cancelled,
        UserCancelled,
        InvalidCredentials,
        Aborted
    }
}
