using Obrotro.DeliveryServices.Clients.AuthManager;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Requests;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using DeliveryServicesClient.ReceiverLaunchParametersDTO;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    /// <summary>
    ///     Responsible for interacting with a delivery services store server to fulfil package consumers' requests
    /// </summary>
    public interface IRadeService
    {
        /// <summary>
        ///     Gets an RDP file by making a request to a Delivery Services web service
        /// </summary>
        /// <param name="allowCredUi"></param>
        /// <param name="displayName">Friendly name of the Delivery Services store, used in credential username interface if required</param>
        /// <param name="launchUri">The http request uri</param>
        /// <param name="launchParameters">(optional) Rede launch parameters</param>
        /// <returns>IRadFileResponse instance which contains details of the request for a Rad file</returns>
        IRadFileResponse GetRadeFile(bool allowCredUi, string displayName, System.Uri launchUri, ReceiverLaunchParametersDto launchParameters);
    }
}
