using System;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace Dazzle.BaseClassLibrary.Net
{
    /// <summary>
    /// The address this machine is known by to a server.
    /// </summary>
    public static class HostIPAddr
    {
        /// <summary>
        /// The local address the system would send from to reach the host of uri, or null when the
        /// host cannot be resolved or reached. Nothing is sent: connecting a UDP socket only picks
        /// the route.
        /// </summary>
        public static string GetClientIPAddress(Uri uri)
        {
            try
            {
                IPAddress server = Dns.GetHostAddresses(uri.DnsSafeHost).First();
                using (var socket = new Socket(server.AddressFamily, SocketType.Dgram, ProtocolType.Udp))
                {
                    socket.Connect(server, uri.Port);
                    return ((IPEndPoint)socket.LocalEndPoint).Address.ToString();
                }
            }
            catch (SocketException)
            {
                return null;
            }
        }

        /// <summary>
        /// The first IPv4 address of a network interface that is up, preferring one that is not
        /// the loopback; null when there is none.
        /// </summary>
        public static string GetClientIPAddress()
        {
            var addresses = NetworkInterface.GetAllNetworkInterfaces()
                .Where(i => i.OperationalStatus == OperationalStatus.Up)
                .SelectMany(i => i.GetIPProperties().UnicastAddresses)
                .Select(a => a.Address)
                .Where(a => a.AddressFamily == AddressFamily.InterNetwork)
                .OrderBy(IPAddress.IsLoopback)
                .ToList();
            return addresses.Count > 0 ? addresses[0].ToString() : null;
        }
    }
}
