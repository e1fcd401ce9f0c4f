/*
 * Runs each test against both web service flavours, built as ProviderFactory builds them. The
 * target is a LoopbackServer that records the method, body, headers and request count and answers
 * with a chosen status and body. The tests check that GET and POST results pass through unchanged.
 * A connection failure comes back as a response carrying the exception rather than being thrown. A
 * relative or ftp URI is refused before any request reaches the server.
 */
using System;
using System.Net;
using System.Text;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Obrotro.DeliveryServices.Clients.AuthManager;
using Xunit;

namespace Dazzle.DeliveryServicesClient.Tests
{
    public class WebServiceTests
    {
        /// <summary>
        /// The two web services as ProviderFactory builds them.
        /// </summary>
        private static IAuthenticatingDeliveryWebService Service(string flavour)
        {
            // "AuthMan" selects the auth manager wrapper; any other value selects the AML one.
            return flavour == "AuthMan"
                ? new AuthenticatingAuthManDeliveryWebService(new AuthManagerConnection(), new BasicAuthManDeliveryWebService())
                : new AuthenticatingAMLDeliveryWebService(new BasicAMLDeliveryWebService(null));
        }

        [Theory]
        [InlineData("AuthMan")]
        [InlineData("AML")]
        public void GetComesBackWithTheServersStatusHeadersAndBody(string flavour)
        {
            using (var server = new LoopbackServer { AnswerBody = "resources" })
            {
                // No method is set here, and the server records GET, so GET is the default.
                var request = new DSWebRequest(new Uri(server.BaseUri, "Resources/List"));

                DSWebResponse response = Service(flavour).SendAndReceive(request, false, "Store", server.BaseUri.ToString());

                Assert.Equal("GET", server.Method);
                Assert.Equal(HttpStatusCode.OK, response.Status);
                // The loopback server's answer includes this header, which shows that response
                // headers are copied through.
                Assert.Equal("from-server", response.Headers["X-Answer"]);
                Assert.Equal("resources", Encoding.UTF8.GetString(response.Content));
            }
        }

        [Theory]
        [InlineData("AuthMan")]
        [InlineData("AML")]
        public void PostSendsItsBodyAndHeadersAndGetsTheServersStatus(string flavour)
        {
            using (var server = new LoopbackServer { AnswerStatus = HttpStatusCode.Created, AnswerBody = "made" })
            {
                var request = new DSWebRequest(new Uri(server.BaseUri, "Subscriptions/Update"))
                {
                    Method = DeliveryServices.HttpMethod.POST,
                    Content = "<update/>",
                    ContentType = ContentType.SubscriptionResult
                };
                request.Headers.Add("X-Custom", "value");
                // A request built by copying another must have the same hash code as the original.
                Assert.Equal(request.GetHashCode(), new DSWebRequest(request).GetHashCode());

                DSWebResponse response = Service(flavour).SendAndReceive(request, false, "Store", server.BaseUri.ToString());

                Assert.Equal("POST", server.Method);
                Assert.Equal("<update/>", server.Body);
                Assert.Equal("value", server.Headers["X-Custom"]);
                // The Content-Type header sent is the enum value's ToString text.
                Assert.Equal(ContentType.SubscriptionResult.ToString(), server.Headers["Content-Type"]);
                Assert.Equal(HttpStatusCode.Created, response.Status);
                Assert.Equal("made", Encoding.UTF8.GetString(response.Content));
            }
        }

        [Theory]
        [InlineData("AuthMan")]
        [InlineData("AML")]
        public void ClosedPortComesBackAsAFailureResponse(string flavour)
        {
            // Nothing listens on this free port, so the connection fails. The failure must come
            // back in AmException with empty Content, not as a thrown exception.
            var closed = new Uri("http://127.0.0.1:" + LoopbackServer.FreePort() + "/");

            DSWebResponse response = Service(flavour).SendAndReceive(new DSWebRequest(new Uri(closed, "Resources/List")), false, "Store", closed.ToString());

            Assert.NotNull(response.AmException);
            Assert.Empty(response.Content);
        }

        [Theory]
        [InlineData("AuthMan")]
        [InlineData("AML")]
        public void RelativeOrFtpUriIsRefusedBeforeSending(string flavour)
        {
            using (var server = new LoopbackServer())
            {
                var service = Service(flavour);
                // The ftp URI uses the server's own port, so a request that was sent would be
                // counted. RequestCount staying 0 shows both URIs were refused before sending.
                foreach (var uri in new[] { new Uri("Resources/List", UriKind.Relative), new Uri("ftp://127.0.0.1:" + server.BaseUri.Port + "/x") })
                {
                    DSWebResponse response = service.SendAndReceive(new DSWebRequest(uri), false, "Store", server.BaseUri.ToString());

                    Assert.IsType<ArgumentException>(response.AmException);
                }
                Assert.Equal(0, server.RequestCount);
            }
        }
    }
}
