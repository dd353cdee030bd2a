/*
 * Hosts the manager shell. On construction it prepares the working folders, checks licence
 * hardware, fills the version labels and starts the status services. After that it swaps views
 * into mainContent as the navigation buttons are clicked. The playlist and modules views are built
 * once and refreshed on each later visit, the editor view is built once and reused as is, and the
 * admin view is rebuilt every time. Each navigation step logs and shows any exception, and the
 * previous content stays in place because the assignment to mainContent comes last.
 */
using MahApps.Metro.Controls;
using PelnoVex.Manager.Helpers;
using PelnoVex.Manager.Views.Admin;
using PelnoVex.Manager.Views.Editor;
using PelnoVex.Manager.Views.Modules;
using PelnoVex.Manager.Services;
using PelnoVex.Manager.Views.Playlist;
using PelnoVex.Shared.Helpers;
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using PelnoVex.Shared.Services;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Repository;

namespace PelnoVex.Manager.Windows
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        private PlaylistView playlistView;
        private ModulesView modulesView;
        private EditorView editorView;
        private readonly LicensingService licensingService = new LicensingService();

        /// <summary>
        /// Startup order matters: the working folders (Logs among them) exist before anything logs,
        /// the licence hardware check runs before anything reads rights, and the status services
        /// start before the first screen is shown.
        /// </summary>
        public MainWindow()
        {
            InitializeComponent();
            CreateDirectories();
            CheckLicenseHardware();
            txtVersionInfo.Content = VersionHelper.Version;
            txtVersionDate.Content = VersionHelper.GetVersionDate();
            SetupCasparStatus();
            SetupProbel();
            GoToPlaylist();
        }

        /// <summary>
        /// Set once the user confirms exit, so any later Closing on this window skips the question.
        /// </summary>
        private bool _shutdown = false;

        private void Playlist_Click(object sender, RoutedEventArgs e)
        {
            GoToPlaylist();
        }

        private void Modules_Click(object sender, RoutedEventArgs e)
        {
            GoToModules();
        }

        private void Editor_Click(object sender, RoutedEventArgs e)
        {
            GoToEditor();
        }

        private void Admin_Click(object sender, RoutedEventArgs e)
        {
            GoToAdmin();
        }

        private void GoToPlaylist()
        {
            try
            {
                UiHelper.SetBusyState();
                // The first visit builds the view; later visits reuse it and only reload its
                // playlist items.
                if (playlistView == null)
                {
                    playlistView = new PlaylistView();
                }
                else
                {
                    playlistView.ReloadPlaylistItems();
                }
                mainContent.Content = playlistView;
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void GoToModules()
        {
            try
            {
                UiHelper.SetBusyState();
                if (modulesView == null)
                {
                    modulesView = new ModulesView();
                }
                else
                {
                    // A return visit re-reads rights on the existing view rather than rebuilding
                    // it.
                    modulesView.GetRights();
                }
                mainContent.Content = modulesView;
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void GoToEditor()
        {
            try
            {
                UiHelper.SetBusyState();
                if (editorView == null)
                {
                    editorView = new EditorView();
                }
                // The editor view is reused without any reload, so it shows whatever it held on
                // the last visit.
                mainContent.Content = editorView;
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void GoToAdmin()
        {
            try
            {
                UiHelper.SetBusyState();
                // A fresh AdminView each time, so nothing from a previous admin visit is kept.
                mainContent.Content = new AdminView();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// The folder paths are relative, so they are created under the process's current working
        /// directory. All the folders share one try, so a failure on one folder skips those after
        /// it; the error is logged and shown, and the constructor carries on.
        /// </summary>
        private void CreateDirectories()
        {
            try
            {
                if (!Directory.Exists("Logs"))
                {
                    Directory.CreateDirectory("Logs");
                }
                if (!Directory.Exists("Images"))
                {
                    Directory.CreateDirectory("Images");
                }
                if (!Directory.Exists("Exports"))
                {
                    Directory.CreateDirectory("Exports");
                }
                if (!Directory.Exists("Temp"))
                {
                    Directory.CreateDirectory("Temp");
                }
                if (!Directory.Exists("Licensing"))
                {
                    Directory.CreateDirectory("Licensing");
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void CheckLicenseHardware()
        {
            try
            {
                var validHardware = licensingService.ValidateHardware();
                if (!validHardware)
                {
                    // A hardware mismatch is not fatal: the device ID is reset and startup
                    // continues.
                    licensingService.ResetDeviceId();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            if (!_shutdown)
            {
                // Answering No cancels the close and leaves _shutdown false, so the next attempt
                // asks again.
                if (MessageBox.Show("Are you sure you want to exit?", "PelnoVex", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    _shutdown = true;
                else
                    e.Cancel = true;
            }
        }

        #region Caspar Status

        private void SetupCasparStatus()
        {
            CasparStatusService.MainWindow = this;
            // The handler is attached before the initial status is read and before Start, so a
            // change raised by Start is not missed.
            CasparStatusService.StatusChanged += CasparStatusService_StatusChanged;
            txtCasparStatus.Content = CasparStatusService.Status;
            CasparStatusService.Start();
        }

        private void CasparStatusService_StatusChanged(object sender, EventArgs e)
        {
            txtCasparStatus.Content = CasparStatusService.Status;
        }

        #endregion

        #region Probel

        private void SetupProbel()
        {
            // Without the Protocol_SW-P-08 right the router service is neither subscribed nor
            // started, and the label only shows the not-available text.
            var hasRight = licensingService.CheckRight("Protocol_SW-P-08");
            if (hasRight)
            {
                ProbelService.StatusChanged += ProbelService_StatusChanged;
                txtProbelStatus.Content = ProbelService.Status;
                ProbelService.Start();
            }
            else
            {
                txtProbelStatus.Content = ProbelService.StatusNotAvailable;
            }
        }

        /// <summary>
        /// The router service raises this from its worker too, so the label is set on the UI thread.
        /// </summary>
        private void ProbelService_StatusChanged(object sender, EventArgs e)
        {
            Dispatcher.Invoke(() => txtProbelStatus.Content = ProbelService.Status);
        }

        #endregion
    }
}
