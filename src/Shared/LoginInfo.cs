namespace Shared
{
    /// <summary>
    /// The store a sign-in is for, and where its GACS secondary token comes from.
    /// </summary>
    public class LoginInfo
    {
        public string serviceRecordId { get; set; }
        public string configUrl { get; set; }
        public string authDomain { get; set; }
        public string privateGacsEndPoint { get; set; }
    }
}
