using System;
using System.Linq;
using System.Net;
using System.Text;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Model;
using Xunit;

namespace Dazzle.DeliveryServicesClient.Tests
{
    /// <summary>
    /// Store documents written here go through the response classes as the web services hand them on.
    /// </summary>
    public class ContractsTests
    {
        private const string Base = "http://127.0.0.1/Store/";
        private const string R2 = "http://obrotro.com/delivery-services/2-0/resources";
        private const string S2 = "http://obrotro.com/delivery-services/2-0/subscriptions";
        private const string L1 = "http://obrotro.com/delivery-services/1-0/launch";
        private const string Position = "<{0}property key='position'><{0}value>3</{0}value></{0}property>";

        private static DSWebResponse Ok(string xml, string path, string contentType = "application/xml")
        {
            return DSWebResponse.Success(HttpStatusCode.OK, Encoding.UTF8.GetBytes(xml), contentType, new Uri(Base + path), null);
        }

        private static string V2Resources(string enumeration, params string[] resources)
        {
            return $"<resources xmlns='{R2}' xmlns:a='{S2}' enumeration='{enumeration}' a:subscriptionsstatus='enabled'>"
                + string.Concat(resources) + "</resources>";
        }

        private static string V2Resource(string id, string title, string type, string status, string extra = "")
        {
            string url = Base + "resources/v2/" + id;
            return $"<resource><id>{id}</id><link><url>{url}</url></link><title>{title}</title><resourcetype>{type}</resourcetype>"
                + $"<clienttypes><clienttype>ica30</clienttype></clienttypes><image><url>{Base}Image/{id}</url></image>"
                + $"<launchica><url>{url}/launch/ica</url></launchica><a:subscriptionactions><url>{url}/subscription</url></a:subscriptionactions>"
                + $"<a:subscriptionstatus>{status}</a:subscriptionstatus>{extra}</resource>";
        }

        private static string V1Resource(string id, string title, string type, string status, string data = "")
        {
            string url = Base + "resources/v1/" + id;
            Func<string, string, string> method = (service, target) => $"<p1:method service='{service}'><p1:url>{target}</p1:url></p1:method>";
            return $"<entry><id>{url}</id><title>{title}</title><p1:resource><p1:id>{id}</p1:id><p1:link href='{url}'/>"
                + $"<p1:title>{title}</p1:title><p1:resourcetype>{type}</p1:resourcetype><p1:clienttypes><p1:clienttype>ica30</p1:clienttype></p1:clienttypes>"
                + "<p1:images><p1:image size='32' depth='32'/></p1:images><p1:enabled>true</p1:enabled><p1:methods>"
                + method("image", Base + "Image/" + id) + method("subscription", url + "/subscription") + method("launch/ica", url + "/launch/ica")
                + $"</p1:methods><p2:subscription><p2:status>{status}</p2:status><p2:resourceId>{id}</p2:resourceId>{data}</p2:subscription></p1:resource></entry>";
        }

        private static string Launch(string status, string result)
        {
            return $"<launchresult xmlns='{L1}' status='{status}'><result>{result}</result></launchresult>";
        }

        /// <summary>
        /// The app (subscribed, at position 3) and the desktop (not subscribed) both enumerations hold.
        /// </summary>
        private static Resource[] AssertAppAndDesktop(ResourceEnumerationResponse response, string version)
        {
            Assert.Equal(ResponseStatus.Success, response.Status);
            Assert.Equal(ResourceEnumerationStatus.Full, response.EnumerationStatus);
            var resources = response.Resources.ToArray();
            Assert.Equal(new[] { "Notepad", "Office Desk" }, resources.Select(r => r.FriendlyName));
            Assert.Equal(new[] { "app1", "desk1" }, resources.Select(r => r.RID));
            Assert.All(resources, r => Assert.Equal(ClientTypes.Ica30, r.ClientTypes));
            var app = resources[0];
            var desktop = resources[1];
            Assert.Equal(ResourceType.Application, app.ResourceType);
            Assert.Equal(ResourceType.Desktop, desktop.ResourceType);
            string url = Base + "resources/" + version + "/app1";
            Assert.Equal(new Uri(url), app.ResourceUrl);
            Assert.Equal(new Uri(url + "/launch/ica"), app.IcaLaunchUrl);
            Assert.Equal(new Uri(url + "/subscription"), app.SubscriptionUrl);
            Assert.Equal<Uri>(new Uri(Base + "Image/app1"), app.BaseImageUrl);
            Assert.Equal(ServerSubscriptionState.Subscribed, app.ServerState);
            Assert.Equal(SubscriptionState.Subscribed, app.State);
            Assert.Equal(ServerSubscriptionState.Unsubscribed, desktop.ServerState);
            Assert.Equal(SubscriptionState.NotSubscribed, desktop.State);
            Assert.Equal(3, app.ServerSideDisplayOrder);
            return resources;
        }

