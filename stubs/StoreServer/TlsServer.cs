// Stands in for the store's HTTPS front end where the library fixes the port (CEM's mode URL on 8443):
// a small HTTPS server on the addresses a host name resolves to, with a self-signed certificate for
// that name made at run time (no key is shipped). One request per connection.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;

namespace StoreServer
{
    public partial class StoreServer
    {
        private class TlsServer
        {
            private readonly TcpListener[] _listeners;
            private readonly X509Certificate2 _certificate;
            private readonly Func<string, string, WebHeaderCollection, Answer> _route;

            public TlsServer(string hostName, int port, Func<string, string, WebHeaderCollection, Answer> route)
            {
                _route = route;
                _certificate = SelfSigned(hostName);
                _listeners = Dns.GetHostAddresses(hostName).Select(address => new TcpListener(address, port)).ToArray();
                foreach (var listener in _listeners)
                {
                    listener.Start();
                    new Thread(() => Listen(listener)) { IsBackground = true }.Start();
                }
            }

            /// <summary>
            /// The SHA-1 thumbprint of the certificate, for the clients that are to trust it.
            /// </summary>
            public string Thumbprint => _certificate.Thumbprint;

            public void Stop()
            {
                foreach (var listener in _listeners)
                {
                    listener.Stop();
                }
            }

            private void Listen(TcpListener listener)
            {
                while (true)
                {
                    TcpClient client;
                    try
                    {
                        client = listener.AcceptTcpClient();
                    }
                    catch (Exception)
                    {
                        return; // stopped
                    }
                    ThreadPool.QueueUserWorkItem(_ => Serve(client));
                }
            }

            private void Serve(TcpClient client)
            {
                try
                {
                    using (client)
                    using (var tls = new SslStream(client.GetStream()))
                    {
                        tls.AuthenticateAsServer(_certificate);
                        var reader = new StreamReader(tls, Encoding.ASCII);
                        string[] requestLine = reader.ReadLine().Split(' ');
                        var headers = new WebHeaderCollection();
                        for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                        {
                            headers.Add(line);
                        }
                        Answer answer = _route(requestLine[0], requestLine[1].Split('?')[0], headers);
                        byte[] body = answer.Body ?? new byte[0];
                        string head = "HTTP/1.1 " + answer.Status + " " + (HttpStatusCode)answer.Status + "\r\n"
                            + TokenHeader + ": tok-" + Guid.NewGuid().ToString("N") + "\r\n"
                            + (answer.ContentType == null ? "" : "Content-Type: " + answer.ContentType + "\r\n")
                            + "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
                        byte[] headBytes = Encoding.ASCII.GetBytes(head);
                        tls.Write(headBytes, 0, headBytes.Length);
                        tls.Write(body, 0, body.Length);
                    }
                }
                catch (Exception ex)
                {
                    Console.Error.WriteLine(ex.Message);
                }
            }

            /// <summary>
            /// A self-signed X.509 v3 certificate for CN=hostName with a new 2048-bit RSA key, valid
            /// from a day ago for a week, written out in DER.
            /// </summary>
            private static X509Certificate2 SelfSigned(string hostName)
            {
                var rsa = new RSACryptoServiceProvider(2048);
                RSAParameters key = rsa.ExportParameters(false);
                byte[] sha256WithRsa = Der(0x30, Oid("2A864886F70D01010B"), new byte[] { 0x05, 0x00 });
                byte[] name = Der(0x30, Der(0x31, Der(0x30, Oid("550403"), Der(0x0C, Encoding.UTF8.GetBytes(hostName)))));
                byte[] tbs = Der(0x30,
                    Der(0xA0, Integer(new byte[] { 2 })),
                    Integer(Guid.NewGuid().ToByteArray()),
                    sha256WithRsa,
                    name,
                    Der(0x30, Time(DateTime.UtcNow.AddDays(-1)), Time(DateTime.UtcNow.AddDays(7))),
                    name,
                    Der(0x30, Der(0x30, Oid("2A864886F70D010101"), new byte[] { 0x05, 0x00 }),
                        Der(0x03, new byte[] { 0 }, Der(0x30, Integer(key.Modulus), Integer(key.Exponent)))));
                byte[] signature = rsa.SignData(tbs, HashAlgorithmName.SHA256, RSASignaturePadding.Pkcs1);
                return new X509Certificate2(Der(0x30, tbs, sha256WithRsa, Der(0x03, new byte[] { 0 }, signature))).CopyWithPrivateKey(rsa);
            }

            private static byte[] Der(byte tag, params byte[][] parts)
            {
                byte[] content = parts.SelectMany(part => part).ToArray();
                byte[] length = content.Length < 0x80 ? new[] { (byte)content.Length }
                    : content.Length < 0x100 ? new byte[] { 0x81, (byte)content.Length }
                    : new byte[] { 0x82, (byte)(content.Length >> 8), (byte)content.Length };
                return new[] { tag }.Concat(length).Concat(content).ToArray();
            }

            /// <summary>
            /// A positive INTEGER from big-endian bytes.
            /// </summary>
            private static byte[] Integer(byte[] bigEndian)
            {
                return Der(0x02, bigEndian[0] >= 0x80 ? new byte[] { 0 } : new byte[0], bigEndian);
            }

            private static byte[] Oid(string hex)
            {
                return Der(0x06, Enumerable.Range(0, hex.Length / 2).Select(i => Convert.ToByte(hex.Substring(i * 2, 2), 16)).ToArray());
            }

            private static byte[] Time(DateTime utc)
            {
                return Der(0x17, Encoding.ASCII.GetBytes(utc.ToString("yyMMddHHmmss") + "Z"));
            }
        }
    }
}
