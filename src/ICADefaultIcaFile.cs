/*
 * Fetches an ICA file for a resource launch from the ICA web service. GetICAFile chooses the retry
 * URL whenever one is given, otherwise the launch URL, and reports the chosen URL to the caller.
 * GetIcaFileFromUrl builds launch parameters describing this machine. It adds share-file data
 * taken from the JSON that SetLaunchParam stored, then maps the service response: OK returns the
 * file text, Retry throws a RetryException, and failures become exceptions through
 * CommsErrorConverter. The stored JSON lives on the instance, so it applies to every later launch
 * until SetLaunchParam replaces it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using Dazzle.BaseClassLibrary.Net;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;
using DeliveryServicesClient.ReceiverLaunchParametersDTO;
using global::DeliveryServicesClient.ReceiverLaunchParametersDTO;
using Newtonsoft.Json;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// One element of the JSON array handed to SetLaunchParam. Only its "shareFileData" value is
    /// read.
    /// </summary>
    public class LaunchParam
    {
        [JsonProperty(PropertyName = "shareFileData")]
        public String ShareFileData { get; set; }
    }

    public class IcaProvider : IICAProvider
    {
        // Members
        private readonly IIcaService _icaWebService;
        private readonly string _logPrefix;
        private readonly IProvider _parentProvider;
        /// <summary>
        /// These two fields are written only by SetLaunchParam and read on each launch.
        /// </summary>
        private bool _bIsParamAvailable = false;
        private string _jsonLaunchParam = "";

        public IcaProvider(IIcaService icaWebService, string logPrefix, IProvider provider)
        {
            _icaWebService = icaWebService;
            _logPrefix = logPrefix;
            _parentProvider = provider;
        }

        /// <summary>
        ///   Get back from the Service a pointer to the XML ICA file and a unique URL for the ICA.
        /// </summary>
        /// <param name="launchUrl"></param>
        /// <param name="retryUrl">If null indicates that this is the first time launching, other wise indicates a subsequent launch</param>
        /// <param name="allowCredUi">If set a dialog will be displayed</param>
        /// <param name="url">URL that the client should use for subsequent launches of the resource</param>
        /// <param name="isRequestForPreLaunch"></param>
        /// <returns>XML representation of the ICA file</returns>
        public string GetICAFile(
            String launchUrl,
            String retryUrl,
            Boolean allowCredUi,
            out String url,
            Boolean isRequestForPreLaunch,
            String transactionId)
        {
            using (Dazzle.Logger.Tracer.DServices.Block("{0} GetICAFile {1} {2} {3} {4}", _logPrefix, launchUrl, retryUrl, allowCredUi, isRequestForPreLaunch))
            {
                // A non-empty retry URL always wins over launchUrl. The out parameter is assigned
                // before the fetch starts, so when the call returns it holds the URL that was
                // actually used.
                if (UriIsValidForLaunch(retryUrl))
                {
                    return GetIcaFileFromUrl(url = retryUrl, allowCredUi, transactionId);
                }
                else
                {
                    // Make sure launchUrl is valid.
                    ValidateUrlForLaunch(launchUrl);
                    return GetIcaFileFromUrl(url = launchUrl, allowCredUi, transactionId);
                }
            }
        }

        public bool SetLaunchParam(String jsonLaunchParam)
        {
            Dazzle.Logger.Tracer.DServices.Trace("IcaProvider -- SetLaunchParam -- Launch patameter is : {0}", jsonLaunchParam);
            // Any value other than the empty string is stored as is and marks parameters as
            // available. The JSON is parsed only at launch time, so a bad value surfaces there,
            // not here.
            if ("" != jsonLaunchParam)
            {
                _bIsParamAvailable = true;
                _jsonLaunchParam = jsonLaunchParam;
            }
            else
            {
                _bIsParamAvailable = false;
                _jsonLaunchParam = "";
            }
            // The result is true in every case.
            return true;
        }

        private static bool UriIsValidForLaunch(string retryUri)
        {
            return !String.IsNullOrEmpty(retryUri);

        }

        private String GetIcaFileFromUrl(String launchUri, bool allowCredUi, String transactionId)
        {
            try
            {

                // A fresh DTO is built on each call, so the timestamp is current and no share-file
                // data carries over from an earlier launch.
                global::DeliveryServicesClient.ReceiverLaunchParametersDTO.ReceiverLaunchParametersDto launchParams = GetIcaLaunchParams();
                // The transaction id also serves as the cancellation token for this launch.
                launchParams.LaunchCancellationToken = transactionId;
                IIcaFileResponse response;

                // A parse failure is logged and the launch goes ahead without share-file data.
                // JSON that is the literal null yields a null list; reading its Count then throws,
                // and that exception lands in the same catch.
                try
                {
                    if (_bIsParamAvailable)
                    {
                        String strShareFileData = "";
                        List<LaunchParam> parsedLaunchParams = JsonConvert.DeserializeObject<List<LaunchParam>>(_jsonLaunchParam);
                        // Only the first element is used. For
                        // [{"shareFileData":"a"},{"shareFileData":"b"}] the value is "a", and an
                        // empty array sends "".
                        if (parsedLaunchParams.Count > 0)
                        {
                            strShareFileData = parsedLaunchParams.ElementAt(0).ShareFileData;
                        }
                        
                        launchParams.ShareFileData = strShareFileData;

                        Dazzle.Logger.Tracer.DServices.Error("Updated launch parameter with: {0}", strShareFileData);
                    }
                }
                catch (Exception exception)
                {
                    Dazzle.Logger.Tracer.DServices.Error("Exception while parsing the Json with message : {0}", exception.Message);
                }
                
                // The parent provider's friendly name goes with the request.
                response = _icaWebService.GetIcaFile(allowCredUi, _parentProvider.FriendlyName, transactionId, new Uri(launchUri), launchParams);
                if (response.Status == ResponseStatus.Success)
                {
                    switch (response.LaunchStatus)
                    {
                        case IcaLaunchResponseStatus.OK:
                            Tracer.DServices.Trace("Successfully able to add startIDFCD info in Icafile. ResourceLaunch_IcafileDownloadComplete");
                            Tracer.DServices.AOLogUserActivityInfo(Config.SupportabilityPrefix + Config.SupportabilityLaunch +" ICA file downloaded successfully");
                            return response.IcaFile;
                        // The retry span is the server's retry time minus the local clock. It is
                        // negative if that time has already passed. The retry key is the retry URI
                        // as text, for the caller to pass back as retryUrl.
                        case IcaLaunchResponseStatus.Retry:
                            //Client changes to add the retry capabilities
                            throw new RetryException { retrySpan = response.RetryTime - DateTime.Now, retryKey = response.RetryUri.ToString(), retryReason = response.RetryReason };
                        default:
                            throw new InvalidOperationException("This should not be possible.");
                    }
                }
                // Crash here as failing to launch a resource indicates a bug in Delivery Services and in any case launch with an unknown URL will always fail.
                Tracer.DServices.AOLogUserActivityError(Config.SupportabilityPrefix + Config.SupportabilityLaunch + " ICA file download failed. Reason: " + response.Status);
                // Any non-success status is logged, then turned into the exception that
                // CommsErrorConverter builds for this provider.
                throw CommsErrorConverter.Convert(response, _parentProvider);
            }
            catch (Dazzle.Model.Authentication.DSAuthException e)
            {
                Tracer.DServices.AOLogUserActivityError(Config.SupportabilityPrefix + Config.SupportabilityLaunch + " ICA file download failed. Exception - "+ e.Message);
                // Authentication exceptions from the service call are converted the same way.
                // Other exception types propagate unchanged.
                throw CommsErrorConverter.Convert(e, _parentProvider);
            }
        }

        private static ReceiverLaunchParametersDto GetIcaLaunchParams()
        {
            // The machine name serves as both the client name and the device id. The display type
            // is always Seamless.
            return new ReceiverLaunchParametersDto
            {
                ClientName = Environment.MachineName,
                ClientAddress = HostIPAddr.GetClientIPAddress(),
                Display = DisplayTypeDto.Seamless,
                DeviceId = Environment.MachineName,
                ShowDesktopViewer = Config.UseDesktopViewer,
                StartIfdcd = getCurrentTimeSinceEpoch()
            };
        }

        /// <summary>
        /// Gives the milliseconds since 1970-01-01 UTC as a whole-number string. For example, 1.5
        /// seconds after the epoch yields "1500", because the "0" format drops the fraction by
        /// rounding and adds no group separators.
        /// </summary>
        public static string getCurrentTimeSinceEpoch()
        {
            var epochTimeSpan = DateTime.UtcNow - new DateTime(1970, 1, 1);
            var totalMilliseconds = epochTimeSpan.TotalMilliseconds;
            return $"{totalMilliseconds:0}"; // used to convert in string
        }

        /// <summary>
        /// This only checks for null or empty. Absolute-URI form is not checked here.
        /// </summary>
        private static void ValidateUrlForLaunch(string launchUrl)
        {
            if (string.IsNullOrEmpty(launchUrl))
            {
                throw new ArgumentException($"Either launchUrl or retryUrl must be a valid absolute Uri, Invalid LaunchUrl:{launchUrl}", nameof(launchUrl));
            }

        }
    }
}
