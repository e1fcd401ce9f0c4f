/*
 * Turns a resource enumeration reply into Resources and EnumerationStatus. The body is optionally
 * converted from V1 form and loaded as XML. When a policy file exists, each resource element whose
 * title has a CLMetaData config entry gets its clmetadata child filled or overridden from config.
 * The unmodified bytes are then parsed into DTOs, each converted together with the XML element at
 * the same position, and a second pass by id sets the cancel-launch URL, power-off URL and
 * inspect-connection flag. Any exception empties Resources and marks both statuses failed.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects;
using Obrotro.DeliveryServices.ResourcesHelpers;
using Dazzle.Logger;
using Dazzle.ResourceProvider;
using Newtonsoft.Json.Linq;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices.Responses
{
    public class ResourceEnumerationResponse : AbstractProcessedResponse
    {
        /// <summary>
        /// Null until processing; every failure path replaces it with an empty sequence.
        /// </summary>
        public IEnumerable<Resource>? Resources { get; private set; }
        public ResourceEnumerationStatus EnumerationStatus { get; private set; }

        public ResourceEnumerationResponse(DSWebResponse response)
            : base(response)
        {
        }

        /// <summary>
        /// Only the resource list and enumeration status are reset here; Status is left as it was.
        /// </summary>
        protected override void ProcessFailureResponse()
        {
            SetFailureStatus();
        }

        protected override void ProcessSuccessResponse()
        {
            Tracer.ConnectionLeasing.Trace("ProcessSuccessResponse - Processing Success Response");
            try
            {
                var transformed = Response.Content;
                var isV1Request = DeliveryServicesV1Handler.IsV1Request(Response.RequestUri);
                if (isV1Request)
                {
                    transformed = DeliveryServicesV1Handler.ConvertEnumerationResponse(transformed);
                }

                var xmlDocument = new XmlDocument();
                // Edits made to this document stay in memory; the DTO parser later reads the
                // original bytes, so merged launch metadata reaches the converter only through the
                // XmlElement passed with each DTO.
                xmlDocument.Load(new MemoryStream(transformed));

                var xmlClLaunchMetadataList = new List<XmlElement>();

                var clLaunchMetadataXMLElementName = "clmetadata";
                // Stays null without a policy file, and the whole merge block is then skipped.
                JObject clMetaDataFromConfigFile = null;
                if (ShieldConfig.IsPolicyFilePresent())
                {
                    clMetaDataFromConfigFile = ShieldConfig.GetConfigValue<JObject>("CLMetaData");

                }

                // Only these five children of clmetadata are filled or overridden from config.
                var cLParameters = new string[] { "resourcekey",
                                                  "launchpreference",
                                                  "leasesupported",
                                                  "leasetype",
                                                  "leaseversion"};

                // Children are cast to XmlElement, so a non-element child such as an XML comment
                // throws InvalidCastException and the outer catch fails the whole enumeration.
                foreach (XmlElement xmlResource in xmlDocument.DocumentElement!)
                {
                    if (ShieldConfig.IsPolicyFilePresent())
                    {
                        // The title is read outside the inner try, so any failure reading it fails
                        // the whole enumeration through the outer catch.
                        var resourceNameFromXML = Utils.GetChildByTagName(xmlResource, "title")!.InnerText;
                        Tracer.ConnectionLeasing.Trace("Resource Name - {0}", resourceNameFromXML);
                        // The config is keyed by resource title; the JObject indexer yields null
                        // for an absent title, so such resources pass through unchanged.
                        if (clMetaDataFromConfigFile != null && clMetaDataFromConfigFile[resourceNameFromXML] != null)
                        {
                            // Errors while merging are only logged; the resource keeps whatever
                            // was appended before the error and is still converted.
                            try
                            {
                                var xmlClLaunchMetadata = xmlResource[clLaunchMetadataXMLElementName];
                                // The element indexer returns the first child named clmetadata, or
                                // null when none exists.
                                if (xmlClLaunchMetadata == null)
                                {
                                    var xmlString = $"<{clLaunchMetadataXMLElementName}></{clLaunchMetadataXMLElementName}>";
                                    var xmlDoc = new XmlDocument();
                                    xmlDoc.LoadXml(xmlString);
                                    // The new element belongs to another XmlDocument, so it must
                                    // be imported into the resource's owner document before
                                    // AppendChild accepts it.
                                    xmlResource.AppendChild(xmlResource.OwnerDocument!.ImportNode(xmlDoc.DocumentElement!, true)!);
                                    xmlClLaunchMetadata = xmlResource[clLaunchMetadataXMLElementName]!;
                                }

                                foreach (var clParameter in cLParameters)
                                {
                                    Tracer.ConnectionLeasing.Trace("Processing CLParamer - {0}", clParameter);

                                    // A parameter missing from the server reply is added from
                                    // config only when config has a value for it; otherwise it
                                    // stays absent.
                                    if (xmlClLaunchMetadata![clParameter] == null)
                                    {
                                        Tracer.ConnectionLeasing.Trace("CLParamer - {0} not present in Server Response, so fetching from config file", clParameter);
                                        if (clMetaDataFromConfigFile[resourceNameFromXML][clParameter] != null)
                                        {
                                            var clParamValue = clMetaDataFromConfigFile[resourceNameFromXML][clParameter]!.ToString();
                                            var xmlDoc = new XmlDocument();
                                            var xmlString = $"<{clParameter}></{clParameter}>";
                                            Tracer.ConnectionLeasing.Trace("XML Doc to be added - {0}", xmlString);
                                            xmlDoc.LoadXml(xmlString);
                                            // Setting InnerText stores the config value as text,
                                            // so characters such as < are not parsed as markup.
                                            xmlDoc[clParameter]!.InnerText = clParamValue;
                                            xmlResource[clLaunchMetadataXMLElementName]!.AppendChild(
                                                xmlResource[clLaunchMetadataXMLElementName]!.OwnerDocument!.ImportNode(xmlDoc!.DocumentElement!, true)!);
                                        }
                                    }
                                    else if (ShieldConfig.GetConfigValue<bool>("OverrideConfig") && clMetaDataFromConfigFile[resourceNameFromXML][clParameter] != null)
                                    {
                                        // A parameter the server did supply is replaced only when
                                        // the OverrideConfig setting is true and config holds a
                                        // value; otherwise the server value wins.
                                        Tracer.ConnectionLeasing.Trace("CLParamer - {0} present in Server Response, yet overriding from config file", clParameter);
                                        var clParamValue = clMetaDataFromConfigFile[resourceNameFromXML][clParameter]!.ToString();
                                        xmlResource[clLaunchMetadataXMLElementName]![clParameter].InnerText = clParamValue;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Tracer.DServices.Error(ex, "Failied to append LaunchPreference");
                            }
                        }
                    }

                    // Every element is added, merged or not, so list position i matches the i-th
                    // resource element of the document.
                    xmlClLaunchMetadataList.Add(xmlResource);
                }

                // DTOs are paired with XML elements by position, so this relies on the parser
                // returning resources in document order; more DTOs than elements would index past
                // the list and fail the enumeration.
                var resourcesDto = ResourcesParser.ParseResources(new MemoryStream(transformed));

                var resources = new List<Resource>();
                // Published before filling; if a later step throws, the catch replaces it with an
                // empty sequence, so no partial list survives.
                Resources = resources;
                var resourceIndex = 0;

                foreach (var resourceDto in resourcesDto.Resources)
                {
                    var resource = ResourceDtoConverter.ToResource(resourceDto, isV1Request, xmlClLaunchMetadataList[resourceIndex]);
                    // The index advances even when conversion yields null, keeping later DTOs
                    // aligned with their elements: if the second of three DTOs converts to null,
                    // the third DTO is still paired with the third element.
                    resourceIndex++;

                    if (resource != null)
                    {
                        resources.Add(resource);
                    }
                }

                // The second pass matches resources by id, so resources that share a title each
                // get their own values.
                foreach (XmlElement xmlResource in xmlDocument.DocumentElement!)
                {
                    // When the id lookup yields null, the comparison below matches only resources
                    // whose IdWithinFarm is null.
                    var resourceIdFromXML = Utils.GetChildByTagName(xmlResource, "id")?.InnerText;
                    var cancelAppLaunchUrl = "";
                    if (Utils.GetChildByTagName(xmlResource, "cancellaunch") != null)
                    {
                        cancelAppLaunchUrl = Utils.GetChildByTagName(xmlResource, "cancellaunch")!.InnerText;
                    }
                    else
                    {
                        cancelAppLaunchUrl = string.Empty;
                    }

                    var vdaShutdownUrl = "";

                    if (Utils.GetChildByTagName(xmlResource, "machinepoweroff") != null)
                    {
                        vdaShutdownUrl = Utils.GetChildByTagName(xmlResource, "machinepoweroff")!.InnerText;
                    }
                    else
                    {
                        vdaShutdownUrl = string.Empty;
                    }

                    var supportsInspectConnection = "";

                    if (Utils.GetChildByTagName(xmlResource, "supportsinspectconnection") != null)
                    {
                        supportsInspectConnection = Utils.GetChildByTagName(xmlResource, "supportsinspectconnection")!.InnerText;
                    }
                    else
                    {
                        supportsInspectConnection = string.Empty;
                    }

                    // An id with no converted resource, such as one the converter dropped, is
                    // skipped.
                    if (resources.FirstOrDefault(r => r.IdWithinFarm == resourceIdFromXML) != null)
                    {
                        if (!string.IsNullOrEmpty(cancelAppLaunchUrl))
                        {
                            // new Uri(string) accepts only absolute URIs; a relative or malformed
                            // value throws UriFormatException and fails the whole enumeration
                            // through the outer catch.
                            resources.
                                FirstOrDefault(r => r.IdWithinFarm == resourceIdFromXML).
                                    LaunchCancelUrl = new System.Uri(cancelAppLaunchUrl);
                        }
                        
                        if (!string.IsNullOrEmpty(vdaShutdownUrl))
                        {
                            resources.
                                FirstOrDefault(r => r.IdWithinFarm == resourceIdFromXML).
                                    PoweroffUrl = new System.Uri(vdaShutdownUrl);
                        }

                        if (!string.IsNullOrEmpty(supportsInspectConnection))
                        {
                            // TryParse overwrites this with false when parsing fails, so the true
                            // initial value never survives: "True" or "true" give true, "yes"
                            // gives false.
                            bool inspectConnectionBoolVal = true;
                            bool.TryParse(supportsInspectConnection, out inspectConnectionBoolVal);
                            resources.
                                FirstOrDefault(r => r.IdWithinFarm == resourceIdFromXML).
                                    SupportsInspectConnection = inspectConnectionBoolVal;
                        }
                        else
                        {
                            // A missing or empty element means the resource supports inspect
                            // connection.
                            resources.
                                FirstOrDefault(r => r.IdWithinFarm == resourceIdFromXML).
                                    SupportsInspectConnection = true;
                        }
                    }
                    
                }
                
                EnumerationResultTypeDto? resultType = resourcesDto.GetEnumerationResultType();
                EnumerationStatus = ConvertEnumerationStatus(resultType);

                // A Failed enumeration also marks the response GeneralError, while Resources keep
                // what was parsed.
                if (EnumerationStatus == ResourceEnumerationStatus.Failed)
                {
                    Status = ResponseStatus.GeneralError;
                }
            }
            catch (Exception exception)
            {
                Tracer.DServices.Error(exception, "Failed to parse resources from service at {0}", Response.RequestUri);
                SetFailureStatus();
                // SetFailureStatus does not touch Status, so the error status is set separately
                // here.
                Status = ResponseStatus.GeneralError;
            }
        }

        /// <summary>
        /// Maps the DTO result type: Success to Full, Partial to Partial, and Failure, null or any
        /// other value to Failed.
        /// </summary>
        private static ResourceEnumerationStatus ConvertEnumerationStatus(EnumerationResultTypeDto? type)
        {
            if (type == null)
            {
                return ResourceEnumerationStatus.Failed;
            }

            switch (type.Value)
            {
                case EnumerationResultTypeDto.Failure:
                    return ResourceEnumerationStatus.Failed;
                case EnumerationResultTypeDto.Partial:
                    return ResourceEnumerationStatus.Partial;
                case EnumerationResultTypeDto.Success:
                    return ResourceEnumerationStatus.Full;
                default:
                    return ResourceEnumerationStatus.Failed;
            }
        }
       
        private void SetFailureStatus()
        {
            Resources = Enumerable.Empty<Resource>();
            EnumerationStatus = ResourceEnumerationStatus.Failed;
        }
    }
}
