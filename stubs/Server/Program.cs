// Stand-in for the app's web backend and licence server (not the real servers): runs BackendServer
// on loopback until Ctrl+C (or the process is ended).
// dotnet run --project stubs/Server -- [--port N] [--data DIR]
using System;
using System.IO;
using System.Threading;

namespace Server
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 18080;
            string data = Path.Combine(Path.GetTempPath(), "games-server-data");
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port")
                    port = int.Parse(args[i + 1]);
                else if (args[i] == "--data")
                    data = args[i + 1];
                else
                    throw new ArgumentException("unknown option " + args[i]);
            }
            using var server = new BackendServer();
            server.Start(port, data);
            Console.WriteLine("Serving " + server.Url + " (data: " + server.DataDir + ")");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
    }
}
