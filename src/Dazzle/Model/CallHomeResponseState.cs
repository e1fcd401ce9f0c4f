namespace Dazzle.Model
{
    /// <summary>
    /// The outcome of a leasing call-home request. Its members come with the code that uses them.
    /// </summary>
    public class CallHomeResponseState
    {
    }
}
