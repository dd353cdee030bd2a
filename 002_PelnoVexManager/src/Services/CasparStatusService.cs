using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Repository;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Threading;
using System.Windows;

namespace PelnoVex.Manager.Services
{
    /// <summary>
    /// Polls the active channels' CasparCG servers in the background and keeps each channel's
    /// IsConnected. A channel counts as connected while its server answers INFO for it.
    /// </summary>
    public static class CasparStatusService
    {
        private const int PollInterval = 2000;

        private static readonly BackgroundWorker backgroundWorker = new BackgroundWorker();
        private static List<ChannelConfig> channels = new List<ChannelConfig>();

        /// <summary>
        /// StatusChanged is raised on this window's UI thread.
        /// </summary>
        public static Window MainWindow { get; set; }

        public static event EventHandler StatusChanged;

        public static bool IsRunning { get; private set; }

        public static string Status => IsRunning
            ? $"CasparCG: {string.Join(", ", channels.Select(t => $"{t.Name} {(t.IsConnected ? "ON" : "OFF")}"))}"
            : "CasparCG: OFF";

        static CasparStatusService()
        {
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
        }

        /// <summary>
        /// Reads the active channels again, so a restart after the channel list changed polls the
        /// new list.
        /// </summary>
        public static void Start()
        {
            channels = new SystemRepository().GetChannels(true);
            IsRunning = true;

            if (!backgroundWorker.IsBusy)
            {
                backgroundWorker.RunWorkerAsync();
            }

            OnStatusChanged();
        }

        public static void Stop()
        {
            IsRunning = false;
            OnStatusChanged();
        }

        /// <summary>
        /// False for null and for a channel that is not polled.
        /// </summary>
        public static bool CheckChannel(ChannelConfig channel)
        {
            return channel != null && channels.Any(t => t.ID == channel.ID && t.IsConnected);
        }

        /// <summary>
        /// Runs for good once started and only idles while stopped, so a Start right after a Stop
        /// never finds a worker that is still busy but no longer polls.
        /// </summary>
        private static void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                if (!IsRunning)
                {
                    Thread.Sleep(PollInterval);
                    continue;
                }

                var changed = false;

                foreach (var channel in channels)
                {
                    var isConnected = IsAvailable(channel);
                    changed |= channel.IsConnected != isConnected;
                    channel.IsConnected = isConnected;
                }

                if (changed)
                {
                    OnStatusChanged();
                }

                Thread.Sleep(PollInterval);
            }
        }

        private static bool IsAvailable(ChannelConfig channel)
        {
            try
            {
                using (var tcpClient = new TcpClient())
                {
                    if (!tcpClient.ConnectAsync(channel.ServerAdress, channel.ServerPort).Wait(PollInterval))
                    {
                        return false;
                    }

                    var sr = new StreamReader(tcpClient.GetStream());
                    var sw = new StreamWriter(tcpClient.GetStream());
                    sw.WriteLine($"INFO {channel.ServerChannel}");
                    sw.Flush();

                    return sr.ReadLine()?.StartsWith("201") ?? false;
                }
            }
            catch (Exception)
            {
                // A server that refuses or drops the connection is simply not available.
                return false;
            }
        }

        private static void OnStatusChanged()
        {
            if (MainWindow != null)
            {
                MainWindow.Dispatcher.BeginInvoke(new Action(() => StatusChanged?.Invoke(null, EventArgs.Empty)));
            }
            else
            {
                StatusChanged?.Invoke(null, EventArgs.Empty);
            }
        }
    }
}
