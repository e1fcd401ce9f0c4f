using System.Net;

namespace Dazzle.BaseClassLibrary.Net
{
    /// <summary>
    /// An IHttpWebRequest over an HttpWebRequest.
    /// </summary>
    public class LiveHttpWebRequest : IHttpWebRequest
    {
        private readonly HttpWebRequest _request;

        private LiveHttpWebRequest(HttpWebRequest request)
        {
            _request = request;
        }

        public static IHttpWebRequest Wrap(HttpWebRequest request)
        {
            return new LiveHttpWebRequest(request);
        }

        public string UserAgent
        {
            get { return _request.UserAgent; }
            set { _request.UserAgent = value; }
        }
    }
}
