namespace Dazzle.Model
{
    /// <summary>
    /// A gateway the store offers. Its members come with the code that uses them.
    /// </summary>
    public class Gateway
    {
    }
}
