namespace Dazzle.BaseClassLibrary.SessionLaunchEvent
{
    /// <summary>
    /// The host's analytics properties of a session launch, handed to a reconnect. Its members come
    /// with the code that uses them.
    /// </summary>
    public class SessionLaunchAnalyticsProperties
    {
    }
}
