// Stand-in store server (see Server.cs), run as a program: StoreServer [port] [data folder].
using System;
using System.Threading;

namespace StoreServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = args.Length > 0 ? int.Parse(args[0]) : 8090;
            Server server = Server.Start(port, args.Length > 1 ? args[1] : null);
            Console.WriteLine("Stand-in store server on " + server.BaseUrl + " (APPSTORE_BASE_URL=" + server.BaseUrl + "); Ctrl+C stops it.");
            ManualResetEventSlim stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) =>
            {
                e.Cancel = true;
                stop.Set();
            };
            stop.Wait();
            server.Stop();
        }
    }
}
