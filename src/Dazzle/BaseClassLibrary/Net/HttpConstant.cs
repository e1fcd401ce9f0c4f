namespace Dazzle.BaseClassLibrary.Net
{
    /// <summary>
    /// HTTP header names.
    /// </summary>
    public static class HttpConstant
    {
        /// <summary>
        /// Header carrying the id that ties a request to the client transaction it belongs to.
        /// </summary>
        public const string transactionId = "Obrotro-TransactionId";
    }
}
