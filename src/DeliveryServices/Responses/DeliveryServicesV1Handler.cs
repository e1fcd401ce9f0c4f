/*
 * Converts traffic with version 1 delivery services into the version 2 XML shape the rest of the
 * client uses, and back. Init compiles three XSLT stylesheets held as constants, once and on first
 * use, into static transforms that all threads share. One rewrites a v1 Atom resource enumeration
 * feed into a resources document. One rewrites a v2 subscription update request into the v1 form,
 * and one rewrites a v1 subscription result into the v2 form. Each entry point calls Init if
 * needed and runs the matching Convert overload; on an exception it logs and hands back the
 * unchanged input.
 */
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Xml;
using System.Xml.Xsl;
using System.Xml.XPath;

using Dazzle.Logger;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;

///
/// This class is the place where all the logic to deal with version 1 of delivery services
/// resides.
///

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    /// <summary>
    /// Holds no per-instance state; the transforms and the inited flag are static and shared by
    /// every caller.
    /// </summary>
    public static class DeliveryServicesV1Handler
    {
        ///
        /// This XSLT transfrom converts the response to enumeration of resources
        /// from the VDIsalem to the response from XenApp.
        ///
        const string ResourcesXslt = @"<?xml version='1.0' encoding='UTF-8'?>
<xsl:stylesheet  version=""1.0""
      xmlns:xsl=""http://www.w3.org/1999/XSL/Transform""
      xmlns=""http://obrotro.com/delivery-services/2-0/resources""
      xmlns:p1=""http://obrotro.com/delivery-services/1-0/resource""
      xmlns:p2=""http://obrotro.com/dazzleservices/1-0/subscriptions""
      xmlns:a=""http://obrotro.com/delivery-services/2-0/subscriptions""
      xmlns:atom=""http://www.w3.org/2005/Atom""
      xmlns:ds=""http://obrotro.com/delivery-services/2-0/resources""
   >

  <xsl:output method=""xml""/>

  <!--
|| Start processing the the static xhtml file.
-->

  <xsl:template match=""/"">
    <xsl:apply-templates select=""*""/>
  </xsl:template>

  <xsl:template match=""/atom:feed"">
    <resources>
      <xsl:attribute name=""enumeration"">
        <xsl:value-of select=""@p1:enumeration""/>
      </xsl:attribute>
      <xsl:attribute name=""a:subscriptionsstatus"">
        <xsl:value-of select=""@p2:subscriptionStatus""/>
      </xsl:attribute>

      <xsl:apply-templates select=""*/p1:resource""/>
    </resources>
  </xsl:template>

  <xsl:template match=""p1:resource"">
    <resource>
      <xsl:apply-templates select=""*""/>
    </resource>
  </xsl:template>

  <xsl:template match=""p1:id"">
    <id>
      <xsl:apply-templates select=""text()""/>
    </id>
  </xsl:template>

  <xsl:template match=""p1:etag"">
  </xsl:template>

  <xsl:template match=""p1:link"">
    <link>
      <url>
        <xsl:value-of select=""@href""/>
      </url>
    </link>
  </xsl:template>

  <xsl:template match=""p1:title"">
    <title>
      <xsl:apply-templates select=""text()""/>
    </title>
  </xsl:template>

  <xsl:template match=""p1:summary"">
    <summary>
      <xsl:apply-templates select=""text()""/>
    </summary>
  </xsl:template>

  <xsl:template match=""p1:path"">
    <path>
      <xsl:apply-templates select=""text()""/>
    </path>
  </xsl:template>

  <xsl:template match=""p1:contentlocation"">
    <contentlocation>
      <xsl:apply-templates select=""text()""/>
    </contentlocation>
  </xsl:template>

  <xsl:template match=""p1:resourcetype"">
    <resourcetype>
      <xsl:apply-templates select=""text()""/>
    </resourcetype>
  </xsl:template>

  <xsl:template match=""p1:clienttypes"">
    <clienttypes>
      <xsl:apply-templates select=""*""/>
    </clienttypes>
  </xsl:template>

  <xsl:template match=""p1:clienttype"">
    <clienttype>
      <xsl:apply-templates select=""text()""/>
    </clienttype>
  </xsl:template>

  <xsl:template match=""p1:images"">
    <images>
      <xsl:apply-templates select=""*"">
      </xsl:apply-templates>
    </images>
  </xsl:template>

  <xsl:template match=""p1:images/p1:image"">
    <image>
      <xsl:attribute name=""size"">
        <xsl:value-of select=""@size""/>
      </xsl:attribute>
      <xsl:attribute name=""depth"">
        <xsl:value-of select=""@depth""/>
      </xsl:attribute>
    </image>
  </xsl:template>

  <xsl:template match=""p1:enabled"">
    <enabled>
      <xsl:apply-templates select=""text()""/>
    </enabled>
  </xsl:template>

  <xsl:template match=""p1:methods"">
    <xsl:apply-templates select=""*""/>
  </xsl:template>

  <xsl:template match=""p1:method[@service='image']"">
    <image>
      <xsl:apply-templates select=""*""/>
    </image>
  </xsl:template>

  <xsl:template match=""p1:method[@service='icon']"">
    <icon>
      <xsl:apply-templates select=""*""/>
    </icon>
  </xsl:template>

  <xsl:template match=""p1:method[@service='subscription']"">
    <a:subscriptionactions>
      <xsl:apply-templates select=""*""/>
    </a:subscriptionactions>
  </xsl:template>

  <xsl:template match=""p1:method[@service='launch/ica']"">
    <launchica>
      <xsl:apply-templates select=""*""/>
    </launchica>
  </xsl:template>

  <xsl:template match=""p1:method[@service='launch/rade']"">
    <launchrade>
      <xsl:apply-templates select=""*""/>
    </launchrade>
  </xsl:template>

  <!-- any other methods are ignored -->
  <xsl:template match=""p1:method"">
  </xsl:template>

  <xsl:template match=""p1:rade"">
    <rade>
      <xsl:apply-templates select=""*""/>
    </rade>
  </xsl:template>

  <xsl:template match=""p1:licenseType"">
    <licenseType>
      <xsl:apply-templates select=""text()""/>
    </licenseType>
  </xsl:template>
  
  <xsl:template match=""p1:offlineMode"">
    <offlineMode>
      <xsl:apply-templates select=""text()""/>
    </offlineMode>
  </xsl:template>
  
  <xsl:template match=""p1:keywords"">
    <keywords>
      <xsl:apply-templates select=""*""/>
    </keywords>
  </xsl:template>

  <xsl:template match=""p1:keyword"">
    <keyword>
      <xsl:apply-templates select=""text()""/>
    </keyword>
  </xsl:template>

  <xsl:template match=""p1:properties"">
    <properties>
      <xsl:apply-templates select=""*""/>
    </properties>
  </xsl:template>

  <xsl:template match=""p1:property"">
    <property>
      <xsl:attribute name=""propertyId"">
        <xsl:value-of select=""@propertyId""/>
      </xsl:attribute>
      <xsl:apply-templates select=""*""/>
    </property>
  </xsl:template>

  <xsl:template match=""p2:property"">
    <a:property>
      <xsl:attribute name=""key"">
        <xsl:value-of select=""@key""/>
      </xsl:attribute>
      <xsl:apply-templates select=""*""/>
    </a:property>
  </xsl:template>
  
  <xsl:template match=""p1:value"">
    <a:value>
      <xsl:apply-templates select=""text()""/>
    </a:value>
  </xsl:template>

  <xsl:template match=""p2:value"">
    <a:value>
      <xsl:apply-templates select=""text()""/>
    </a:value>
  </xsl:template>
  
  <xsl:template match=""p1:url"">
    <url>
      <xsl:apply-templates select=""text()""/>
    </url>
  </xsl:template>

  <xsl:template match=""p2:status"">
    <a:subscriptionstatus>
      <xsl:apply-templates select=""text()""/>
    </a:subscriptionstatus>
  </xsl:template>

  <xsl:template match=""p2:subscription"">
      <xsl:apply-templates select=""*""/>
   </xsl:template>
  
  <xsl:template match=""p2:subscriptionId"">
    <a:subscriptionid>
      <xsl:apply-templates select=""text()""/>  
    </a:subscriptionid>
   </xsl:template>

  <xsl:template match=""p2:resourceId"">
  </xsl:template>

  <xsl:template match=""p2:data"">
    <a:subscriptiondata>
      <xsl:apply-templates select=""*""/>
    </a:subscriptiondata>
  </xsl:template>


  <xsl:template match=""p1:playsfiletypes"">
    <playsfileextensions>
      <xsl:apply-templates select=""*""/>
    </playsfileextensions>
  </xsl:template>
  
  <xsl:template match=""p1:filetype"">
    <filetype>
      <xsl:apply-templates select=""*""/>
    </filetype>
  </xsl:template>

  <xsl:template match=""p1:name"">
    <name>
      <xsl:apply-templates select=""text()""/>
    </name>
  </xsl:template>

  <xsl:template match=""p1:description"">
    <description>
      <xsl:apply-templates select=""text()""/>
    </description>
  </xsl:template>

  <xsl:template match=""p1:fileextensions"">
    <fileextensions>
      <xsl:apply-templates select=""*""/>
    </fileextensions>
  </xsl:template>

  <xsl:template match=""p1:fileextension"">
    <fileextension>
      <xsl:apply-templates select=""text()""/>
    </fileextension>
  </xsl:template>

  <xsl:template match=""p1:mimetypes"">
  </xsl:template>


  <xsl:template match=""p1:isdefault"">
  </xsl:template>
 
  <!--
|| Copy everything else.
-->
  <xsl:template match=""@*|*"">
    <xsl:copy>
      <xsl:apply-templates select=""@*|*|text()""/>
    </xsl:copy>
  </xsl:template>

</xsl:stylesheet>

";

        ///
        /// This XSLT transform converts a subscription update request
        /// into the v1 form expected by the VDI salem.
        ///
        const string SubscriptionsXslt = @"<?xml version='1.0' encoding='UTF-8'?>
<xsl:stylesheet  version=""1.0""
      xmlns=""http://obrotro.com/dazzleservices/1-0/subscriptions""
      xmlns:xsl=""http://www.w3.org/1999/XSL/Transform""
      xmlns:p2=""http://obrotro.com/delivery-services/2-0/resources""
      xmlns:p1=""http://obrotro.com/delivery-services/1-0/resource""
      xmlns:a=""http://obrotro.com/delivery-services/2-0/subscriptions""
      xmlns:atom=""http://www.w3.org/2005/Atom""
      xmlns:ds=""http://obrotro.com/delivery-services/2-0/resources""
   >

  <xsl:output method=""xml""/>

  <!--
|| Start processing the the static xhtml file.
-->

  <xsl:template match=""/"">
    <xsl:apply-templates select=""*""/>
  </xsl:template>

  <xsl:template match=""/a:subscriptionupdate"">
   <subscriptionUpdate>
      <xsl:attribute name=""updateType"">
        <xsl:value-of select=""@updateType""/>
      </xsl:attribute>
     <xsl:attribute name=""updateDataMode"">
        <xsl:value-of select=""@updateDataMode""/>
      </xsl:attribute>
   <xsl:apply-templates select=""*""/>
   </subscriptionUpdate>
  </xsl:template>

  <xsl:template match=""a:data"">
    <data>
      <xsl:apply-templates select=""*""/>
    </data>
  </xsl:template>

  <xsl:template match=""a:property"">
    <property>
      <xsl:attribute name=""key"">
        <xsl:value-of select=""@key""/>
      </xsl:attribute>

      <xsl:apply-templates select=""*""/>
    </property>
  </xsl:template>

 <xsl:template match=""a:value"">
    <value>
      <xsl:apply-templates select=""text()""/>
    </value>
  </xsl:template>
 
  <!--
|| Copy everything else.
-->
  <xsl:template match=""@*|*"">
    <xsl:copy>
      <xsl:apply-templates select=""@*|*|text()""/>
    </xsl:copy>
  </xsl:template>

</xsl:stylesheet>

";

        ///
        /// This XSLT transform converts the v1 response from a subscriptions resource
        /// into the v2 form the rest of the client expects.
        ///
        const string SubscriptionResponseXslt = @"<?xml version='1.0' encoding='UTF-8'?>
<xsl:stylesheet  version=""1.0""
      xmlns:xsl=""http://www.w3.org/1999/XSL/Transform""
      xmlns=""http://obrotro.com/delivery-services/2-0/subscriptions""
      xmlns:v1=""http://obrotro.com/dazzleservices/1-0/subscriptions""
     >

  <xsl:output method=""xml""/>

  <!--
|| Start processing the the static xhtml file.
-->

  <xsl:template match=""/"">
    <xsl:apply-templates select=""*""/>
  </xsl:template>

  <xsl:template match=""/v1:subscriptionResult"">
   <subscriptionResult>
    <xsl:apply-templates select=""*""/>
   </subscriptionResult>
  </xsl:template>

  <xsl:template match=""v1:subscriptionId"">
    <subscriptionid>
      <xsl:apply-templates select=""text()""/>
    </subscriptionid>
  </xsl:template>

  <xsl:template match=""v1:resourceId"">
    <resourceid>
       <xsl:apply-templates select=""text()""/>
    </resourceid>
  </xsl:template>

  <xsl:template match=""v1:status"">
    <status>
       <xsl:apply-templates select=""text()""/>
    </status>
  </xsl:template>

  <xsl:template match=""v1:data"">
    <data>
       <xsl:apply-templates select=""@*|*|text()""/>
    </data>
  </xsl:template> 
 
  <!--
|| Copy everything else.
-->
  <xsl:template match=""@*|*"">
    <xsl:copy>
      <xsl:apply-templates select=""@*|*|text()""/>
    </xsl:copy>
  </xsl:template>

</xsl:stylesheet>

";

        /// <summary>
        /// Compiled from ResourcesXslt. In that stylesheet each method element becomes image, icon,
        /// subscriptionactions, launchica or launchrade by its service attribute. Other methods,
        /// etag, mimetypes and isdefault are dropped, and elements without a template are copied
        /// unchanged. Null until Init loads it.
        /// </summary>
        static XslCompiledTransform resourcesTransform;

        /// <summary>
        /// Compiled from SubscriptionsXslt, which renames the update's root, data, property and
        /// value elements into the v1 namespace and carries over the updateType and updateDataMode
        /// attributes.
        /// </summary>
        static XslCompiledTransform subscriptionTransform;

        /// <summary>
        /// Compiled from SubscriptionResponseXslt, which maps subscriptionId, resourceId, status
        /// and data of a v1 subscriptionResult to lower-case names in the v2 namespace.
        /// </summary>
        static XslCompiledTransform subscriptionResponseTransform;

        /// <summary>
        /// Init runs under the type's lock and checks this again, so threads arriving at the same
        /// moment load the transforms once.
        /// </summary>
        static bool inited;

        /// <summary>
        /// Synchronized on a static method locks on the type object, so concurrent first calls run
        /// Init one at a time.
        /// </summary>
        [MethodImpl(MethodImplOptions.Synchronized)]
        static void Init()
        {
            if (inited)
            {
                return;
            }
            // All three loads share one try, so an exception stops the remaining loads. If the
            // resources stylesheet fails, for example, both subscription transforms also stay
            // null.
            try
            {
                // setup the transforms once here
                var xml = new XmlDocument();
                // LoadXml parses the stylesheet text into a DOM and Load compiles it; either step
                // can throw into the catch below.
                xml.LoadXml(ResourcesXslt);
                resourcesTransform = new XslCompiledTransform();
                resourcesTransform.Load(xml);

                xml = new XmlDocument();
                xml.LoadXml(SubscriptionsXslt);
                subscriptionTransform = new XslCompiledTransform();
                subscriptionTransform.Load(xml);
                
                xml = new XmlDocument();
                xml.LoadXml(SubscriptionResponseXslt);
                subscriptionResponseTransform = new XslCompiledTransform();
                subscriptionResponseTransform.Load(xml);
            }
            catch (Exception e)
            {
                Tracer.Misc.Error(e, "Exception loading V1 transforms");
            }
            finally
            {
                // Set even after a failed load, so Init is never retried. The entry points then
                // meet a null transform and pass data through unchanged, or report false for a
                // subscription request.
                inited = true;
            }
        }

        /// <summary>
        /// Returns the very input array when no transform is loaded. The output buffer starts at
        /// the input length plus 1024 and grows if needed; a 4,000-byte feed starts with 5,024
        /// bytes. ToArray copies out only the bytes written.
        /// </summary>
        static byte[] Convert(byte[] input, XslCompiledTransform transform)
        {
            if (transform == null)
            {
                return input;
            }
            // XPathDocument reads the whole input into a read-only tree before transforming;
            // malformed input throws here, and the calling entry point catches it.
            var doc = new XPathDocument(new MemoryStream(input));
            var ms = new MemoryStream(input.Length + 1024);
            // No argument list is passed, so the stylesheets run without parameters.
            transform.Transform(doc, null, ms);
            return ms.ToArray();
        }

        /// <summary>
        /// String overload: it does the same null pass-through, but the transformed bytes are read
        /// back as text.
        /// </summary>
        static string Convert(string input, XslCompiledTransform transform)
        {
            if (transform == null)
            {
                return input;
            }
            var doc = new XPathDocument(new StringReader(input));
            var ms = new MemoryStream(input.Length + 1024);
            transform.Transform(doc, null, ms);

            // The transform leaves the position at the end of the stream; without rewinding,
            // ReadToEnd would return an empty string.
            ms.Seek(0, SeekOrigin.Begin);
            // StreamReader decodes the output as UTF-8 unless a byte order mark says otherwise.
            using (var reader = new StreamReader(ms))
            {
                return reader.ReadToEnd();
            }
        }

        internal static bool IsV1Request(Uri uri)
        {
            // An ordinal, case-sensitive substring test on the path alone, not the query.
            // "/store/resources/v1/abc" counts as v1, while "/store/Resources/v1" and
            // "/store/resources/v2" do not. A null uri throws, and both callers catch that and
            // convert nothing.
            if (uri.AbsolutePath.IndexOf("/resources/v1", StringComparison.Ordinal) != -1)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Does not check the request path; the caller decides that the body is a v1 enumeration.
        /// On failure, or when no transform loaded, the original bytes come back.
        /// </summary>
        internal static byte[] ConvertEnumerationResponse(byte[] input)
        {
            try
            {
                if (!inited)
                {
                    Init();
                }
                return Convert(input, resourcesTransform);
            }
            catch (Exception e)
            {
                Tracer.Misc.Error(e, "Problem converting V1 enumeration response");
                return input;
            }
        }

        /// <summary>
        /// Replaces request.Content and returns true only when the path is v1 and the transform
        /// ran. False means the request was left untouched, because an exception in Convert stops
        /// before the assignment.
        /// </summary>
        internal static bool ConvertSubscriptionRequestIfNecessary(SubscriptionUpdateRequest request)
        {
            try
            {
                if (!IsV1Request(request.Uri))
                {
                    return false;
                }

                if (!inited)
                {
                    Init();
                }
                // Checked here, not left to Convert's pass-through, so the caller gets false
                // rather than true for content that was not converted.
                if (subscriptionTransform == null)
                {
                    return false;
                }

                request.Content = Convert(request.Content, subscriptionTransform);
                return true;
            }
            catch (Exception e)
            {
                Tracer.Misc.Error(e, "Problem converting V1 subscription request");
                return false;
            }
        }

        /// <summary>
        /// Non-v1 paths and any failure return the same content array; a v1 path with a loaded
        /// transform returns a new array.
        /// </summary>
        internal static byte[] ConvertLegacySubscriptionResponseifNecessary(byte[] content, Uri requestUri)
        {
            try
            {
                if (!IsV1Request(requestUri))
                {
                    return content;
                }
                if (!inited)
                {
                    Init();
                }
                return Convert(content, subscriptionResponseTransform);
            }
            catch (Exception e)
            {
                Tracer.Misc.Error(e, "Problem converting V1 subscription response");
                return content;
            }
        }
    }
}