        [Fact]
        public void V2EnumerationGivesResources()
        {
            string app = V2Resource("app1", "Notepad", "Application", "subscribed",
                $"<cancellaunch>{Base}resources/v2/app1/cancellaunch</cancellaunch>"
                + "<clmetadata><resourcekey>key1</resourcekey><leasesupported>true</leasesupported></clmetadata>"
                + "<a:subscriptiondata>" + string.Format(Position, "a:") + "</a:subscriptiondata>");
            string desktop = V2Resource("desk1", "Office Desk", "Desktop", "notsubscribed",
                $"<machinepoweroff>{Base}resources/v2/desk1/poweroff</machinepoweroff><supportsinspectconnection>false</supportsinspectconnection>");

            var resources = AssertAppAndDesktop(new ResourceEnumerationResponse(Ok(V2Resources("success", app, desktop), "resources/v2")), "v2");

            Assert.Equal(new Uri(Base + "resources/v2/app1/cancellaunch"), resources[0].LaunchCancelUrl);
            Assert.Null(resources[0].PoweroffUrl);
            Assert.True(resources[0].SupportsInspectConnection);
            Assert.Equal("key1", resources[0].ResourceKey);
            Assert.True(resources[0].LeaseSupported);
            Assert.Equal(new Uri(Base + "resources/v2/desk1/poweroff"), resources[1].PoweroffUrl);
            Assert.False(resources[1].SupportsInspectConnection);
        }

        [Fact]
        public void V1FeedGoesThroughStylesheetToResources()
        {
            string feed = "<feed xmlns='http://www.w3.org/2005/Atom' xmlns:p1='http://obrotro.com/delivery-services/1-0/resource' "
                + "xmlns:p2='http://obrotro.com/dazzleservices/1-0/subscriptions' p1:enumeration='success' p2:subscriptionStatus='enabled'>"
                + $"<id>{Base}resources/v1</id><title>Store</title>"
                + V1Resource("app1", "Notepad", "Application", "subscribed", "<p2:data>" + string.Format(Position, "p2:") + "</p2:data>")
                + V1Resource("desk1", "Office Desk", "Desktop", "notsubscribed")
                + "</feed>";

            AssertAppAndDesktop(new ResourceEnumerationResponse(Ok(feed, "resources/v1")), "v1");
        }

        [Theory]
        [InlineData("partial", "subscribed", ResourceEnumerationStatus.Partial, ResponseStatus.Success, 1)]
        [InlineData("failure", "subscribed", ResourceEnumerationStatus.Failed, ResponseStatus.GeneralError, 1)]
        [InlineData("success", "unsubscribed", ResourceEnumerationStatus.Failed, ResponseStatus.GeneralError, 0)]
        public void IncompleteEnumeration(string enumeration, string subscriptionStatus,
            ResourceEnumerationStatus expected, ResponseStatus status, int count)
        {
            var response = new ResourceEnumerationResponse(Ok(V2Resources(enumeration, V2Resource("app1", "Notepad", "Application", subscriptionStatus)), "resources/v2"));

            Assert.Equal(expected, response.EnumerationStatus);
            Assert.Equal(status, response.Status);
            Assert.Equal(count, response.Resources.Count());
        }

