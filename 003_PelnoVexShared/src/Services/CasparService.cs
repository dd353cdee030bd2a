/*
 * Sends CasparCG AMCP commands that load, update, stop and clear graphics on a server channel.
 * Each public method formats one command line from the channel's address, port and channel number
 * plus a layer. It then passes the line to SendCommand, which opens a new TCP connection, writes
 * the line, reads and logs the reply, and closes the connection. No connection or other state is
 * kept between calls.
 */
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using System.IO;
using System.Net.Sockets;

namespace PelnoVex.Shared.Services
{
    public class CasparService
    {
        public void PlayTemplate(ChannelConfig channel, int layer, Template template, string templateData)
        {
            // Addresses have the form "channel-layer". The first 0 is the CG layer inside that
            // video layer, and the 1 tells the server to play the template as soon as it loads.
            // Example: ServerChannel 1, layer 20 and FileName "score" give CG 1-20 ADD 0 "score" 1
            // "<data>".
            string command = $"CG {channel.ServerChannel}-{layer} ADD 0 \"{template.FileName}\" 1 \"{templateData}\"";
            SendCommand(channel.ServerAdress, channel.ServerPort, command);
        }

        public void PlayTemplate(ChannelConfig channel, int layer, TemplateExternal template, string templateData)
        {
            string command = $"CG {channel.ServerChannel}-{layer} ADD 0 \"{template.FileName}\" 1 \"{templateData}\"";
            SendCommand(channel.ServerAdress, channel.ServerPort, command);
        }

        public void UpdateTemplate(ChannelConfig channel, int layer, string templateData)
        {
            // This sends new data to the template already loaded on CG layer 0 of this layer, so a
            // PlayTemplate call must come before it.
            string command = $"CG {channel.ServerChannel}-{layer} UPDATE 0 \"{templateData}\"";
            SendCommand(channel.ServerAdress, channel.ServerPort, command);
        }

        public void StopTemplate(ChannelConfig channel, int layer)
        {
            string command = $"CG {channel.ServerChannel}-{layer} STOP 0";
            SendCommand(channel.ServerAdress, channel.ServerPort, command);
        }

        public void ClearLayer(ChannelConfig channel, int layer)
        {
            string command = $"CLEAR {channel.ServerChannel}-{layer}";
            SendCommand(channel.ServerAdress, channel.ServerPort, command);
        }

        public void ClearChannel(ChannelConfig channel)
        {
            // Without a layer number, the CLEAR applies to every layer of the channel.
            string command = $"CLEAR {channel.ServerChannel}";
            SendCommand(channel.ServerAdress, channel.ServerPort, command);
        }

        private void SendCommand(string serverAdress, int serverPort, string command)
        {
            LogHelper.LogSystemInfo($"CasparCG command: {command}");
            using TcpClient tcpClient = new TcpClient();
            tcpClient.Connect(serverAdress, serverPort);

            if (tcpClient.Connected)
            {
                StreamReader sr = new StreamReader(tcpClient.GetStream());
                StreamWriter sw = new StreamWriter(tcpClient.GetStream());

                sw.WriteLine(command);
                sw.Flush();

                // AMCP replies begin with a status code. Code 201 means one data line follows, and
                // 200 means data lines follow until a blank line. Each branch reads what the
                // server sends before the connection closes.
                string result = sr.ReadLine();
                LogHelper.LogSystemInfo($"CasparCG response: {result}");

                //200 - xml has multiple responses
                if (result.Contains("201"))
                {
                    result = sr.ReadLine();
                    LogHelper.LogSystemInfo($"CasparCG response: {result}");
                }
                else if (result.Contains("200"))
                {
                    while (result.Length > 0)
                    {
                        result = sr.ReadLine();
                        LogHelper.LogSystemInfo($"CasparCG response: {result}");
                    }
                }
                tcpClient.Close();
            }
        }
    }
}
