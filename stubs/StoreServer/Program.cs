// Stands in for a Delivery Services store server: `mono StoreServer.exe <port> <data file>` serves the
// store until the process is killed.
using System;
using System.IO;
using System.Threading;

namespace StoreServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: mono StoreServer.exe <port> [<data file>]");
                Environment.Exit(2);
            }
            string dataFile = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "store.xml");
            var server = new StoreServer();
            server.Start(int.Parse(args[0]), dataFile);
            Console.WriteLine("Store stand-in at " + server.BaseUrl + "Obrotro/Store/discovery");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
