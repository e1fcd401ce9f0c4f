namespace Dazzle.Model
{
    /// <summary>
    /// Why a store request failed, as far as signing in is concerned.
    /// </summary>
    public enum CredentialsFailure
    {
        InvalidCredentials,
        UserCancelled,
        UsingDefaultAccount,
        HslPovUnsupported,
        UnknownSessionCreationFailure
    }
}
