/*
 * Turns failed delivery-service results into exception objects, mostly CommsError, that carry the
 * provider, a message, a CredentialsFailure and sometimes an ErrorType or an error code. There are
 * three inputs: authentication exceptions, processed responses, and AML responses. Authentication
 * exceptions are mapped through ToCredentialsFailure. Processed responses go through a static
 * table of factory lambdas keyed by ResponseStatus, and a successful response yields null. AML
 * responses are switched on their parsed numeric code and report cancellation through a ref flag.
 * The only shared state is the read-only table, which is built once when the type is initialized.
 */
using System;
using System.Collections.Generic;
using Dazzle.BaseClassLibrary.Registry;
using Dazzle.DeliveryServicesClient.DeliveryServices;
using Dazzle.DeliveryServicesClient.DeliveryServices.Responses;
using Dazzle.Logger;
using Dazzle.Model;
using Dazzle.Model.Authentication;
using AuthmanLite;

namespace Dazzle.DeliveryServicesClient
{
    public static class CommsErrorConverter
    {
        /// <summary>
        /// The cancelled flag is true for Cancelled or UserCancelled. Both values reach the default
        /// branch of ToCredentialsFailure, so their cancel state travels only through this boolean.
        /// </summary>
        public static Exception Convert(DSAuthException authenticationException, IProvider parentProvider)
        {
            var cancelled = authenticationException.AuthenticationResult == Obrotro.DeliveryServices.Clients.AuthManager.AuthenticationResult.Cancelled
                || authenticationException.AuthenticationResult == Obrotro.DeliveryServices.Clients.AuthManager.AuthenticationResult.UserCancelled;
            // The message uses the enum name, for example "Authentication failed:
            // InvalidCredentials". The original exception is passed along with the mapped failure.
            return new CommsError(parentProvider, $"Authentication failed: {authenticationException.AuthenticationResult.ToString()}",
                ToCredentialsFailure(authenticationException.AuthenticationResult), authenticationException, cancelled);
        }

        /// <summary>
        /// Only two results get their own failure: InvalidCredentials maps to InvalidCredentials
        /// and Aborted maps to UserCancelled. Every other result maps to
        /// UnknownSessionCreationFailure.
        /// </summary>
        private static CredentialsFailure ToCredentialsFailure(Obrotro.DeliveryServices.Clients.AuthManager.AuthenticationResult authenticationResult)
        {
            switch (authenticationResult)
            {
                case Obrotro.DeliveryServices.Clients.AuthManager.AuthenticationResult.InvalidCredentials:
                    return CredentialsFailure.InvalidCredentials;
                case Obrotro.DeliveryServices.Clients.AuthManager.AuthenticationResult.Aborted:
                    return Model.CredentialsFailure.UserCancelled;
                default:
                    return Model.CredentialsFailure.UnknownSessionCreationFailure;
            }
        }

