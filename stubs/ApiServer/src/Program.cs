// ApiServer: a stand-in for the shop's cloud API, the HTTP service that the point-of-sale program
// reaches through HttpHelper (appSettings serverUrl and _g_res_images_url). It replaces that
// remote service for development and tests: it listens on http://127.0.0.1:<port>/, keeps its
// state in memory, starts from seed.json beside the program, and answers the client's calls
// with the envelope {"succeed":..,"errmsg":..,"values":..}.
// Written from the client's calls; it is not the real service.
//
// Usage: ApiServer.exe <port> [seed.json]
using System;
using System.IO;
using System.Threading;

namespace ApiServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            int port;
            if (args.Length < 1 || !int.TryParse(args[0], out port) || port <= 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: ApiServer.exe <port> [seed.json]");
                return 2;
            }
            var seedPath = args.Length > 1 ? args[1] : Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "seed.json");

            var server = new Server(seedPath);
            server.Start(port);
            Console.WriteLine("ApiServer listening on " + server.BaseUrl);

            // Runs until Ctrl+C (or SIGTERM through the runtime); standard input is not needed.
            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.WaitOne();
            server.Stop();
            return 0;
        }
    }
}
