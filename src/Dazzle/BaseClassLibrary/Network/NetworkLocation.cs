namespace Dazzle.BaseClassLibrary.Network
{
    /// <summary>
    /// Where the device is on the network as a store sees it. Its members come with the code that
    /// uses them.
    /// </summary>
    public class NetworkLocation
    {
    }
}