        /// <summary>
        /// Each entry is a lambda, so every lookup builds a new exception for the given provider.
        /// Only the GeneralError, RequestTimeout and NetworkError entries read the response:
        /// GeneralError reads ShowAsCouldNotContactStore, and the other two read WinHttpErrorCode.
        /// Success has no entry because Convert returns before the lookup. A status with no entry
        /// makes Convert throw. The initializer adds keys one by one, so a repeated key would throw
        /// while the type initializes.
        /// </summary>
        private static readonly Dictionary<ResponseStatus, Func<IProvider, IProcessedResponse, Exception>> ResponseStatusToCommsError = new Dictionary<ResponseStatus, Func<IProvider, IProcessedResponse, Exception>>
        {
            { ResponseStatus.UserCancelled, (provider, resp) => new CommsError(provider, "Request failed: User Cancelled", CredentialsFailure.UserCancelled) },
            { ResponseStatus.CertificateError, (provider, resp) => new CommsError(provider, "Request failed: Certificate error", true) },
            { ResponseStatus.GeneralError, (provider, resp) =>
                new CommsError(provider, "Request failed: General error", CredentialsFailure.InvalidCredentials, null, ErrorType.RuntimeAuthorizationFailure, resp.ShowAsCouldNotContactStore)
            },
            { ResponseStatus.AppRemoved, (provider, resp) => new CommsError(provider, "Request failed:AppRemoved", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureAppRemoved) },
            { ResponseStatus.UnavailableDesktop, (provider, resp) => new CommsError(provider, "Request failed:UnavailableDesktop", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureNoSessionExists) },
            { ResponseStatus.SessionLimitExceeded, (provider, resp) => new CommsError(provider, "Request failed: Active session limit exceeded", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureSessionLimitReached) },
            { ResponseStatus.NotLicensed, (provider, resp) => new CommsError(provider, "Request failed: NotLicensed", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureNotLicensed) },
            { ResponseStatus.CouldNotConnectToWorkstation, (provider, resp) => new CommsError(provider, "Request failed: CouldNotConnectToWorkstation", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureConnectionErrorVDAConnection) },
            { ResponseStatus.WorkstationInMaintenance, (provider, resp) => new CommsError(provider, "Request failed: WorkstationInMaintenance", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureConnectionErrorVDAMaintenanceMode) },
            { ResponseStatus.AuthDomainChanged, (provider, resp) => new CommsError(provider, "Auth Domain has changed", CredentialsFailure.HslPovUnsupported) },
            { ResponseStatus.CredentialsError, (provider, resp) => new CommsError(provider, "Request failed: Unauthorized error", CredentialsFailure.UsingDefaultAccount) },
            { ResponseStatus.ServiceUnavailable, (provider, resp) => new CommsError(provider, "Request failed: ServiceUnavailable error", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureDesktopServiceUnavailable) },
            { ResponseStatus.RequestTimeout, (provider, resp) => new CommsError(provider, "Request failed: RequestTimeout error", CredentialsFailure.InvalidCredentials, null, ErrorType.SessionActivationFailureDesktopRequestTimeout, resp.WinHttpErrorCode.ToString(), false) },
            { ResponseStatus.ResourceDisabled, (provider, resp) => new CommsError(provider, "Request failed: ResourceDisabled error", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureDesktopResourceDisabled) },
            { ResponseStatus.ResourceNotFound, (provider, resp) => new CommsError(provider, "Request failed: ResourceNotFound error", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureDesktopResourceNotFound) },
            { ResponseStatus.NoConnectionToVda, (provider, resp) => new CommsError(provider, "Request failed: NoConnectionToVda error", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureNoConnectionToVda) },
            { ResponseStatus.PrepareResultFailed, (provider, resp) => new CommsError(provider, "Request failed: PrepareResultFailed error", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailurePrepareResultFailed) },
            { ResponseStatus.PrepareResultOverload, (provider, resp) => new CommsError(provider, "Request failed: PrepareResultOverload error", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailurePrepareResultOverload) },
            { ResponseStatus.PrepareResultCredsNotSupported, (provider, resp) => new CommsError(provider, "Request failed: PrepareResultCredsNotSupported error", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailurePrepareResultCredsNotSupported) },
            { ResponseStatus.ProtocolMismatch, (provider, resp) => new CommsError(provider, "Request failed: ProtocolMismatch error", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureDesktopProtocolMismatch) },
            { ResponseStatus.MaxTotalInstancesExceeded, (provider, resp) => new CommsError(provider, "Request failed: MaxTotalInstancesExceeded error", CredentialsFailure.InvalidCredentials, ErrorType.MaxTotalInstancesExceeded) },
            { ResponseStatus.MaxPerUserInstancesExceeded, (provider, resp) => new CommsError(provider, "Request failed: MaxPerUserInstancesExceeded error", CredentialsFailure.InvalidCredentials, ErrorType.MaxPerUserInstancesExceeded) },
            { ResponseStatus.MaxPerMachineInstancesExceeded, (provider, resp) => new CommsError(provider, "Request failed: MaxPerMachineInstancesExceeded error", CredentialsFailure.InvalidCredentials, ErrorType.MaxPerMachineInstancesExceeded) },
            { ResponseStatus.MaxPerEntitlementInstancesExceeded, (provider, resp) => new CommsError(provider, "Request failed: MaxPerEntitlementInstancesExceeded error", CredentialsFailure.InvalidCredentials, ErrorType.MaxPerEntitlementInstancesExceeded) },
            { ResponseStatus.UnavailableAppProtectedDesktop, (provider, resp) => new CommsError(provider, "Request failed: UnavailableAppProtectedDesktop", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureAppProtectedDesktopUnavailable) },
            { ResponseStatus.ApplicationDisabled, (provider, resp) => new CommsError(provider, "RequestFailed: Resource is disabled", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureResourceDisabled) },
            { ResponseStatus.SpinUpFailed, (provider, resp) => new CommsError(provider, "RequestFailed: VDA power on failed", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureVDAPowerOnFailed) },
            { ResponseStatus.GeneralFail, (provider, resp) => new CommsError(provider, "Request failed: GeneralFail", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureRetryLimitExceeded) },
            { ResponseStatus.NoSessionToReconnect, (provider, resp) => new CommsError(provider, "Request failed: NoSessionToReconnect", CredentialsFailure.InvalidCredentials, ErrorType.SessionActivationFailureNoSessionToReconnect) },
            { ResponseStatus.NetworkError, (provider, resp) => new CommsError(provider, "Request failed: Network error", CredentialsFailure.InvalidCredentials, null, ErrorType.SessionActivationFailureNetworkConnectionError, resp.WinHttpErrorCode.ToString(), false) },
        };

