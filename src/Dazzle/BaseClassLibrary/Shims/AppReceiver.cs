using System.Text;
using Dazzle.DeliveryServicesClient;

namespace Dazzle.BaseClassLibrary.Shims
{
    /// <summary>
    /// Calls into the receiver, which knows the user's primary store.
    /// </summary>
    public static class AppReceiver
    {
        /// <summary>
        /// Fills primaryStoreID, whose capacity is size characters, with the service record id of
        /// the primary store.
        /// </summary>
        public static void GetPrimaryStore(StringBuilder primaryStoreID, int size)
        {
            NativeMethods.GetPrimaryStore(primaryStoreID, size);
        }
    }
}
