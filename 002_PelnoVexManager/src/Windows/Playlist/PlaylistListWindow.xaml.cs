/*
 * Lists all playlists in a grid with add, edit and delete, and reloads from the repository after
 * each successful change. The selectedItem field carries the playlist to reselect across reloads.
 * Add sets it to the new playlist, while edit and delete set it from the grid selection before
 * acting.
 */
using PelnoVex.Shared.Helpers;
using MahApps.Metro.Controls;
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Repository;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelnoVex.Manager.Windows.Playlist
{
    /// <summary>
    /// Interaction logic for PlaylistListWindow.xaml
    /// </summary>
    public partial class PlaylistListWindow : MetroWindow
    {
        /// <summary>
        /// Remembered across ReloadData calls. After a delete it still holds the removed playlist,
        /// whose ID is then not found, so the first row gets selected.
        /// </summary>
        private Shared.Entities.Playlist selectedItem;

        private readonly PlaylistRepository playlistRepository = new PlaylistRepository();

        public PlaylistListWindow()
        {
            InitializeComponent();
            ReloadData();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var window = new PlaylistEditWindow();
                if (window.ShowDialog() == true)
                {
                    // The new playlist is remembered so that the reload selects it by ID if it
                    // appears in the returned list.
                    selectedItem = window.Playlist;
                    ReloadData();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            Edit();
        }

        private void Grid_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            Edit();
        }

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                selectedItem = dgMain.SelectedItem as Shared.Entities.Playlist;
                if (selectedItem != null)
                {
                    if (MessageBox.Show("Are you sure you want to delete entire playlist?", "Playlist", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        UiHelper.SetBusyState();
                        // Deletes by ID rather than by instance, then reloads so the grid drops
                        // the row.
                        playlistRepository.DeletePlaylist(selectedItem.ID);
                        ReloadData();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Reloads all playlists and restores the selection by ID, falling back to the first row
        /// when the remembered playlist is gone or none was remembered. A null or empty list
        /// empties the grid and the count shows 0.
        /// </summary>
        private void ReloadData()
        {
            var items = playlistRepository.GetPlaylists(false);
            this.dgMain.ItemsSource = items;
            if (items?.Count > 0)
            {
                // Example: with rows whose IDs are 3, 7 and 9 and a remembered ID of 7, the row
                // with ID 7 is selected. With nothing remembered, or a remembered ID of 5, the
                // lookup gives null and the row with ID 3 is selected.
                this.dgMain.SelectedItem = items.SingleOrDefault(t => t.ID == selectedItem?.ID) ?? items[0];
                txtItemsCount.Text = items.Count.ToString();
            }
            else
            {
                txtItemsCount.Text = "0";
            }
        }

        private void Edit()
        {
            try
            {
                selectedItem = dgMain.SelectedItem as Shared.Entities.Playlist;
                if (selectedItem != null)
                {
                    var window = new PlaylistEditWindow(selectedItem);
                    // A cancelled dialog skips the reload, so the grid keeps its current rows.
                    if (window.ShowDialog() == true)
                    {
                        ReloadData();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }
    }
}
