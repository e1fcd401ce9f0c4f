using System;
using System.Collections.Generic;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionState;

namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// Returns sessions through the out list and reports the outcome as the return value.
    /// </summary>
    public interface ISessionProvider
    {
        //Returns a list of sessions.  This is a move towards a purely stateless model.
        ResponseStatus EnumerateSessions(bool allowCredUi, Uri baseServiceUri,out IList<SessionDto> sessions, bool backgroundReconnect = false);
    }
}
