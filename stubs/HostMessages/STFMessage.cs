// Stand-in for the host's single sign-on IPC message that CemSsoProvider fills: only the fields it
// sets. The host sends it on; nothing here does.
namespace Dazzle.Model
{
    public struct STFMessage
    {
        public string ErrMsg;
        public int ErrCode;
        public string SecondaryToken;
        public string ShareFileData;
        public string UserName;
    }
}
