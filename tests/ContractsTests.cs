/*
 * Builds store XML documents as strings, wraps each in a successful DSWebResponse through Ok, and
 * hands it to a response class's constructor, so no server or network takes part. V2Resources and
 * V2Resource put together a version 2 resource enumeration, and Launch puts together a launch
 * result. The tests then check what the response classes read from these documents: status
 * mappings, subscription states, URLs and error codes. Each test builds its own documents, and no
 * state is shared between tests.
 */
using System;
using System.Linq;
using System.Net;
using System.Text;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.DeliveryServicesClient.DeliveryServices.Uris;
using Dazzle.Model;
using Xunit;

namespace Dazzle.DeliveryServicesClient.Tests
{
    /// <summary>
    /// Store documents written here go through the response classes as the web services hand them on.
    /// </summary>
    public class ContractsTests
    {
        /// <summary>
        /// Every URL in the documents starts here, and Ok also gives Base + path as the response
        /// URI, so the URLs inside a document and the URI it came from agree.
        /// </summary>
        private const string Base = "http://127.0.0.1/Store/";
        private const string ResourcesNamespace = "http://obrotro.com/delivery-services/2-0/resources";
        private const string SubscriptionsNamespace = "http://obrotro.com/delivery-services/2-0/subscriptions";
        private const string LaunchNamespace = "http://obrotro.com/delivery-services/1-0/launch";

        /// <summary>
        /// The XML is always sent as UTF-8 bytes with status 200. Only the content type changes,
        /// and the subscription tests use that to choose a version 1 result or a conflict document.
        /// </summary>
        private static DSWebResponse Ok(string xml, string path, string contentType = "application/xml")
        {
            return DSWebResponse.Success(HttpStatusCode.OK, Encoding.UTF8.GetBytes(xml), contentType, new Uri(Base + path), null);
        }

        /// <summary>
        /// The root element binds the default namespace to resources and the prefix a to
        /// subscriptions. V2Resource writes a:subscriptionactions and a:subscriptionstatus without
        /// declaring a, so its output is only well-formed inside this root. The enumeration
        /// attribute takes the value that IncompleteEnumeration varies.
        /// </summary>
        private static string V2Resources(string enumeration, params string[] resources)
        {
            return $"<resources xmlns='{ResourcesNamespace}' xmlns:a='{SubscriptionsNamespace}' enumeration='{enumeration}' a:subscriptionsstatus='enabled'>"
                + string.Concat(resources) + "</resources>";
        }

        /// <summary>
        /// Every link hangs below the resource's own URL. For id "app1" this gives Base +
        /// "resources/v2/app1", its launch at .../app1/launch/ica and its subscription at
        /// .../app1/subscription, while the image is Base + "Image/app1". The extra text goes in
        /// just before the closing tag.
        /// </summary>
        private static string V2Resource(string id, string title, string type, string status, string extra = "")
        {
            string url = Base + "resources/v2/" + id;
            return $"<resource><id>{id}</id><link><url>{url}</url></link><title>{title}</title><resourcetype>{type}</resourcetype>"
                + $"<clienttypes><clienttype>ica30</clienttype></clienttypes><image><url>{Base}Image/{id}</url></image>"
                + $"<launchica><url>{url}/launch/ica</url></launchica><a:subscriptionactions><url>{url}/subscription</url></a:subscriptionactions>"
                + $"<a:subscriptionstatus>{status}</a:subscriptionstatus>{extra}</resource>";
        }

        private static string Launch(string status, string result)
        {
            return $"<launchresult xmlns='{LaunchNamespace}' status='{status}'><result>{result}</result></launchresult>";
        }

        [Fact]
        public void V2EnumerationReadsCancelLaunchLeaseMetadataAndInspectConnection()
        {
            // app1 has a cancel URL and lease metadata but no supportsinspectconnection element.
            string app = V2Resource("app1", "Notepad", "Application", "subscribed",
                $"<cancellaunch>{Base}resources/v2/app1/cancellaunch</cancellaunch>"
                + "<clmetadata><resourcekey>key1</resourcekey><leasesupported>true</leasesupported></clmetadata>");
            // The desktop sets supportsinspectconnection to false explicitly, and its status,
            // notsubscribed, is the case that the ServerState assertion checks.
            string desktop = V2Resource("desk1", "Office Desk", "Desktop", "notsubscribed",
                "<supportsinspectconnection>false</supportsinspectconnection><keywords><keyword>WFS</keyword></keywords>");
            // This resource has the same title as app1. The third result must still exist and
            // carry app2's own cancel URL, so resources that share a title are kept apart and come
            // back in document order.
            string sameTitle = V2Resource("app2", "Notepad", "Application", "subscribed", $"<cancellaunch>{Base}resources/v2/app2/cancellaunch</cancellaunch>");

            var resources = new ResourceEnumerationResponse(Ok(V2Resources("success", app, desktop, sameTitle), "resources/v2")).Resources.ToArray();

            Assert.Equal(new Uri(Base + "resources/v2/app1/cancellaunch"), resources[0].LaunchCancelUrl);
            // SupportsInspectConnection is expected to be true for app1 even though its document
            // has no such element, so a missing element is read as true.
            Assert.Equal(("key1", true, true), (resources[0].ResourceKey, resources[0].LeaseSupported, resources[0].SupportsInspectConnection));
            Assert.False(resources[1].SupportsInspectConnection);
            // In a version 2 enumeration, notsubscribed is expected to become PreparationNeeded,
            // not Unsubscribed.
            Assert.Equal(ServerSubscriptionState.PreparationNeeded, resources[1].ServerState);
            Assert.Equal(new Uri(Base + "resources/v2/app2/cancellaunch"), resources[2].LaunchCancelUrl);
            // A URL with only the host and no Image path is expected to be refused.
            Assert.False(ImageUri.TryCreate("http://127.0.0.1/", out _));
        }

