namespace Dazzle.Model
{
    /// <summary>
    /// The store's beacons for proximity detection. Its members come with the code that uses them.
    /// </summary>
    public class Beacons
    {
    }
}
