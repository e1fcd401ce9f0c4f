using System;
using System.Collections.Generic;

namespace Shared
{
    /// <summary>
    /// Named events of the app's flows: the library registers handlers by name and the host raises
    /// them when a flow ends.
    /// </summary>
    public static class EventManager
    {
        private static readonly Dictionary<string, EventHandler> Handlers = new Dictionary<string, EventHandler>();

        public static void Register(string eventName, EventHandler handler)
        {
            lock (Handlers)
            {
                Handlers.TryGetValue(eventName, out EventHandler registered);
                Handlers[eventName] = registered + handler;
            }
        }

        public static void Register(List<string> eventNames, EventHandler handler)
        {
            foreach (string eventName in eventNames)
            {
                Register(eventName, handler);
            }
        }

        /// <summary>
        /// Runs the handlers registered under eventName, in the order they were registered.
        /// </summary>
        public static void Raise(string eventName, object sender, EventArgs e)
        {
            EventHandler handlers;
            lock (Handlers)
            {
                Handlers.TryGetValue(eventName, out handlers);
            }
            handlers?.Invoke(sender, e);
        }
    }

    /// <summary>
    /// Raised as "AddAccountFlowFinished" when a store account has been added.
    /// </summary>
    public class AddAccountFlowFinishedEventArgs : EventArgs
    {
        public string serviceRecordId { get; set; }
    }

    /// <summary>
    /// Raised as "LoginFinished" when the user has signed in to a store.
    /// </summary>
    public class LoginFinishedEventArgs : EventArgs
    {
        public LoginInfo loginInfo { get; set; }
    }
}
