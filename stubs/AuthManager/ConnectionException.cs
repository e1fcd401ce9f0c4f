// Stand-in for the auth manager client's ConnectionException: the connection to the auth manager
// service itself was lost. The stand-in runs in-process and has no such connection to lose, so it
// never raises it; the library only catches it.
using System;

namespace Obrotro.DeliveryServices.Clients.AuthManager
{
    public class ConnectionException : Exception
    {
    }
}
