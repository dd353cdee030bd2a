/*
 * Runs the update from a button click. The click starts a BackgroundWorker whose DoWork fetches a
 * JSON list of files over HTTP and downloads every listed file into a temp folder under the
 * application directory. Only after that does it copy each file to its target under that directory
 * and delete the temp copy. Any failure is recorded in _errorText and stops the run.
 * RunWorkerCompleted reads that field on the UI thread to report the outcome, and on success it
 * launches the Manager and exits.
 */
using MahApps.Metro.Controls;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Net.Http;
using System.Threading.Tasks;
using System.Windows;

namespace PelnoVex.Updater
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private const string UPDATE_URL = "https://updates.example/api/update/v1";

        private string _localTempFolder;
        private BackgroundWorker _bwUpdate;
        /// <summary>
        /// Shared between DoWork and the completion handler, and reset at the start of each run;
        /// empty means success.
        /// </summary>
        private string _errorText;

        public MainWindow()
        {
            InitializeComponent();

            _localTempFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "temp");

            _bwUpdate = new BackgroundWorker();
            _bwUpdate.DoWork += _bwUpdate_DoWork;
            _bwUpdate.RunWorkerCompleted += _bwUpdate_RunWorkerCompleted;
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            // RunWorkerAsync throws if the worker is already running, so clicks made while an
            // update is in progress are ignored.
            if (!_bwUpdate.IsBusy)
            {
                progressRing.IsActive = true;
                _bwUpdate.RunWorkerAsync();
            }
        }

        private void _bwUpdate_DoWork(object sender, DoWorkEventArgs e)
        {
            List<UpdateParameterDto> parameters = null;
            _errorText = string.Empty;

            try
            {
                // Blocking on Result works here because DoWork runs on a worker thread and the
                // awaits use ConfigureAwait(false). Failures arrive wrapped in an
                // AggregateException, so ex.Message is that wrapper's message.
                parameters = GetUpdateParameters().Result;
            }
            catch (Exception ex)
            {
                _errorText = "Update parameters load failed." + Environment.NewLine + ex.Message;
                return;
            }

            // A null or empty list skips all work and leaves _errorText empty, so the run reports
            // success.
            if (string.IsNullOrEmpty(_errorText) && parameters?.Count > 0)
            {
                foreach (var parameter in parameters)
                {
                    try
                    {
                        FtpHelper.DownloadFile(parameter.FileName, parameter.FtpPath, _localTempFolder);
                    }
                    catch (Exception ex)
                    {
                        _errorText = "File download failed." + Environment.NewLine + ex.Message;
                        break;
                    }
                }

                // Copying starts only after every download has succeeded, so a download failure
                // leaves installed files unchanged. A copy failure partway through leaves the
                // earlier files already replaced.
                if (string.IsNullOrEmpty(_errorText))
                {
                    foreach (var parameter in parameters)
                    {
                        string fileName = parameter.FileName;
                        string localPath = parameter.LocalPath;

                        string tempLocalFile = Path.Combine(_localTempFolder, fileName);
                        string updateLocalFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, localPath);
                        string updateLocalFile = Path.Combine(updateLocalFolder, fileName);

                        // Both paths are checked because FileName and LocalPath come from the
                        // server response; a LocalPath such as "..\..\x" would otherwise put files
                        // outside the application directory.
                        if (!IsInsideFolder(tempLocalFile, _localTempFolder) || !IsInsideFolder(updateLocalFile, AppDomain.CurrentDomain.BaseDirectory))
                        {
                            _errorText = "File copy failed." + Environment.NewLine + "Target path is outside the application folder: " + updateLocalFile;
                            break;
                        }

                        if (!Directory.Exists(updateLocalFolder))
                            Directory.CreateDirectory(updateLocalFolder);

                        try
                        {
                            // Overwriting is allowed so that existing application files are
                            // replaced, and the temp file is deleted only after the copy succeeds.
                            File.Copy(tempLocalFile, updateLocalFile, true);
                            File.Delete(tempLocalFile);
                        }
                        catch (Exception ex)
                        {
                            _errorText = "File copy failed." + Environment.NewLine + ex.Message;
                            break;
                        }
                    }
                }
            }
        }

        private void _bwUpdate_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            progressRing.IsActive = false;

            if (string.IsNullOrEmpty(_errorText))
            {
                MessageBox.Show("Update finished successfully.", "Updater");
                OpenManager();
            }
            else
            {
                MessageBox.Show(_errorText, "Updater");
            }
        }

        private async Task<List<UpdateParameterDto>> GetUpdateParameters()
        {
            using (HttpClient client = new HttpClient())
            using (HttpResponseMessage response = await client.GetAsync(UPDATE_URL).ConfigureAwait(false))
            using (HttpContent content = response.Content)
            {
                // Throws HttpRequestException on a non-success status, which DoWork reports as a
                // failure to load the update parameters.
                response.EnsureSuccessStatusCode();
                string result = await content.ReadAsStringAsync().ConfigureAwait(false);

                return JsonConvert.DeserializeObject<List<UpdateParameterDto>>(result);
            }
        }

        private static bool IsInsideFolder(string path, string folder)
        {
            string fullFolder = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string fullPath = Path.GetFullPath(path);
            return fullPath.StartsWith(fullFolder, StringComparison.OrdinalIgnoreCase);
        }

        private void OpenManager()
        {
            try
            {
                Process.Start("PelnoVex.Manager.exe");
                // Exit is reached only if the Manager process started; otherwise the updater stays
                // open and shows the error.
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error ocurred when opening Manager: " + ex.Message, "Updater");
            }
        }
    }
}
