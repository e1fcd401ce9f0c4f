/*
 * Asks the session service for the user's sessions for this machine, using the machine name as
 * both client name and device id. Whether active sessions are included, and not only disconnected
 * ones, depends on the background flag and the reconnect-all setting. Authentication failures are
 * converted using the parent provider, and the parent's friendly name is passed with the request.
 */
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionParameters;
using Obrotro.DeliveryServices.ResourcesCommon.Contract.DataTransferObjects.SessionState;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.Model.Authentication;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Dazzle.DeliveryServicesClient
{
    public class SessionProvider : ISessionProvider
    {
        private readonly ISessionService _deliveryServices;
        private readonly string _logPrefix;
        private readonly IDeliveryServicesProvider _parentProvider;

        public SessionProvider(ISessionService service, string logPrefix, IDeliveryServicesProvider parentProvider)
        {
            _deliveryServices = service;
            _logPrefix = logPrefix;
            _parentProvider = parentProvider;
        }

        public ResponseStatus EnumerateSessions(bool allowCredUi, Uri baseServiceUri, out IList<SessionDto> sessions, bool backgroundReconnect = false)
        {
            using (Tracer.DServices.Block("{0} EnumerateSessions", _logPrefix))
            {
                try
                {
                    SessionParametersDto parameters = null;

                    // These branches only write trace lines; the request parameters are decided
                    // below.
                    if (backgroundReconnect)
                    {
                        Tracer.DServices.Trace("Reconnecting only disconnected sessions in the background");
                    }
                    else if (!Config.WorkspaceControlReconnectAll)
                    {
                        Tracer.DServices.Trace("Reconnecting only disconnected sessions");
                    }

                    // Active sessions are included only for a foreground call with
                    // WorkspaceControlReconnectAll on. A background call always asks for
                    // disconnected sessions only.
                    parameters = new()
                    {
                        ClientName = Environment.MachineName,
                        DeviceId = Environment.MachineName,
                        IncludeActiveSessions = !backgroundReconnect && Config.WorkspaceControlReconnectAll
                    };

                    SessionEnumerationResponse response = _deliveryServices.EnumerateSessions(allowCredUi, _parentProvider.FriendlyName, baseServiceUri, parameters);

                    // Copies the response's sessions into a list for the out parameter.
                    sessions = response.Sessions.ToList();

                    return response.Status;
                }
                catch (DSAuthException ex)
                {
                    // Only DSAuthException is converted here; any other exception passes through
                    // as it is. On any exception the out parameter is never assigned.
                    throw CommsErrorConverter.Convert(ex, _parentProvider);
                }
            }
        }
    }
}
