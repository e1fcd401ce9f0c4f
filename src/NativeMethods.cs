/*
 * Binds a native routine that writes a primary store identifier into a caller-supplied UTF-16 text
 * buffer.
 */
using Dazzle.Logger;
using System.Text;
using System.Runtime.InteropServices;

namespace Dazzle.DeliveryServicesClient
{
    static class NativeMethods
    {
        [DllImport("ReceiverShim.dll", CallingConvention = CallingConvention.StdCall, CharSet = CharSet.Unicode)]
        public static extern void GetPrimaryStore([MarshalAs(UnmanagedType.LPWStr)] StringBuilder primaryStoreID, int size);
    }
}
