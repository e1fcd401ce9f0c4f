/*
 * Declares one operation that enumerates sessions at a given URI from session parameters, taking a
 * credential-UI flag and a store display name, and returning a session enumeration response.
 */
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionParameters;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionState;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using System;

namespace Dazzle.DeliveryServicesClient.DeliveryServices
{
    public interface ISessionService
    {
        SessionEnumerationResponse EnumerateSessions(bool allowCredUi, string displayName, Uri sessionUri, SessionParametersDto sessionParameters);
    }
}
