namespace Dazzle.Model
{
    /// <summary>
    /// The outcome of a leasing call-home request.
    /// </summary>
    public class CallHomeResponseState
    {
        /// <summary>
        /// The body of the reply; null when it had none.
        /// </summary>
        public byte[] ResponseBytes { get; set; }

        /// <summary>
        /// The name of the reply's ResponseStatus.
        /// </summary>
        public string ResponseStatus { get; set; }

        /// <summary>
        /// Success, or NoContent for a reply without a body.
        /// </summary>
        public bool IsSuccessfulResponse()
        {
            return ResponseStatus == "Success" || ResponseStatus == "NoContent";
        }
    }
}
