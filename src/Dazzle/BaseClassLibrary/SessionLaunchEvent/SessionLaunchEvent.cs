namespace Dazzle.BaseClassLibrary.SessionLaunchEvent
{
    /// <summary>
    /// The host's record of one session launch, handed to a reconnect. Its members come with the
    /// code that uses them.
    /// </summary>
    public class SessionLaunchEvent
    {
    }
}
