// Stand-in for an SW-P-08 router, which is a device and is not rebuilt: a plain TCP server on
// 127.0.0.1 that reads the framed messages ProbelService sends (DLE STX, the message with a DLE
// in it doubled, DLE ETX), checks the byte count and the checksum, answers DLE ACK (DLE NAK for a
// bad message), keeps its crosspoint table and answers each connect message with a connected
// message. It prints what it receives. Nothing is switched.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;

namespace Router.Stub
{
    public class RouterServer
    {
        private const byte DLE = 0x10, STX = 0x02, ETX = 0x03, ACK = 0x06, NAK = 0x15;
        private const byte Connect = 0x02, Connected = 0x04;

        private readonly TcpListener listener;
        private int connections;

        /// <summary>
        /// The source connected to each destination, by matrix, level and destination.
        /// </summary>
        public ConcurrentDictionary<(int Matrix, int Level, int Destination), int> Crosspoints { get; } = new ConcurrentDictionary<(int Matrix, int Level, int Destination), int>();

        public int Connections => connections;

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public RouterServer(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
        }

        public void Start()
        {
            listener.Start();
            Task.Run(async () =>
            {
                while (true)
                {
                    var client = await listener.AcceptTcpClientAsync();
                    _ = Task.Run(() => Serve(client));
                }
            });
        }

        private void Serve(TcpClient client)
        {
            Interlocked.Increment(ref connections);
            Console.WriteLine($"Connected: {client.Client.RemoteEndPoint}");

            try
            {
                using (client)
                {
                    var stream = client.GetStream();
                    var message = new List<byte>();
                    bool inMessage = false;
                    int b;

                    while ((b = stream.ReadByte()) >= 0)
                    {
                        if (b != DLE)
                        {
                            if (inMessage)
                            {
                                message.Add((byte)b);
                            }
                            continue;
                        }

                        b = stream.ReadByte();
                        if (b == STX)
                        {
                            message.Clear();
                            inMessage = true;
                        }
                        else if (b == DLE && inMessage)
                        {
                            message.Add(DLE);
                        }
                        else if (b == ETX && inMessage)
                        {
                            inMessage = false;
                            Reply(stream, message.ToArray());
                        }
                        else
                        {
                            // DLE ACK or NAK from the client, or a pair that belongs to no message.
                            Console.WriteLine($"<< DLE {b:X2}");
                        }
                    }
                }
            }
            finally
            {
                Interlocked.Decrement(ref connections);
                Console.WriteLine("Disconnected");
            }
        }

        private void Reply(NetworkStream stream, byte[] message)
        {
            Console.WriteLine($"<< {BitConverter.ToString(message)}");

            // The last byte is the checksum, which brings the sum of all bytes to 0 (mod 256); the
            // byte before it counts the bytes before it.
            bool isValid = message.Length >= 3 && message.Sum(t => (int)t) % 256 == 0 && message[message.Length - 2] == message.Length - 2;
            stream.Write(new byte[] { DLE, isValid ? ACK : NAK });
            Console.WriteLine(isValid ? ">> DLE ACK" : ">> DLE NAK");

            if (!isValid || message[0] != Connect || message.Length != 7)
            {
                return;
            }

            // Connect: matrix (high four bits) and level (low four bits), multiplier, destination, source.
            Crosspoints[(message[1] >> 4, message[1] & 0x0F, message[3])] = message[4];
            Console.WriteLine($"Matrix {message[1] >> 4}, level {message[1] & 0x0F}, multiplier {message[2]}: destination {message[3]} <- source {message[4]}");

            var connected = new byte[] { Connected, message[1], message[2], message[3], message[4], 5, 0 };
            connected[6] = (byte)(256 - connected.Sum(t => (int)t) % 256);
            var framed = new List<byte> { DLE, STX };
            framed.AddRange(connected.SelectMany(t => t == DLE ? new[] { DLE, DLE } : new[] { t }));
            framed.AddRange(new[] { DLE, ETX });
            stream.Write(framed.ToArray());
            Console.WriteLine($">> {BitConverter.ToString(connected)}");
        }
    }
}
