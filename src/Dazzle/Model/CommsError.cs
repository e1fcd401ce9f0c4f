/*
 * Turns a failed store request into an exception. Each public constructor takes a subset of the
 * reason fields and forwards to one private constructor, which sets every property once, so
 * nothing changes after construction. A reason that a constructor does not take stays null or
 * false.
 */
using System;

namespace Dazzle.Model
{
    /// <summary>
    /// A request to a store failed. Carries what the host needs to tell the user why.
    /// </summary>
    public class CommsError : Exception
    {
        /// <summary>
        /// Null when a constructor that takes no credentials failure was used, such as the
        /// certificate or error-code ones.
        /// </summary>
        public CredentialsFailure? CredentialsFailure { get; }

        /// <summary>
        /// Null unless one of the three constructors taking an ErrorType was used.
        /// </summary>
        public ErrorType? ErrorType { get; }

        /// <summary>
        /// The raw error code from the server or the network layer, when there is one.
        /// </summary>
        public string ErrorCode { get; }

        /// <summary>
        /// True only through the constructor that takes this flag directly; every other constructor
        /// passes false.
        /// </summary>
        public bool IsCertificateError { get; }

        /// <summary>
        /// When true, the host shows a generic "could not contact store" message.
        /// </summary>
        public bool ShowAsCouldNotContactStore { get; }

        public CommsError(object origin, string message, CredentialsFailure credentialsFailure)
            : this(message, credentialsFailure, null, null, null, false, false)
        {
        }

        public CommsError(object origin, string message, CredentialsFailure credentialsFailure, Exception innerException, bool wasCancelled)
            : this(message, credentialsFailure, innerException, null, null, false, false)
        {
        }

        public CommsError(object origin, string message, bool isCertificateError)
            : this(message, null, null, null, null, isCertificateError, false)
        {
        }

        public CommsError(object origin, string message, string errorCode)
            : this(message, null, null, null, errorCode, false, false)
        {
        }

        public CommsError(object origin, string message, CredentialsFailure credentialsFailure, ErrorType errorType)
            : this(message, credentialsFailure, null, errorType, null, false, false)
        {
        }

        public CommsError(object origin, string message, CredentialsFailure credentialsFailure, Exception innerException, ErrorType errorType, bool showAsCouldNotContactStore)
            : this(message, credentialsFailure, innerException, errorType, null, false, showAsCouldNotContactStore)
        {
        }

        public CommsError(object origin, string message, CredentialsFailure credentialsFailure, Exception innerException, ErrorType errorType, string errorCode, bool showAsCouldNotContactStore)
            : this(message, credentialsFailure, innerException, errorType, errorCode, false, showAsCouldNotContactStore)
        {
        }

        /// <summary>
        /// The nullable parameters let an overload leave a reason unset. A plain enum default would
        /// read as a real reason: default(CredentialsFailure) is InvalidCredentials.
        /// </summary>
        private CommsError(string message, CredentialsFailure? credentialsFailure, Exception innerException,
            ErrorType? errorType, string errorCode, bool isCertificateError, bool showAsCouldNotContactStore)
            : base(message, innerException)
        {
            CredentialsFailure = credentialsFailure;
            ErrorType = errorType;
            ErrorCode = errorCode;
            IsCertificateError = isCertificateError;
            ShowAsCouldNotContactStore = showAsCouldNotContactStore;
        }
    }
}