        [Fact]
        public void IcaLaunchResultGivesFileOrRetry()
        {
            var success = new IcaFileResponse(Ok(Launch("success", "<ica>[WFClient]\r\nVersion=2</ica>"), "resources/v2/app1/launch/ica"));
            Assert.Equal(ResponseStatus.Success, success.Status);
            Assert.Equal(IcaLaunchResponseStatus.OK, success.LaunchStatus);
            Assert.StartsWith("[WFClient]", success.IcaFile);

            var before = DateTime.Now;
            var retry = new IcaFileResponse(Ok(Launch("retry", $"<retry after='5' reason='ResourceStarting' url='{Base}resources/v2/app1/launch/ica?attempt=2'/>"), "resources/v2/app1/launch/ica"));
            Assert.Equal(IcaLaunchResponseStatus.Retry, retry.LaunchStatus);
            Assert.Equal(new Uri(Base + "resources/v2/app1/launch/ica?attempt=2"), retry.RetryUri);
            Assert.Equal("ResourceStarting", retry.RetryReason);
            Assert.InRange(retry.RetryTime, before.AddSeconds(5), DateTime.Now.AddSeconds(5));
        }

        [Theory]
        [InlineData("NotLicensed", null, ResponseStatus.NotLicensed, null)]
        [InlineData("NotLicensed", "no-connection-to-vda", ResponseStatus.NoConnectionToVda, null)]
        [InlineData("GeneralError", "Odd-Reason", ResponseStatus.GeneralError, "odd-reason")]
        public void IcaLaunchFailureMapsErrorIds(string errorId, string extendedId, ResponseStatus expected, string errorCode)
        {
            string extended = extendedId == null ? "" : $"<extendedId>{extendedId}</extendedId>";
            var response = new IcaFileResponse(Ok(Launch("failure", $"<error id='{errorId}'>{extended}</error>"), "resources/v2/app1/launch/ica"));

            Assert.Equal(IcaLaunchResponseStatus.Failed, response.LaunchStatus);
            Assert.Equal(expected, response.Status);
            Assert.Equal(errorCode, response.ErrorCode);
        }

        [Fact]
        public void RadeLaunchResultGivesFileOrError()
        {
            var success = new RadFileResponse(Ok(Launch("success", "<rade>[RADE]\r\nResource=app2</rade>"), "resources/v2/app2/launch/rade"));
            Assert.Equal(ResponseStatus.Success, success.Status);
            Assert.StartsWith("[RADE]", success.RadFile);

            var failure = new RadFileResponse(Ok(Launch("failure", "<error id='NotLicensed'/>"), "resources/v2/app2/launch/rade"));
            Assert.Equal(ResponseStatus.GeneralError, failure.Status);
            Assert.Null(failure.RadFile);
        }

        [Fact]
        public void SubscriptionResultGivesStateAndData()
        {
            string v2 = $"<subscriptionResult xmlns='{S2}'><subscriptionid>s1</subscriptionid><resourceid>app1</resourceid>"
                + "<status>subscribed</status><data>" + string.Format(Position, "") + "</data></subscriptionResult>";
            var response = new SubscriptionResponse(Ok(v2, "resources/v2/app1/subscription", "application/vnd.obrotro.subscriptionresult+xml"));

            Assert.Equal(ResponseStatus.Success, response.Status);
            Assert.Equal(ServerSubscriptionState.Subscribed, response.ResourceState);
            Assert.Equal(SubscriptionConflictStatus.None, response.Conflict);
            var item = Assert.Single(response.SubscriptionData.Items);
            Assert.Equal("position", item.Key);
            Assert.Equal(new[] { "3" }, item.Value);

            string v1 = "<subscriptionResult xmlns='http://obrotro.com/dazzleservices/1-0/subscriptions'><subscriptionId>s1</subscriptionId>"
                + "<resourceId>app1</resourceId><status>notsubscribed</status></subscriptionResult>";
            var legacy = new SubscriptionResponse(Ok(v1, "resources/v1/app1/subscription", "application/vnd.obrotro.subscriptionresult+xml"));
            Assert.Equal(ResponseStatus.Success, legacy.Status);
            Assert.Equal(ServerSubscriptionState.Unsubscribed, legacy.ResourceState);
        }

