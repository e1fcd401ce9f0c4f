// Stand-in for the auth manager client's AuthManagerException: raised when a request could not be
// carried out, e.g. the server could not be reached or did not answer in time.
using System;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    public class AuthManagerException : Exception
    {
        public AuthManagerException(string message, Exception innerException)
            : base(message, innerException)
        {
        }
    }
}
