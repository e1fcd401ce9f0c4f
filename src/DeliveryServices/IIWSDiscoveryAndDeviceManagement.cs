/*
 * Declares the calls that fetch the push-events and device-management endpoint lists and the calls
 * that manage a device or deregister an application. Every call takes allowCredUi and returns a
 * response object whose status the caller inspects.
 */
using System;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public interface IIWSDiscoveryAndDeviceManagement
    {
        PushEventsEndpointsServiceResponse GetPushEventsEndpoints(bool allowCredUi, string displayName, Uri PushEventsEndpointService);
        DeviceManagementEndpointsServiceResponse GetDeviceManagementEndpoints(bool allowCredUi, string displayName, Uri DeviceManagementEndpointsService);
        IDeviceManagementResponse IWSManageDevice(bool allowCredUi, Uri DeviceManagementUrl, string customerId, string instanceId, string userId, string requestBody);
        IApplicationDeregistrationResponse IWSDeregisterApplication(bool allowCredUi, Uri ApplicationDeregistrationUrl, string customerId, string instanceId, string userId, string applicationIdentifier ,string id);
    }
}
