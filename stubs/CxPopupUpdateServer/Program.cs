// Starts the stand-in update server of 026 (see UpdateServer.cs):
//   CxPopupUpdateServer.exe <catalogue.xml> [base address, default http://127.0.0.1:8733/]
using System;
using System.Threading;

namespace CxPopupUpdateServer
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.Error.WriteLine("usage: CxPopupUpdateServer.exe <catalogue.xml> [http://127.0.0.1:8733/]");
                return 1;
            }

            var baseAddress = args.Length > 1 ? args[1] : UpdateServer.DefaultBaseAddress;
            using (var server = new UpdateServer(Catalogue.Load(args[0]), baseAddress))
            {
                server.Start();
                Console.WriteLine($"Serving {args[0]} at {baseAddress}");
                Thread.Sleep(Timeout.Infinite);
            }

            return 0;
        }
    }
}
