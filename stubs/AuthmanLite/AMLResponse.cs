// Stand-in for the AuthmanLite controller's response: what the server sent back, or why nothing came.
namespace AuthmanLite
{
    internal class AMLResponse : IAMLResponse
    {
        public string ErrorCode { get; set; } = string.Empty;

        public string ErrorMsg { get; set; } = string.Empty;

        public string Response { get; set; } = string.Empty;

        public string Token { get; set; }
    }
}
