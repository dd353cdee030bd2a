// Stand-in for a CasparCG server, which is a playout renderer and is not rebuilt: a plain TCP
// server on 127.0.0.1 that answers the AMCP commands PelnoVex sends (CG ADD, CG UPDATE, CG STOP,
// CLEAR of a layer or of a channel, INFO of a channel) with AMCP return codes, keeps which
// template and data play on each channel-layer, and prints what it receives. Nothing is rendered.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace CasparCG.Stub
{
    public class Graphic
    {
        public string Template { get; set; }

        public string Data { get; set; }
    }

    public class AmcpServer
    {
        private readonly TcpListener listener;
        private readonly int channels;

        /// <summary>
        /// What plays, by "channel-layer" (for example "1-20").
        /// </summary>
        public ConcurrentDictionary<string, Graphic> Layers { get; } = new ConcurrentDictionary<string, Graphic>();

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public AmcpServer(int port, int channels = 1)
        {
            this.channels = channels;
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
            using (client)
            {
                var reader = new StreamReader(client.GetStream());
                var writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true };
                string line;

                // One reply a command line, for as long as the client keeps the connection.
                while ((line = reader.ReadLine()) != null)
                {
                    Console.WriteLine($"<< {line}");
                    string reply = Execute(line);
                    Console.WriteLine($">> {reply}");
                    writer.WriteLine(reply);
                }
            }
        }

        private string Execute(string line)
        {
            var parameters = Split(line);
            string command = parameters.Count > 0 ? parameters[0].ToUpperInvariant() : "";

            if (command != "CG" && command != "CLEAR" && command != "INFO")
            {
                return "400 ERROR";
            }

            if (parameters.Count < 2)
            {
                return $"402 {command} ERROR";
            }

            // The address is "channel" or "channel-layer".
            var address = parameters[1].Split('-');
            if (!int.TryParse(address[0], out int channel) || channel < 1 || channel > channels)
            {
                return $"401 {command} ERROR";
            }

            string key = address.Length > 1 && int.TryParse(address[1], out int layer) ? $"{channel}-{layer}" : null;

            switch (command)
            {
                case "INFO":
                    var playing = Layers.Where(t => t.Key.StartsWith($"{channel}-")).OrderBy(t => t.Key).Select(t => $"{t.Key} \"{t.Value.Template}\"").ToList();
                    return $"201 INFO OK\r\n{(playing.Count > 0 ? string.Join(", ", playing) : $"{channel} empty")}";
                case "CLEAR":
                    foreach (var cleared in Layers.Keys.Where(t => key == null ? t.StartsWith($"{channel}-") : t == key))
                    {
                        Layers.TryRemove(cleared, out _);
                    }
                    return "202 CLEAR OK";
                default:
                    return Cg(key, parameters.Skip(2).ToList());
            }
        }

        /// <summary>
        /// The parameters after the address: the CG command, the CG layer inside the video layer
        /// (one template a video layer is kept), then the command's own parameters.
        /// </summary>
        private string Cg(string key, List<string> parameters)
        {
            if (key == null || parameters.Count < 2)
            {
                return "402 CG ERROR";
            }

            Graphic graphic;
            switch (parameters[0].ToUpperInvariant())
            {
                case "ADD":
                    // ADD <cg layer> <template> <play on load> [data]
                    if (parameters.Count < 4)
                    {
                        return "402 CG ERROR";
                    }
                    Layers[key] = new Graphic { Template = parameters[2], Data = parameters.Count > 4 ? parameters[4] : "" };
                    return "202 CG OK";
                case "UPDATE":
                    if (parameters.Count < 3)
                    {
                        return "402 CG ERROR";
                    }
                    if (!Layers.TryGetValue(key, out graphic))
                    {
                        return "404 CG ERROR";
                    }
                    graphic.Data = parameters[2];
                    return "202 CG OK";
                case "STOP":
                    return Layers.TryRemove(key, out graphic) ? "202 CG OK" : "404 CG ERROR";
                default:
                    return "400 ERROR";
            }
        }

        /// <summary>
        /// Splits a command line at spaces outside quotes; inside quotes a backslash escapes the
        /// next character (\" in template data).
        /// </summary>
        private static List<string> Split(string line)
        {
            var parameters = new List<string>();
            var parameter = new StringBuilder();
            bool quoted = false, wasQuoted = false;

            for (int i = 0; i < line.Length; i++)
            {
                char c = line[i];
                if (quoted && c == '\\' && i + 1 < line.Length)
                {
                    parameter.Append(line[++i]);
                }
                else if (c == '"')
                {
                    quoted = !quoted;
                    wasQuoted = true;
                }
                else if (c == ' ' && !quoted)
                {
                    if (parameter.Length > 0 || wasQuoted)
                    {
                        parameters.Add(parameter.ToString());
                    }
                    parameter.Clear();
                    wasQuoted = false;
                }
                else
                {
                    parameter.Append(c);
                }
            }

            if (parameter.Length > 0 || wasQuoted)
            {
                parameters.Add(parameter.ToString());
            }

            return parameters;
        }
    }
}
