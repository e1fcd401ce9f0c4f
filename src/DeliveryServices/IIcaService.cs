using DeliveryServicesClient.ReceiverLaunchParametersDTO;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    /// Responsible for interacting with a delivery services store server to fulfil package consumers'
    /// requests
    /// </summary>
    public interface IIcaService
    {
        /// <summary>
        /// Gets an Ica file by making a request to a Delivery Services web service
        /// </summary>
        /// <param name="allowCredUi">Determines if UI Should be displayed if credentials are needed</param>
        /// <param name="displayName">Friendly name of the Delivery Services store, used in credential username interface if required</param>
        /// <param name="launchUri">The http request uri</param>
        /// 
        /// <param name="launchParameters">(optional) Ica launch parameters</param>
        /// <returns>IcaFileResponse instance which contains details of the request for an Ica file</returns>
        IIcaFileResponse GetIcaFile(bool allowCredUi, string displayName, string transactionId, System.Uri launchUri, ReceiverLaunchParametersDto launchParameters);
    }
}