        [Theory]
        [InlineData("GeneralWorkflowConflict", SubscriptionConflictStatus.Workflow)]
        [InlineData("InvalidResourceState", SubscriptionConflictStatus.InvalidResourceState)]
        public void SubscriptionConflictGivesReason(string reason, SubscriptionConflictStatus expected)
        {
            string conflict = $"<subscriptionConflict xmlns='{S2}'><reason>{reason}</reason></subscriptionConflict>";
            var response = new SubscriptionResponse(Ok(conflict, "resources/v2/app1/subscription", "application/vnd.obrotro.subscriptionconflict+xml"));

            Assert.Equal(ResponseStatus.GeneralError, response.Status);
            Assert.Equal(ServerSubscriptionState.NotSubscribed, response.ResourceState);
            Assert.Equal(expected, response.Conflict);
        }

        [Fact]
        public void SessionListGivesSessions()
        {
            Func<string, string, string> session = (id, state) => $"<session><id>{id}</id><resourceId>desk1</resourceId><state>{state}</state>"
                + $"<launchUrl>{Base}resources/v2/desk1/launch/ica</launchUrl></session>";
            string xml = "<sessionstate xmlns='http://obrotro.com/delivery-services/1-0/sessionstate'><sessions>"
                + session("s1", "Active") + session("s2", "Disconnected") + "</sessions></sessionstate>";

            var response = new SessionEnumerationResponse(Ok(xml, "sessions"));

            Assert.Equal(ResponseStatus.Success, response.Status);
            Assert.Equal(new[] { "s1:Active", "s2:Disconnected" }, response.Sessions.Select(s => s.Id + ":" + s.State));
            Assert.All(response.Sessions, s => Assert.Equal("desk1", s.ResourceId));
            Assert.All(response.Sessions, s => Assert.Equal(Base + "resources/v2/desk1/launch/ica", s.LaunchUrl));
        }

        [Fact]
        public void TokenValidationReadsClaims()
        {
            const string ns = "http://obrotro.com/delivery-services/1-0/auth/claimsprincipal";
            const string claim = "uri:obrotro.deliveryservices.claim.";
            string xml = $"<claimsPrincipal xmlns='{ns}'><identity name='DOMAIN\\jdoe'/><claims>"
                + $"<claim type='{claim}directoryproperties' value='unknown'><properties>"
                + "<property name='displayName' value='Jane Doe'/><property name='userPrincipalName' value='jdoe@example.test'/>"
                + "<property name='emailAddress' value='jane@example.test'/></properties></claim>"
                + $"<claim type='{claim}obrotroUserClaim'><properties><property name='ctx_user' value='{{\"oid\":\"oid-1\"}}'/></properties></claim>"
                + $"<claim type='{claim}obrotroIdentitySubject' value='guid-1'/></claims></claimsPrincipal>";

            var response = new TokenValidationResponse(Ok(xml, "tokens/validate"));

            Assert.Equal(ResponseStatus.Success, response.Status);
            Assert.Equal("DOMAIN\\jdoe", response.UserName);
            Assert.Equal("Jane Doe", response.DisplayName);
            Assert.Equal("jdoe@example.test", response.UserUPN);
            Assert.Equal("jane@example.test", response.EmailAddress);
            Assert.Equal("oid-1", response.UserOid);
            Assert.Equal("guid-1", response.UserGuid);
            Assert.Null(response.UserSID);

            var nameOnly = new TokenValidationResponse(Ok($"<claimsPrincipal xmlns='{ns}'><identity name='DOMAIN\\jdoe'/></claimsPrincipal>", "tokens/validate"));
            Assert.Equal("DOMAIN\\jdoe", nameOnly.DisplayName);
        }
    }
}
