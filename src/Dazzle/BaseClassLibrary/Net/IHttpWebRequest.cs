namespace Dazzle.BaseClassLibrary.Net
{
    /// <summary>
    /// An HTTP request, so that code building one can be given another implementation.
    /// </summary>
    public interface IHttpWebRequest
    {
        string UserAgent { get; set; }
    }
}
