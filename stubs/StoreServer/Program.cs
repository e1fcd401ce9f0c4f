// Stands in for a Delivery Services store server: `mono StoreServer.exe <port> <data file>` serves the
// store until the process is killed.
using System;
using System.Threading;

namespace StoreServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: mono StoreServer.exe <port> <data file>");
                Environment.Exit(2);
            }
            var server = new StoreServer();
            server.Start(int.Parse(args[0]), args[1]);
            Console.WriteLine("Store stand-in at " + server.BaseUrl + "Obrotro/Store/discovery");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
