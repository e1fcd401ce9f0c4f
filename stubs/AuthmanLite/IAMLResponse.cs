// Stand-in for the AuthmanLite controller's response interface.
namespace AuthmanLite
{
    public interface IAMLResponse
    {
        /// <summary>
        /// Empty when the server answered; otherwise the code of the failure.
        /// </summary>
        string ErrorCode { get; }

        string ErrorMsg { get; }

        /// <summary>
        /// JSON with "statusCode", "headers" (a JSON string) and a base64 "body"; empty on failure.
        /// </summary>
        string Response { get; }

        string Token { get; }
    }
}