        /// <summary>
        /// A null result means success, so callers can test for null instead of catching.
        /// parentProvider is handed unchanged to the CommsError, including when it is left at its
        /// default of null.
        /// </summary>
        public static Exception Convert(IProcessedResponse response, IProvider parentProvider = null)
        {
            if (response.Status == ResponseStatus.Success)
            {
                return null;
            }

            Func<IProvider, IProcessedResponse, Exception> getCommsError;

            if (ResponseStatusToCommsError.TryGetValue(response.Status, out getCommsError))
            {
                // The "as" cast yields null for responses that are not IcaFileResponse, and "?."
                // then yields a null code. This keeps the override below limited to ICA file
                // responses.
                var icaErrorCode = (response as IcaFileResponse)?.ErrorCode;
                // A GeneralError that carries an ICA error code bypasses its table entry. It keeps
                // the same credentials failure, ErrorType and store flag, but adds the code and a
                // distinct message, which is also traced.
                if (response.Status == ResponseStatus.GeneralError && !string.IsNullOrEmpty(icaErrorCode))
                {
                    Tracer.Launch.Trace("General error with extended errorId: " + icaErrorCode);
                    return new CommsError(parentProvider, "Request failed: General error with extended errorId",
                        CredentialsFailure.InvalidCredentials, null, ErrorType.RuntimeAuthorizationFailure, icaErrorCode, response.ShowAsCouldNotContactStore);
                }
                // All other mapped statuses use their table lambda, including a GeneralError whose
                // code is null or empty.
                return getCommsError(parentProvider, response);
            }

            // This is reached only for a status that is neither Success nor in the table, and no
            // message is given.
            throw new ArgumentOutOfRangeException();
        }
        /// <summary>
        /// The web service object stands in as the provider for every CommsError built here.
        /// wasCancelled is only ever set to true, on the cancellation branches, so the caller must
        /// initialize it and it keeps its prior value otherwise.
        /// </summary>
        public static Exception ConvertAMLResponseToException(IBasicDeliveryWebServiceWithToken dws, IAMLResponse amlResponse, string url, ref bool wasCancelled)
        {
            int amlErrorCode;
            // The TryParse result is ignored: a missing or non-numeric code leaves amlErrorCode at
            // 0, which reaches the default branch.
            int.TryParse(amlResponse.ErrorCode, out amlErrorCode);
            
            CommsError error;
            switch (amlErrorCode)
            {
                // Code 6 depends on global controller state: during a silent login it is treated
                // as a cancellation and raises the flag. Otherwise it reports UsingDefaultAccount
                // without touching the flag.
                case 6:
                    if (AuthmanLiteController.GetInstance().IsSilentLoginInProgress)
                    {
                        error = new CommsError(dws, amlResponse.ErrorMsg, CredentialsFailure.UserCancelled);
                        wasCancelled = true;
                    }
                    else
                    {
                        error = new CommsError(dws, amlResponse.ErrorMsg, CredentialsFailure.UsingDefaultAccount);
                    }
                    break;

                // Codes 8 and 49 are both treated as a user cancellation and raise the flag.
                case 8:
                case 49:
                    error = new CommsError(dws, amlResponse.ErrorMsg, CredentialsFailure.UserCancelled);
                    wasCancelled = true;
                    break;

                case 46:
                    error = new CommsError(dws, amlResponse.ErrorMsg, CredentialsFailure.HslPovUnsupported);
                    break;

                // Code 1000 passes the raw ErrorCode string to CommsError instead of a
                // CredentialsFailure value.
                case 1000:
                    error = new CommsError(dws, amlResponse.ErrorMsg, amlResponse.ErrorCode);
                    break;

                // The default branch also covers the 0 left by an unparsable code. The method
                // therefore returns a non-null error for every input.
                default:
                    error = new CommsError(dws, amlResponse.ErrorMsg, CredentialsFailure.UnknownSessionCreationFailure);
                    break;
            }

            return error;
        }

    }
}
