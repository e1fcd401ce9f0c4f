/*
 * Fetches a launch file for a resource or a launch URL from a launch web service on behalf of a
 * parent provider. Both public GetRadFile overloads first validate their input, tracing an error
 * and throwing an argument exception on failure. The private Uri overload then sends the machine
 * name as client info along with the provider's friendly name. A non-success response or a
 * DSAuthException is turned into an exception by CommsErrorConverter using the parent provider, so
 * a failed status never returns a value.
 */
using DeliveryServicesClient.ReceiverLaunchParametersDTO;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.Model.Authentication;
using System;

namespace Dazzle.DeliveryServicesClient
{
    public class RadProvider : IRADProvider
    {
        private readonly IRadeService _radeWebService;
        private readonly string _logPrefix;
        private readonly IProvider _parentProvider;

        public RadProvider(IRadeService radeWebService, string logPrefix, IProvider provider)
        {
            _radeWebService = radeWebService;
            _logPrefix = logPrefix;
            _parentProvider = provider;
        }

        public string GetRadFile(IResource resource, bool allowCredUi)
        {
            // The trace label allows for a null resource, because validation only runs inside this
            // block.
            using (Tracer.DServices.Block("{0} GetRadFile from resource {1}", _logPrefix, resource != null ? resource.RID : "<null>"))
            {
                ValidateResourceForLaunch(resource);
                // The cast cannot fail here, because ValidateResourceForLaunch already required
                // IDeliveryServicesResource and a non-null RadeLaunchUrl.
                return GetRadFile(((IDeliveryServicesResource) resource).RadeLaunchUrl, allowCredUi);
            }
        }

        public string GetRadFile(string launchUrl, bool allowCredUi)
        {
            using (Tracer.DServices.Block("{0} GetRadFile from string url {1}", _logPrefix, launchUrl))
            {
                ValidateUrlForLaunch(launchUrl);
                // A non-empty string that is not an absolute URI makes the Uri constructor throw
                // UriFormatException here.
                return GetRadFile(new Uri(launchUrl), allowCredUi);
            }
        }

        private string GetRadFile(Uri launchUrl, bool allowCredUi)
        {
            try
            {
                // Both the client name and the device id are the local machine name.
                var clientInfo = new ReceiverLaunchParametersDto
                {
                    ClientName = Environment.MachineName, DeviceId = Environment.MachineName,
                };
                
                IRadFileResponse response = _radeWebService.GetRadeFile(allowCredUi, _parentProvider.FriendlyName, launchUrl, clientInfo);
                // Any status other than Success falls through to the throw below instead of
                // returning a file.
                if (response.Status == ResponseStatus.Success)
                {
                    return response.RadFile;
                }
                throw CommsErrorConverter.Convert(response, _parentProvider);
            }
            catch (DSAuthException ex)
            {
                // Authentication failures from the service call are converted the same way, using
                // the parent provider.
                throw CommsErrorConverter.Convert(ex, _parentProvider);
            }
        }

        private static void ValidateUrlForLaunch(string launchUrl)
        {
            if (launchUrl == null)
            {
                Tracer.DServices.Error("Null launchUrl");
                    throw new ArgumentNullException(nameof(launchUrl));
                }
            // Only null and empty strings are rejected here; whitespace or relative strings go on
            // to the Uri constructor.
            if (launchUrl == "")
            {
                Tracer.DServices.Error("Invalid launchUrl: {0}", launchUrl);
                    throw new ArgumentException("launchUrl must be a valid absolute Uri");
                }
            }

        private static void ValidateResourceForLaunch(IResource resource)
        {
            if (resource == null)
            {
                Tracer.DServices.Error("Null resource");
                throw new ArgumentNullException(nameof(resource));
            }

            if (!(resource is IDeliveryServicesResource dsResource))
            {
                Tracer.DServices.Error("resource is not a DeliveryServices resource");
                throw new ArgumentException("resource must implement IDeliveryServicesResource");
            }

            // Without a launch URL the resource overload would have nothing to request, so it
            // fails here with an argument exception.
            if (dsResource.RadeLaunchUrl == null)
            {
                Tracer.DServices.Error("resource has no RadeLaunchUrl");
                throw new ArgumentException("resource must have a RadeLaunchUrl");
            }
        }
    }
}