        /// <summary>
        /// The three rows work like this: partial keeps the resource and still succeeds; failure
        /// keeps the resource but gives GeneralError; unsubscribed, a status that none of the other
        /// documents use, fails the whole enumeration and drops the resource, even when the
        /// enumeration attribute says success.
        /// </summary>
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

        /// <summary>
        /// NotLicensed maps to its own status with no error code. An unknown extended id falls back
        /// to GeneralError and keeps that id, lower-cased, as the error code: "Odd-Reason" gives
        /// "odd-reason". max-per-entitlement-instances-exceeded maps to its own status and leaves
        /// the error code null.
        /// </summary>
        [Theory]
        [InlineData("NotLicensed", null, ResponseStatus.NotLicensed, null)]
        [InlineData("GeneralError", "Odd-Reason", ResponseStatus.GeneralError, "odd-reason")]
        [InlineData("GeneralError", "max-per-entitlement-instances-exceeded", ResponseStatus.MaxPerEntitlementInstancesExceeded, null)]
        public void IcaLaunchFailureMapsErrorIds(string errorId, string extendedId, ResponseStatus expected, string errorCode)
        {
            // When there is no extended id, the element is left out entirely rather than written
            // empty.
            string extended = extendedId == null ? "" : $"<extendedId>{extendedId}</extendedId>";
            var response = new IcaFileResponse(Ok(Launch("failure", $"<error id='{errorId}'>{extended}</error>"), "resources/v2/app1/launch/ica"));

            Assert.Equal(IcaLaunchResponseStatus.Failed, response.LaunchStatus);
            Assert.Equal(expected, response.Status);
            Assert.Equal(errorCode, response.ErrorCode);
        }

        [Fact]
        public void RadeLaunchFailureGivesNoFile()
        {
            // The error id NotLicensed is expected to give GeneralError here, unlike the ICA case
            // above, and no RAD file is produced from a failure.
            var failure = new RadFileResponse(Ok(Launch("failure", "<error id='NotLicensed'/>"), "resources/v2/app2/launch/rade"));

            Assert.Equal(ResponseStatus.GeneralError, failure.Status);
            Assert.Null(failure.RadFile);
        }

        [Fact]
        public void V1SubscriptionResultGivesState()
        {
            // The version 1 result uses a different namespace and its own content type. Here
            // notsubscribed is expected to become Unsubscribed, whereas the version 2 enumeration
            // maps the same word to PreparationNeeded.
            string v1 = "<subscriptionResult xmlns='http://obrotro.com/dazzleservices/1-0/subscriptions'><subscriptionId>s1</subscriptionId>"
                + "<resourceId>app1</resourceId><status>notsubscribed</status></subscriptionResult>";
            var legacy = new SubscriptionResponse(Ok(v1, "resources/v1/app1/subscription", "application/vnd.obrotro.subscriptionresult+xml"));

            Assert.Equal(ResponseStatus.Success, legacy.Status);
            Assert.Equal(ServerSubscriptionState.Unsubscribed, legacy.ResourceState);
        }

        [Fact]
        public void SubscriptionWorkflowConflictGivesReason()
        {
            // The conflict reason GeneralWorkflowConflict is expected to become
            // SubscriptionConflictStatus.Workflow. The response then reports GeneralError with the
            // resource not subscribed.
            string conflict = $"<subscriptionConflict xmlns='{SubscriptionsNamespace}'><reason>GeneralWorkflowConflict</reason></subscriptionConflict>";
            var response = new SubscriptionResponse(Ok(conflict, "resources/v2/app1/subscription", "application/vnd.obrotro.subscriptionconflict+xml"));

            Assert.Equal(ResponseStatus.GeneralError, response.Status);
            Assert.Equal(ServerSubscriptionState.NotSubscribed, response.ResourceState);
            Assert.Equal(SubscriptionConflictStatus.Workflow, response.Conflict);
        }

        [Fact]
        public void TokenValidationWithOnlyANameShowsTheName()
        {
            const string ns = "http://obrotro.com/delivery-services/1-0/auth/claimsprincipal";

            // The identity has a name attribute and nothing else, and DisplayName is expected to
            // come out as exactly that name.
            var nameOnly = new TokenValidationResponse(Ok($"<claimsPrincipal xmlns='{ns}'><identity name='DOMAIN\\jdoe'/></claimsPrincipal>", "tokens/validate"));

            Assert.Equal("DOMAIN\\jdoe", nameOnly.DisplayName);
        }
    }
}
