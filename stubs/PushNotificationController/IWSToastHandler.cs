// Stands in for the host's push notification toasts: no toast is drawn; each text it is asked to
// show is kept, in order, and printed.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace PushNotificationController
{
    public class IWSToastHandler
    {
        public static IWSToastHandler Instance { get; } = new IWSToastHandler();

        /// <summary>
        /// The texts shown so far, oldest first. Lock it to read it while messages arrive.
        /// </summary>
        public List<string> Shown { get; } = new List<string>();

        public Task ShowNotification(string message)
        {
            lock (Shown)
            {
                Shown.Add(message);
            }
            Console.WriteLine("Push notification: " + message);
            return Task.CompletedTask;
        }
    }
}
