using Obrotro.DeliveryServices.Clients.AuthManager;

namespace Dazzle.Model.Authentication
{
    /// <summary>
    /// Hands out connections to the auth manager service.
    /// </summary>
    public static class AuthManager
    {
        /// <summary>
        /// Opens a new connection; the caller disposes it.
        /// </summary>
        public static IAuthManagerConnection CreateConnection()
        {
            return new AuthManagerConnection();
        }
    }
}
