// Stand-in for an SW-P-08 router (a device, not rebuilt): starts RouterServer on 127.0.0.1.
// Argument: the port.
using System;
using System.Threading;

namespace Router.Stub
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.WriteLine("Usage: Router.Stub <port>");
                return;
            }

            var server = new RouterServer(port);
            server.Start();
            Console.WriteLine($"SW-P-08 router stand-in on 127.0.0.1:{server.Port}. Ctrl+C ends it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
