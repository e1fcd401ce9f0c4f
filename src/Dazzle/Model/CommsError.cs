using System;

namespace Dazzle.Model
{
    /// <summary>
    /// A request to a store failed. Carries what the host needs to tell the user why.
    /// </summary>
    public class CommsError : Exception
    {
        /// <summary>
        /// The provider or web service whose request failed.
        /// </summary>
        public object Origin { get; }

        public CredentialsFailure? CredentialsFailure { get; }

        public ErrorType? ErrorType { get; }

        /// <summary>
        /// The raw error code from the server or the network layer, when there is one.
        /// </summary>
        public string ErrorCode { get; }

        public bool WasCancelled { get; }

        public bool IsCertificateError { get; }

        /// <summary>
        /// When true, the host shows a generic "could not contact store" message.
        /// </summary>
        public bool ShowAsCouldNotContactStore { get; }

        public CommsError(object origin, string message, CredentialsFailure credentialsFailure)
            : this(origin, message, credentialsFailure, null, null, null, false, false, false)
        {
        }

        public CommsError(object origin, string message, CredentialsFailure credentialsFailure, Exception innerException, bool wasCancelled)
            : this(origin, message, credentialsFailure, innerException, null, null, wasCancelled, false, false)
        {
        }

        public CommsError(object origin, string message, bool isCertificateError)
            : this(origin, message, null, null, null, null, false, isCertificateError, false)
        {
        }

        public CommsError(object origin, string message, string errorCode)
            : this(origin, message, null, null, null, errorCode, false, false, false)
        {
        }

        public CommsError(object origin, string message, CredentialsFailure credentialsFailure, ErrorType errorType)
            : this(origin, message, credentialsFailure, null, errorType, null, false, false, false)
        {
        }

        public CommsError(object origin, string message, CredentialsFailure credentialsFailure, Exception innerException, ErrorType errorType, bool showAsCouldNotContactStore)
            : this(origin, message, credentialsFailure, innerException, errorType, null, false, false, showAsCouldNotContactStore)
        {
        }

        public CommsError(object origin, string message, CredentialsFailure credentialsFailure, Exception innerException, ErrorType errorType, string errorCode, bool showAsCouldNotContactStore)
            : this(origin, message, credentialsFailure, innerException, errorType, errorCode, false, false, showAsCouldNotContactStore)
        {
        }

        private CommsError(object origin, string message, CredentialsFailure? credentialsFailure, Exception innerException,
            ErrorType? errorType, string errorCode, bool wasCancelled, bool isCertificateError, bool showAsCouldNotContactStore)
            : base(message, innerException)
        {
            Origin = origin;
            CredentialsFailure = credentialsFailure;
            ErrorType = errorType;
            ErrorCode = errorCode;
            WasCancelled = wasCancelled;
            IsCertificateError = isCertificateError;
            ShowAsCouldNotContactStore = showAsCouldNotContactStore;
        }
    }
}
