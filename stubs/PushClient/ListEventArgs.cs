// Stands in for the event data of the push notification client library: one message the hub sent.
// It is here beside the client stand-in, which raises it, because stubs/ can't reference the library.
using System;

namespace Dazzle.BaseClassLibrary.IWS
{
    public class ListEventArgs : EventArgs
    {
        public ListEventArgs(object data)
        {
            Data = data;
        }

        public object Data { get; }
    }
}
