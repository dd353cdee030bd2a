/*
 * Lets the user edit the fields of one playlist item. Only fields not marked hidden are wrapped in
 * view models for the list. Save writes the item's whole field collection, hidden fields included,
 * and closes the window with a true result.
 */
using PelnoVex.Shared.Helpers;
using MahApps.Metro.Controls;
using PelnoVex.Manager.Helpers;
using PelnoVex.Manager.ViewModels;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Repository;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace PelnoVex.Manager.Windows.Playlist
{
    /// <summary>
    /// Interaction logic for PlaylistFieldsWindow.xaml
    /// </summary>
    public partial class PlaylistFieldsWindow : MetroWindow
    {
        private PlaylistItem Item { get; }

        private readonly PlaylistRepository playlistRepository = new PlaylistRepository();

        public PlaylistFieldsWindow(PlaylistItem item)
        {
            InitializeComponent();
            this.Item = item;
            this.icMappings.ItemsSource = Item.PlaylistFields.Where(t => !t.IsHidden).Select(t => new PlaylistFieldViewModel(t)).ToList();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // On failure the error is shown and the window stays open with DialogResult unset,
                // so the user can retry or cancel.
                playlistRepository.SavePlaylistFields(Item.PlaylistFields);
                this.DialogResult = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }
    }
}
