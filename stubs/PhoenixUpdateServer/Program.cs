// Starts the stand-in update server of 003 (see UpdateServer.cs):
//   PhoenixUpdateServer.exe <folder> [prefix, default http://127.0.0.1:5080/]
using System;
using System.Threading;

namespace PhoenixUpdateServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: PhoenixUpdateServer.exe <folder> [http://127.0.0.1:5080/]");
                return 1;
            }

            var prefix = args.Length > 1 ? args[1] : "http://127.0.0.1:5080/";
            var server = new UpdateServer(args[0], prefix);
            server.Start();
            Console.WriteLine($"Serving {args[0]} at {prefix}");
            Thread.Sleep(Timeout.Infinite);
            return 0;
        }
    }
}
