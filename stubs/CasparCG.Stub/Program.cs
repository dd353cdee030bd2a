// Stand-in for a CasparCG server (a playout renderer, not rebuilt): starts AmcpServer on
// 127.0.0.1. Arguments: the port, and optionally the number of channels (1 unless given).
using System;
using System.Threading;

namespace CasparCG.Stub
{
    internal static class Program
    {
        private static void Main(string[] args)
        {
            if (args.Length < 1 || !int.TryParse(args[0], out int port))
            {
                Console.WriteLine("Usage: CasparCG.Stub <port> [channels]");
                return;
            }

            int channels = args.Length > 1 ? int.Parse(args[1]) : 1;
            var server = new AmcpServer(port, channels);
            server.Start();
            Console.WriteLine($"CasparCG stand-in on 127.0.0.1:{server.Port}, channels 1 to {channels}. Ctrl+C ends it.");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
