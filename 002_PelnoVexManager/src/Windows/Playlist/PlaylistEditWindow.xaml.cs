using PelnoVex.Shared.Helpers;
using MahApps.Metro.Controls;
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Repository;
using System;
using System.Windows;
using System.Windows.Controls;

namespace PelnoVex.Manager.Windows.Playlist
{
    /// <summary>
    /// Interaction logic for PlaylistEditWindow.xaml
    /// </summary>
    public partial class PlaylistEditWindow : MetroWindow
    {
        /// <summary>
        /// Set only in the constructors; the caller reads it after the dialog closes to get the
        /// saved playlist.
        /// </summary>
        public Shared.Entities.Playlist Playlist { get; } = null;

        private readonly PlaylistRepository playlistRepository = new PlaylistRepository();

        /// <summary>
        /// New-playlist mode: starts from an empty playlist marked Added so the repository inserts
        /// it.
        /// </summary>
        public PlaylistEditWindow()
        {
            InitializeComponent();
            this.Title = "Add new playlist";
            Playlist = new Shared.Entities.Playlist()
            {
                ObjectState = Shared.Infrastructure.ObjectState.Added
            };
            SetDetails();
        }

        /// <summary>
        /// Edit mode works on the caller's instance directly, so field changes are visible to the
        /// caller even if saving fails. An Unchanged playlist is marked Modified so the repository
        /// updates it; Added stays Added.
        /// </summary>
        public PlaylistEditWindow(Shared.Entities.Playlist playlist)
        {
            InitializeComponent();
            this.Title = "Edit playlist";
            Playlist = playlist;
            if (Playlist.ObjectState == Shared.Infrastructure.ObjectState.Unchanged)
            {
                Playlist.ObjectState = Shared.Infrastructure.ObjectState.Modified;
            }
            SetDetails();
        }

        /// <summary>
        /// Name and shortcut must be non-blank; otherwise the dialog stays open and nothing is
        /// saved. DialogResult is only set after a successful save, which also closes the window.
        /// </summary>
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(txtName.Text))
                {
                    UiHelper.ShowWarning("Enter name, please.", "Warning");
                    return;
                }
                if (string.IsNullOrWhiteSpace(txtShortcut.Text))
                {
                    UiHelper.ShowWarning("Enter shortcut, please.", "Warning");
                    return;
                }
                UiHelper.SetBusyState();
                GetDetails();
                playlistRepository.SavePlaylist(this.Playlist);
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void SetDetails()
        {
            chkActive.IsChecked = Playlist.IsActive;
            txtName.Text = Playlist.Name;
            txtShortcut.Text = Playlist.Shortcut;
        }

        private void GetDetails()
        {
            // An unchecked or indeterminate box both count as inactive.
            Playlist.IsActive = chkActive.IsChecked == true;
            Playlist.Name = txtName.Text;
            Playlist.Shortcut = txtShortcut.Text;
        }
    }
}
