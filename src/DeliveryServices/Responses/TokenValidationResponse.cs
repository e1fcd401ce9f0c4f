/*
 * Reads a claims-principal XML reply into user identity properties. Each property is filled from
 * one XPath query in the claims namespace, and only when its node is found, so absent claims leave
 * the property null. The display name falls back to the identity name, a SID of "unknown" is
 * ignored, and the user OID is read out of a JSON value. A found device id is also handed to
 * DeviceIdHelper for storage. A failed reply is only logged.
 */
using System.IO;
using System.Xml;
using Dazzle.BaseClassLibrary.Utility;
using Newtonsoft.Json;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class TokenValidationResponse : AbstractProcessedResponse, ITokenValidationResponse
    {
        /// <summary>
        /// Each of these properties is null unless its claim node is present in a successful reply.
        /// </summary>
        public string? DisplayName { get; private set; }

        public string? EmailAddress { get; private set; }

        public string? UserName { get; private set; }

        public string? UserOid { get; private set; }

        public string? UserGuid { get; private set; }

        public string? UserUPN { get; private set; }

        public string? UserSID { get; private set; }

        public string? DeviceId { get; private set; }

        public TokenValidationResponse(DSWebResponse response)
            : base(response)
        {
        }
        /// <summary>
        /// Each path is absolute from the claimsPrincipal root and uses the c prefix.
        /// </summary>
        private const string DisplayNameXPath = "/c:claimsPrincipal/c:claims/c:claim[@type='uri:obrotro.deliveryservices.claim.directoryproperties']/c:properties/c:property[@name='displayName']";
        
        private const string UserOIDXPath = "/c:claimsPrincipal/c:claims/c:claim[@type='uri:obrotro.deliveryservices.claim.obrotroUserClaim']/c:properties/c:property[@name='ctx_user']";

        private const string UserUPNPath = "/c:claimsPrincipal/c:claims/c:claim[@type='uri:obrotro.deliveryservices.claim.directoryproperties']/c:properties/c:property[@name='userPrincipalName']";

        /// <summary>
        /// Unlike its neighbours, this selects the directoryproperties claim element itself and its
        /// value attribute, not a property child.
        /// </summary>
        private const string UserSIDPath = "/c:claimsPrincipal/c:claims/c:claim[@type='uri:obrotro.deliveryservices.claim.directoryproperties']";

        private const string EmailXPath = "/c:claimsPrincipal/c:claims/c:claim[@type='uri:obrotro.deliveryservices.claim.directoryproperties']/c:properties/c:property[@name='emailAddress']";

        /// <summary>
        /// The identity element's name attribute supplies UserName and, when no displayName
        /// property exists, DisplayName as well.
        /// </summary>
        private const string IdentityUserNameXPath = "/c:claimsPrincipal/c:identity";

        private const string UserGuidXPath = "/c:claimsPrincipal/c:claims/c:claim[@type='uri:obrotro.deliveryservices.claim.obrotroIdentitySubject']";

        private const string DeviceIdXPath = "/c:claimsPrincipal/c:claims/c:claim[@type='uri:obrotro.deliveryservices.claim.DeviceId']";

        private static string ClaimsAuthNamespace = "http://obrotro.com/delivery-services/1-0/auth/claimsprincipal";
                
        protected override void ProcessSuccessResponse()
        {
            // The stream is disposed when this block ends.
            using (MemoryStream memoryStream = new MemoryStream(Response.Content))
            {

                XmlDocument tokenInfoXml = new XmlDocument();
                tokenInfoXml.Load(memoryStream);

                StringWriter stringWriter = new StringWriter();
                XmlTextWriter xmlTextWriter = new XmlTextWriter(stringWriter);
                tokenInfoXml.WriteTo(xmlTextWriter);
                stringWriter.ToString();

                // Built over the document's own NameTable; without the c binding, SelectSingleNode
                // would throw XPathException on the prefixed paths.
                XmlNamespaceManager manager = new XmlNamespaceManager(tokenInfoXml.NameTable);
                manager.AddNamespace("c", ClaimsAuthNamespace);

                XmlNode userNameNode = tokenInfoXml.SelectSingleNode(IdentityUserNameXPath, manager);
                if (userNameNode != null && userNameNode.Attributes != null)
                {
                    // The null checks guard the node and its attribute collection only; a found
                    // node without a name attribute throws NullReferenceException, which this
                    // method does not catch. The same holds for each value lookup below.
                    UserName = userNameNode.Attributes["name"]!.InnerText;
                }

                XmlNode displayNameNode = tokenInfoXml.SelectSingleNode(DisplayNameXPath, manager);

                // For example, with no displayName property but an identity element named "user1",
                // DisplayName becomes "user1"; with neither, it stays null.
                if (displayNameNode != null && displayNameNode.Attributes != null)
                {
                    DisplayName = displayNameNode.Attributes["value"]!.InnerText;
                }
                else
                {
                    displayNameNode = tokenInfoXml.SelectSingleNode(IdentityUserNameXPath, manager);
                    if (displayNameNode != null && displayNameNode.Attributes != null)
                    {
                        DisplayName = displayNameNode.Attributes["name"]!.InnerText;
                    }
                }

                XmlNode emailNode = tokenInfoXml.SelectSingleNode(EmailXPath, manager);
                if (emailNode != null && emailNode.Attributes != null)
                {
                    EmailAddress = emailNode.Attributes["value"]!.InnerText;
                }

                XmlNode userOIdNode = tokenInfoXml.SelectSingleNode(UserOIDXPath, manager);
                if (userOIdNode != null && userOIdNode.Attributes != null)
                {
                    // The attribute holds JSON; for {"oid":"abc"} UserOid becomes "abc", and JSON
                    // without an oid member leaves it null.
                    string? userClaimJson = userOIdNode.Attributes["value"]!.InnerText;
                    UserOid = JsonConvert.DeserializeObject<UserClaims>(userClaimJson)!.oid;
                }

                XmlNode userGuidNode = tokenInfoXml.SelectSingleNode(UserGuidXPath, manager);
                if (userGuidNode != null && userGuidNode.Attributes != null)
                {
                    UserGuid = userGuidNode.Attributes["value"]!.InnerText;
                }

                XmlNode userUPNNode = tokenInfoXml.SelectSingleNode(UserUPNPath, manager);
                if (userUPNNode != null && userUPNNode.Attributes != null)
                {
                    UserUPN=userUPNNode.Attributes["value"]!.InnerText;
                }

                XmlNode userSIDNode = tokenInfoXml.SelectSingleNode(UserSIDPath, manager);
                if (userSIDNode != null && userSIDNode.Attributes != null)
                {
                    string? userSid = userSIDNode.Attributes["value"]!.InnerText;
                    // The literal "unknown" in any letter case, such as "Unknown", is treated as
                    // no SID, leaving UserSID null.
                    if (!string.Equals(userSid, "unknown", System.StringComparison.OrdinalIgnoreCase))
                    {
                        UserSID = userSid;
                    }
                }

                XmlNode deviceIdNode = tokenInfoXml.SelectSingleNode(DeviceIdXPath, manager);
                if (deviceIdNode != null && deviceIdNode.Attributes != null)
                {
                    DeviceId = deviceIdNode.Attributes["value"]!.InnerText;
                    // Storing the id is a side effect of processing, repeated each time a reply
                    // carrying a device id is handled.
                    var deviceIdHelper = new DeviceIdHelper();
                    deviceIdHelper.StoreDeviceId(DeviceId!);
                    
                }

            }
        }

        protected override void ProcessFailureResponse()
        {
            // No property is set on failure, so all stay null.
            Dazzle.Logger.Tracer.DServices.Error("Token Validation request failed with HTTP code {0} from service at {1}", Response.Status, Response.RequestUri);
        }
    }

    /// <summary>
    /// Target for the JSON in the ctx_user property value; Json.NET ignores members that have no
    /// matching property by default, so only oid is kept.
    /// </summary>
    public class UserClaims
    {
        public string? oid { get; set; }
    }
}
