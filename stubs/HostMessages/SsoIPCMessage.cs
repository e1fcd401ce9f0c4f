// Stand-in for the workspace client SDK's single sign-on IPC message that ISSOProvider
// implementations fill: only the fields they set and the status codes they use. The host sends it
// on; nothing here does.
namespace Obrotro.Workspace.Client.SDK
{
    public struct SsoIPCMessage
    {
        public string ErrorMessage;
        public int ErrorCode;
        public string Address;
        public string SecondaryToken;
        public string Data;
        public string UserName;

        /// <summary>
        /// The codes CemSsoProvider sets as numbers: 0 success, 5 a response without a token, 2 no
        /// response.
        /// </summary>
        public enum Status
        {
            NoError = 0,
            InternalServerError = 2,
            AccessDenied = 5
        }
    }
}
