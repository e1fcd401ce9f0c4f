namespace Dazzle.Model
{
    /// <summary>
    /// The outcome of checking a store URL the user entered: offline (Valid, InvalidUrl) or by
    /// asking the store (the others).
    /// </summary>
    public enum ValidateURLStatus
    {
        Valid,
        InvalidUrl,
        Success,
        Error_URL_InvalidFormat,
        Error_URL_Certificate,
        Error_URL_CommunicationsProblem,
    }
}
