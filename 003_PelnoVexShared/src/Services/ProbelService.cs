/*
 * Drives SW-P-08 routers over TCP: callers queue crosspoint connect frames per server, and a
 * background worker holds one connection to each enabled server. The worker acknowledges the
 * frames it recognises, logs connected replies and drains each server's queue onto its socket.
 * Start loads the servers and launches the worker. Stop only clears IsRunning, which every
 * per-server loop checks. The worker clears the flag again when it finishes and raises
 * StatusChanged.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Threading.Tasks;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;

namespace PelnoVex.Shared.Services
{
    public static class ProbelService
    {
        public const string ProbelServerId = "ProbelServerId";
        public const string ProbelDestination = "ProbelDestination";
        public const string ProbelSource = "ProbelSource";
        public const string ProbelPhase = "ProbelPhase";
        public const string ProbelPhasePlay = "ProbelPhasePlay";
        public const string ProbelPhaseStop = "ProbelPhaseStop";

        private static BackgroundWorker backgroundWorker = new BackgroundWorker();
        private static List<ProbelServer> servers;
        /// <summary>
        /// Queues are keyed by server ID; AddConnectMessage fills them and only the worker thread
        /// for that server empties them.
        /// </summary>
        private static ConcurrentDictionary<int, ConcurrentQueue<byte[]>> Messages = new ConcurrentDictionary<int, ConcurrentQueue<byte[]>>();

        public static event EventHandler StatusChanged;

        /// <summary>
        /// DLE ACK, sent unframed in reply to a seven-byte frame.
        /// </summary>
        private static byte[] AckMessage => new byte[] { 0x10, 0x06 };

        public static bool IsRunning { get; private set; }
        /// <summary>
        /// Start uses this to refuse a second run while the worker is still busy.
        /// </summary>
        public static bool IsFinished => !backgroundWorker.IsBusy;

        public static string Status => IsRunning ? $"SW-P-08: {string.Join(", ", servers)}" : $"SW-P-08: OFF";

        public static string StatusNotAvailable => $"SW-P-08: N/A";

        static ProbelService()
        {
            backgroundWorker.DoWork += new DoWorkEventHandler(BackgroundWorker_DoWork);
        }

        public static void AddConnectMessage(ProbelServer server, byte destination, byte source)
        {
            // Convert.ToByte throws OverflowException if a server setting is outside 0 to 255.
            var message = GetConnectMessage(Convert.ToByte(server.ProbelLevel), Convert.ToByte(server.ProbelMatrix), Convert.ToByte(server.ProbelMultiplier), destination, source);

            if (!Messages.ContainsKey(server.ID))
            {
                Messages.TryAdd(server.ID, new ConcurrentQueue<byte[]>());
            }

            Messages[server.ID].Enqueue(message);
        }

        public static void Start()
        {
            if (!IsFinished)
            {
                return;
            }

            // If no servers come back, the worker is not started, and StatusChanged is still
            // raised so listeners see OFF.
            servers = new SystemRepository().GetProbelServers(true);

            if (servers?.Count > 0)
            {
                IsRunning = true;
                backgroundWorker.RunWorkerAsync();
            }
            else
            {
                IsRunning = false;
            }

            StatusChanged?.Invoke(null, null);
        }

        public static void Stop()
        {
            // Loops exit on their next check; a blocking read or write is not interrupted, and the
            // worker raises StatusChanged afterwards.
            IsRunning = false;
        }

        private static void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Each server gets its own connection and loop; a failed Connect is logged, and that
            // server's loop then never runs because the client is not connected.
            Parallel.ForEach(servers, server =>
            {
                var client = new TcpClient();
                try
                {
                    client.Connect(server.ServerAdress, server.ServerPort);
                    LogHelper.LogSystemInfo($"ProBel connected: {server.ServerAdress}:{server.ServerPort}");
                }
                catch (Exception ex)
                {
                    LogHelper.LogException(ex);
                }

                // A refused or lost connection ends this server's loop
                while (IsRunning && client.Connected)
                {
                    try
                    {
                        var stream = client.GetStream();

                        if (stream.CanRead && stream.DataAvailable)
                        {
                            // Reads until no more data is available, so a burst can merge several
                            // frames into one array; the length tests below then fail.
                            byte[] readBuffer = new byte[client.ReceiveBufferSize];

                            using (MemoryStream streamMemory = new MemoryStream())
                            {
                                while (stream.DataAvailable)
                                {
                                    int numberOfBytesRead = stream.Read(readBuffer, 0, readBuffer.Length);
                                    if (numberOfBytesRead <= 0)
                                        break;
                                    streamMemory.Write(readBuffer, 0, numberOfBytesRead);
                                }
                                byte[] data = streamMemory.ToArray();

                                // Index 2 is the first byte after the two-byte DLE STX header,
                                // which holds the command byte.
                                if (data.Length == 7 && data[2] == 8)
                                {
                                    // DLE ACK
                                    stream.Write(AckMessage, 0, AckMessage.Length);
                                }

                                // Connected message
                                if (data.Length == 11 && data[2] == 4)
                                {
                                    LogHelper.LogSystemInfo($"ProBel data received: {BitConverter.ToString(data)}");
                                }
                            }
                        }
                        else
                        {
                            Thread.Sleep(1);
                        }

                        // Queued frames are written only while this server is connected; frames
                        // for a server that failed to connect stay queued.
                        if (Messages.ContainsKey(server.ID) && Messages[server.ID].Count > 0)
                        {
                            while (Messages[server.ID].TryDequeue(out var message))
                            {
                                stream.Write(message, 0, message.Length);
                                LogHelper.LogSystemInfo($"ProBel command: {BitConverter.ToString(message)}");
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogException(ex);
                    }
                }

                client.Close();
            });

            IsRunning = false;
            StatusChanged?.Invoke(null, null);
        }

        private static byte[] GetConnectMessage(byte level, byte matrix, byte multiplier, byte destination, byte source)
        {
            // The level goes in the low nibble and the matrix in the high nibble: level 2 and
            // matrix 1 give 2 + 16 = 0x12; a sum above 255 throws.
            var data = new byte[]
            {
                 0x02,
                 Convert.ToByte(level + 16 * matrix),
                 multiplier,     // MULT
                 destination,    // DEST
                 source,         // SRC
                 0x05            // FRMT=5 SW-P-08
            };

            // CRC is calculated using data bytes only
            return GetMessageBytes(data);
        }

        /// <summary>
        /// Checksum, DLE stuffing and DLE STX/DLE ETX framing; the checksum is the two's complement
        /// of the byte sum, so data plus checksum add to zero modulo 256.
        /// </summary>
        private static byte[] GetMessageBytes(byte[] data)
        {
            // Calculate CRC
            byte crc = 0;

            foreach (var b in data)
            {
                crc = (byte)(crc + b);
            }

            // message is 255 - <crc> + 1 - in 9bit arithmetics
            // same as 256 - <crc> in 9bit arithmetics
            // 255 - <crc> is same as inverting bits (1s complement) in 8bit arithmetics
            bool isFirst;

            int overflow = 0;

            // invert bits
            string binaryString = Convert.ToString(crc, 2).PadLeft(8, '0');
            char[] charArray = binaryString.ToCharArray();
            // Index 7 is the least significant bit; with a sum of 0x0A, 00001010 becomes 11110101.
            for (int i = 7; i >= 0; i--)
            {
                charArray[i] = (charArray[i] == '1') ? '0' : '1';
            }

            // convert bits to add 1 and take into account carry-over
            for (int i = 7; i >= 0; i--)
            {
                isFirst = (i == 7);

                // Adds 1 from bit 7 upward: for 11110101, bit 7 turns to 0 with a carry, bit 6
                // turns to 1, and the result is 11110110, that is 0xF6, with 0x0A + 0xF6 = 0x100;
                // a carry out of bit 0 is dropped.
                if (charArray[i] == '1')
                {
                    if (isFirst | overflow == 1)
                    {
                        charArray[i] = '0';
                        overflow = 1;
                    }
                    else
                    {
                        charArray[i] = '1';
                        overflow = 0;
                    }
                }
                else
                {
                    if (isFirst | overflow == 1)
                    {
                        charArray[i] = '1';
                        overflow = 0;
                    }
                    else
                    {
                        charArray[i] = '0';
                        overflow = 0;
                    }
                }
            }

            binaryString = new string(charArray);

            byte crcToAdd = (byte)Convert.ToInt32(binaryString, 2);

            // Wrap the message
            byte[] header = { 0x10, 0x02 };
            // Header and footer are added after stuffing, so only data and checksum bytes equal to
            // 0x10 are doubled: 02 10 becomes 02 10 10.
            byte[] footer = { 0x10, 0x03 };

            // A DLE (0x10) inside the message is sent twice, so that it is not read as DLE ETX
            return header.Concat(data.Concat(new byte[] { crcToAdd }).SelectMany(b => b == 0x10 ? new byte[] { 0x10, 0x10 } : new[] { b })).Concat(footer).ToArray();
        }
    }
}
