namespace Dazzle.DeliveryServicesClient
{
    /// <summary>
    /// This class declares the Inactivity args used in storefrontauthluncher.
    /// </summary>
    public class InactivityLogOffArgs
    {
        /// <summary>
        /// Plain data for the logoff flow; nothing here is validated.
        /// </summary>
        public bool PromptUser;
        public string CallbackId;
        public string ConfigURL;
        public bool ExplicitLogoff;
    }
}
