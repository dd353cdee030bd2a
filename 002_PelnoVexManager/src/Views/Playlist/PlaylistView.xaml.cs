/*
 * Runs a playlist screen that plays, stops and clears template items on Caspar channels and keeps
 * their running state saved through the playlist repository. The button handlers act on the
 * checked grid rows, or on the selected row if none are checked. They skip channels that
 * CasparStatusService reports as unavailable, send play or stop through casparService, and then
 * mark and save each item through StartItem or StopItem. A BackgroundWorker then repeats a pass
 * about once a second over every running item in the repository. Each pass refreshes data-source
 * templates or stops items whose time is up, and the completed handler marks those items stopped
 * on the UI thread and starts the next pass.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelnoVex.Manager.Helpers;
using PelnoVex.Manager.Services;
using PelnoVex.Manager.ViewModels;
using PelnoVex.Manager.Windows.Playlist;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Enums;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Html5;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;
using LogHelper = PelnoVex.Shared.Helpers.LogHelper;

namespace PelnoVex.Manager.Views.Playlist
{
    public partial class PlaylistView : UserControl
    {
        #region variables

        private readonly SystemRepository systemRepository = new SystemRepository();
        private readonly PlaylistRepository playlistRepository = new PlaylistRepository();
        private readonly LeagueRepository leagueRepository = new LeagueRepository();

        private readonly CasparService casparService = new CasparService();
        private readonly LeagueService leagueService = new LeagueService();

        /// <summary>
        /// Playlists loaded into the combo box; replaced on each ReloadData.
        /// </summary>
        private List<Shared.Entities.Playlist> playlists;
        /// <summary>
        /// Playlist whose items fill the grid; set only from the combo box selection handler.
        /// </summary>
        private Shared.Entities.Playlist selectedPlaylist;
        /// <summary>
        /// ID of the row to reselect after the grid is rebuilt, so the selection survives a reload
        /// or reorder.
        /// </summary>
        private int? selectedPlaylistItemId;

        private readonly HtmlDocument htmlDocument = new HtmlDocument();

        private readonly BackgroundWorker backgroundWorker = new BackgroundWorker();
        /// <summary>
        /// Running items left after the latest pass, once its stops are removed; null until the
        /// first pass ends. A value above zero makes the completed handler start another pass.
        /// </summary>
        private int? backgroundItemsCount;
        /// <summary>
        /// IDs the worker has stopped on Caspar in its latest pass; written from parallel tasks
        /// under a lock, then read by the completed handler on the UI thread.
        /// </summary>
        private List<int> itemsToStopFromBackground;
        /// <summary>
        /// View models the worker built from the repository in its latest pass, kept so the
        /// completed handler can still mark an item stopped when it is not in the grid.
        /// </summary>
        private List<PlaylistItemViewModel> backgroundItems;

        /// <summary>
        /// Single collection bound to the grid; ReloadPlaylistItems clears and refills it rather
        /// than replacing it.
        /// </summary>
        private ObservableCollection<PlaylistItemViewModel> playlistItemViewModels = new ObservableCollection<PlaylistItemViewModel>();

        #endregion
        public PlaylistView()
        {
            InitializeComponent();

            // Handlers are attached before the first reload, so the worker is fully wired before
            // any Play can start it.
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            backgroundWorker.RunWorkerCompleted += BackgroundWorker_RunWorkerCompleted;

            // Loads the playlists and the first playlist's items at construction.
            ReloadData();
        }

        #region public methods
        private void Play_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Checked rows take priority; the selected row is used only when nothing is
                // checked.
                var selectedItems = GetSelectedItems();
                if (selectedItems?.Count > 0)
                {
                    // Each unavailable channel is reported once, however many selected items use
                    // it.
                    var notAvailableChannels = CheckChannels(selectedItems);
                    if (notAvailableChannels?.Count > 1)
                        UiHelper.ShowWarning("Channels not available '" + string.Join(", ", notAvailableChannels) + "' and they will be skipped.", "Warning");
                    else if (notAvailableChannels?.Count > 0)
                        UiHelper.ShowWarning($"Channel '{notAvailableChannels[0]}' not available.", "Warning");

                    foreach (var item in selectedItems)
                    {
                        // Items on unavailable channels are neither marked running nor played.
                        if (notAvailableChannels.Contains(item.ChannelConfig))
                            continue;

                        // StartItem only changes and saves an item that is not already running,
                        // while PlayTemplate always sends the play, so a running item is replayed
                        // without its start time being reset.
                        StartItem(item);
                        PlayTemplate(item);
                    }

                    // The background loop is only needed for items that refresh from a data source
                    // or stop after a duration. Items without either keep running until they are
                    // stopped by hand. An item has a stop time once started with a duration, of
                    // its template or external template.
                    if (selectedItems.Any(t => t.HasDataSourceInterval) || selectedItems.Any(t => t.StopTime.HasValue))
                        StartBackgroundWorker();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Stop_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var selectedItems = GetSelectedItems();
                if (selectedItems?.Count > 0)
                {
                    // Same channel check as Play, so items on unavailable channels are neither
                    // stopped on Caspar nor marked stopped.
                    var notAvailableChannels = CheckChannels(selectedItems);
                    if (notAvailableChannels?.Count > 1)
                        UiHelper.ShowWarning("Channels not available '" + string.Join(", ", notAvailableChannels) + "' and they will be skipped.", "Warning");
                    else if (notAvailableChannels?.Count > 0)
                        UiHelper.ShowWarning($"Channel '{notAvailableChannels[0]}' not available.", "Warning");

                    foreach (var item in selectedItems)
                    {
                        if (notAvailableChannels.Contains(item.ChannelConfig))
                            continue;

                        // The stop goes to Caspar first, then the item is marked stopped and
                        // saved.
                        StopTemplate(item);
                        StopItem(item);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void ClearLayer_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Clearing acts on the selected row only; checked rows are ignored.
                if (dgPlaylistItems.SelectedItem is PlaylistItemViewModel selectedItem)
                {
                    if (CasparStatusService.CheckChannel(selectedItem.ChannelConfig))
                    {
                        if (MessageBox.Show($"Are you sure you want to clear '{selectedItem.ChannelConfig}', layer {selectedItem.Layer}?", "Playlist", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            casparService.ClearLayer(selectedItem.ChannelConfig, selectedItem.Layer);

                            // Clearing a layer stops every grid item on the same channel ID and
                            // layer, not only the selected one, since the clear removes all of
                            // their output.
                            playlistItemViewModels
                                .Where(t => t.ChannelConfig.ID == selectedItem.ChannelConfig.ID && t.Layer == selectedItem.Layer)
                                .ToList()
                                .ForEach(t => StopItem(t));
                        }
                    }
                    else UiHelper.ShowWarning($"Channel '{selectedItem.ChannelConfig}' is not available.", "Warning");
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgPlaylistItems.SelectedItem is PlaylistItemViewModel selectedItem)
                {
                    if (CasparStatusService.CheckChannel(selectedItem.ChannelConfig))
                    {
                        if (MessageBox.Show($"Are you sure you want to clear '{selectedItem.ChannelConfig}'?", "Playlist", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                        {
                            casparService.ClearChannel(selectedItem.ChannelConfig);

                            // A channel clear marks every grid item on that channel ID as stopped,
                            // on every layer.
                            playlistItemViewModels
                                .Where(t => t.ChannelConfig.ID == selectedItem.ChannelConfig.ID)
                                .ToList()
                                .ForEach(t => StopItem(t));
                        }
                    }
                    else UiHelper.ShowWarning($"Channel '{selectedItem.ChannelConfig}' is not available.", "Warning");
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgPlaylistItems.SelectedItem is PlaylistItemViewModel item)
                {
                    // Items without an order value are left where they are, but the grid is still
                    // reloaded.
                    if (item.Order.HasValue)
                    {
                        selectedPlaylistItemId = item.ID;
                        // Passing true moves the item up; MoveDown passes false for the same call.
                        playlistRepository.UpdatePlaylistItemOrder(item.PlaylistItem, true);
                    }
                }

                // Reloading the grid re-reads the new order, and selectedPlaylistItemId keeps the
                // moved row selected.
                ReloadPlaylistItems();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgPlaylistItems.SelectedItem is PlaylistItemViewModel item)
                {
                    if (item.Order.HasValue)
                    {
                        selectedPlaylistItemId = item.ID;
                        playlistRepository.UpdatePlaylistItemOrder(item.PlaylistItem, false);
                    }
                }

                ReloadPlaylistItems();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Edit_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Edit();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Grid_DoubleClick(object sender, MouseButtonEventArgs e)
        {
            try
            {
                Edit();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (dgPlaylistItems.SelectedItem is PlaylistItemViewModel item)
                {
                    if (MessageBox.Show("Are you sure you want to delete selected playlist item?", "Playlist", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                    {
                        // Busy state is shown before the delete and reload.
                        UiHelper.SetBusyState();
                        playlistRepository.DeletePlaylistItem(item.ID);
                        ReloadPlaylistItems();
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Playlists_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var win = new PlaylistListWindow();
                // The dialog may change the playlists, so they are reloaded whatever its result.
                win.ShowDialog();
                ReloadData();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void cmbPlaylists_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                selectedPlaylist = cmbPlaylists.SelectedItem as Shared.Entities.Playlist;
                // A null selection leaves selectedPlaylist null, and the reload then empties the
                // grid.
                ReloadPlaylistItems();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        public void ReloadPlaylistItems()
        {
            // Records the current row so the same item, matched by ID, is selected again after the
            // rebuild.
            selectedPlaylistItemId = (dgPlaylistItems.SelectedItem as PlaylistItemViewModel)?.ID;

            playlistItemViewModels.Clear();

            if (selectedPlaylist != null)
            {
                var items = playlistRepository.GetPlaylistItems(selectedPlaylist);
                if (items?.Count > 0)
                {
                    items.Select(t => new PlaylistItemViewModel(t))
                        .ToList()
                        .ForEach(t => playlistItemViewModels.Add(t));
                }
            }

            if (playlistItemViewModels?.Count > 0)
            {
                dgPlaylistItems.ItemsSource = playlistItemViewModels;
                // Falls back to the first row when the recorded ID is gone, for example after a
                // delete or a playlist change.
                dgPlaylistItems.SelectedItem =
                    playlistItemViewModels.SingleOrDefault(t => t.ID == selectedPlaylistItemId) ?? playlistItemViewModels[0];
                txtItemsCount.Text = playlistItemViewModels.Count.ToString();
            }
            else
            {
                // Unbinding on empty leaves the grid blank, and the count shows 0.
                dgPlaylistItems.ItemsSource = null;
                txtItemsCount.Text = "0";
            }
        }
        #endregion

        private void ReloadData()
        {
            // Keeps the current playlist ID so the combo box can reselect the same playlist among
            // the freshly loaded objects.
            var selectedPlaylistId = selectedPlaylist?.ID;

            playlists = playlistRepository.GetPlaylists(true);

            // With no playlists returned, the combo box and the grid keep their previous contents.
            if (playlists?.Count > 0)
            {
                cmbPlaylists.ItemsSource = playlists;
                // Setting SelectedItem raises SelectionChanged when the selection changes, which
                // updates selectedPlaylist before the explicit reload below.
                cmbPlaylists.SelectedItem = playlists.SingleOrDefault(t => t.ID == selectedPlaylistId) ?? playlists[0];
                ReloadPlaylistItems();
            }
        }

        private void Edit()
        {
            // Items fed from a data source are not opened for field editing; the grid is still
            // reloaded.
            if (dgPlaylistItems.SelectedItem is PlaylistItemViewModel item && !item.HasDataSource)
            {
                var playlistFieldsWindow = new PlaylistFieldsWindow(item.PlaylistItem);
                if (playlistFieldsWindow.ShowDialog() == true)
                    ReloadPlaylistItems();
            }

            ReloadPlaylistItems();
        }

        #region helper methods
        private void PlayTemplate(PlaylistItemViewModel item)
        {
            // The router connect for the Play phase is queued before the template is sent.
            UpdateProbel(item, PhaseType.Play);

            if (item.HasDataSource)
            {
                // Data-source items take their data key from the first visible field and send
                // every hidden field as an extra parameter; First throws if every field is hidden.
                var templateData = XmlHelper.GetTemplateData(item.Template, item.DataSource, item.PlaylistFields.First(t => !t.IsHidden).FieldName, GetAdditionalParams(item.PlaylistFields));
                casparService.PlayTemplate(item.ChannelConfig, item.Layer, item.Template, templateData);
            }
            else if (item.IsLeaguesModule)
            {
                leagueService.PlayLeagueModuleTemplate(item.PlaylistItem);
            }
            else
            {
                // Template and external template each get the same field data on the same layer;
                // an item with both sends two plays.
                var data = XmlHelper.GetTemplateData(item.ChannelConfig, item.PlaylistFields);
                if(item.Template != null)
                    casparService.PlayTemplate(item.ChannelConfig, item.Layer, item.Template, data);
                if (item.TemplateExternal != null)
                    casparService.PlayTemplate(item.ChannelConfig, item.Layer, item.TemplateExternal, data);
            }
        }

        private void StopTemplate(PlaylistItemViewModel item)
        {
            // Stop is sent before the router connect for the Stop phase, the reverse of the order
            // in PlayTemplate.
            casparService.StopTemplate(item.ChannelConfig, item.Layer);
            UpdateProbel(item, PhaseType.Stop);
        }

        /// <summary>
        /// Called from worker threads with the repository entity; only data-source items are
        /// refreshed, and any other item passes through unchanged.
        /// </summary>
        private void UpdateTemplate(PlaylistItem item)
        {
            if (item.HasDataSource)
            {
                var templateData = XmlHelper.GetTemplateData(item.Template, item.DataSource,
                    item.PlaylistFields.First(t => !t.IsHidden).FieldName,
                    GetAdditionalParams(item.PlaylistFields));
                casparService.UpdateTemplate(item.ChannelConfig, item.Layer, templateData);
            }
        }

        private List<PlaylistItemViewModel> GetSelectedItems()
        {
            // ToList makes a new list, so adding the selected row never changes the collection
            // bound to the grid.
            var items = playlistItemViewModels.Where(t => t.IsChecked).ToList();
            if (items.Count == 0)
            {
                if (dgPlaylistItems.SelectedItem is PlaylistItemViewModel item)
                    items.Add(item);
            }

            return items;
        }

        private void StartItem(PlaylistItemViewModel item)
        {
            if (!item.IsRunning)
            {
                // Starting clears the checkbox, so the next Play or Stop does not act on this row
                // again unless it is checked anew.
                item.IsChecked = false;
                item.IsRunning = true;
                item.IsFinished = false;
                item.Status = "ON AIR";
                item.StartedAt = DateTime.Now;
                item.FinishedAt = null;
                // The counter starts at zero so the worker's increments give the number of
                // refreshes in this run.
                item.UpdateCounter = 0;

                // Saving IsRunning is what brings the item into the worker's passes, because each
                // pass reads running items from the repository.
                playlistRepository.SavePlaylistItem(item.PlaylistItem);
                LogHelper.LogSystemInfo($"Playlist start: {item}");
            }
        }

        private void StopItem(PlaylistItemViewModel item)
        {
            if (item.IsRunning)
            {
                item.IsChecked = false;
                item.IsRunning = false;
                item.IsFinished = true;
                item.Status = "Stopped";
                item.FinishedAt = DateTime.Now;
                // Setting the counter to null means any later increment on this object leaves it
                // null.
                item.UpdateCounter = null;

                playlistRepository.SavePlaylistItem(item.PlaylistItem);
                LogHelper.LogSystemInfo($"Playlist stop: {item}");
            }
        }

        private List<ChannelConfig> CheckChannels(List<PlaylistItemViewModel> items)
        {
            var notAvailableChannels = new List<ChannelConfig>();

            foreach (var item in items)
            {
                // An unavailable channel is not added twice, as judged by List.Contains on
                // ChannelConfig.
                if (!CasparStatusService.CheckChannel(item.ChannelConfig) && !notAvailableChannels.Contains(item.ChannelConfig))
                    notAvailableChannels.Add(item.ChannelConfig);
            }

            return notAvailableChannels;
        }

        private Dictionary<string, string> GetAdditionalParams(List<PlaylistField> fields)
        {
            var result = new Dictionary<string, string>();
            // Hidden fields become name and value pairs; two hidden fields with the same name make
            // Dictionary.Add throw ArgumentException.
            fields.Where(t => t.IsHidden).ToList().ForEach(t => result.Add(t.FieldName, t.FieldValue));
            return result;
        }

        private void StartBackgroundWorker()
        {
            // Only one pass runs at a time; a Play during a pass relies on that pass's completion
            // to continue the loop.
            if (!backgroundWorker.IsBusy)
                backgroundWorker.RunWorkerAsync();
        }

        private void UpdateProbel(PlaylistItemViewModel item, PhaseType phase)
        {
            // Each of the three settings is looked up by phase and field name, and SingleOrDefault
            // throws if a phase has two entries with the same name.
            var probelServer = item.PlaylistProbels.SingleOrDefault(t => t.PhaseId == (int)phase && t.FieldName == "ProbelServerId");
            var probelDestination = item.PlaylistProbels.SingleOrDefault(t => t.PhaseId == (int)phase && t.FieldName == "ProbelDestination");
            var probelSource = item.PlaylistProbels.SingleOrDefault(t => t.PhaseId == (int) phase && t.FieldName == "ProbelSource");
            // Nothing is sent to the router unless a server is set for the phase.
            if (probelServer != null)
            {
                var server = systemRepository.GetProbelServerById(Convert.ToInt32(probelServer.FieldValue));
                // Destination and source go through Convert.ToByte, so their values must lie
                // between 0 and 255.
                ProbelService.AddConnectMessage(server, Convert.ToByte(probelDestination.FieldValue), Convert.ToByte(probelSource.FieldValue));
            }
        }
        #endregion

        #region background worker

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // Running items are read afresh from the repository on each pass, so items from
                // playlists not shown in the grid are also refreshed and stopped.
                var runningItems = playlistRepository.GetRunningPlaylistItems();
                itemsToStopFromBackground = new List<int>();
              
                if (runningItems?.Count > 0)
                {
                    // These view models are separate from the grid's, and backgroundItems keeps
                    // them for the completed handler.
                    var items = backgroundItems = runningItems.Select(t => new PlaylistItemViewModel(t)).ToList();

                    // Items are handled in parallel, so one slow Caspar call does not hold up the
                    // other items in the same pass.
                    Parallel.ForEach(items, (item) =>
                    {
                        try
                        {
                            // The lifted >= on a nullable DateTime is false when NextUpdateTime is
                            // null, so an item without one is never refreshed here. When a refresh
                            // is due, the stop check waits for a later pass.
                            if ((DateTime.Now >= item.NextUpdateTime) && CasparStatusService.CheckChannel(item.ChannelConfig))
                            {
                                UpdateTemplate(item.PlaylistItem);
                                // The incremented counter is saved with the item on the next line.
                                item.UpdateCounter++;
                                playlistRepository.SavePlaylistItem(item.PlaylistItem);
                            }
                            else if ((DateTime.Now >= item.StopTime) && CasparStatusService.CheckChannel(item.ChannelConfig))
                            {
                                // Only the Caspar stop and the router connect happen here; marking
                                // the item stopped is left to the completed handler on the UI
                                // thread.
                                StopTemplate(item);
                                // The lock is needed because List.Add is called from several
                                // parallel tasks.
                                lock (itemsToStopFromBackground)
                                    itemsToStopFromBackground.Add(item.ID);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing item is logged without ending the pass for the others.
                            LogHelper.LogException(ex);
                        }
                    });

                    // For example, 5 running items with 2 stopped gives 3, so another pass is
                    // started; 2 running with 2 stopped gives 0, and the loop ends.
                    backgroundItemsCount = runningItems.Count - itemsToStopFromBackground.Count;
                }
                else backgroundItemsCount = 0;
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
            }
            finally
            {
                // Sleeps until about the start of the next second, even after an exception: at
                // 12:00:00.300 it sleeps 700 ms, so passes stay near one per second.
                Thread.Sleep(1000 - DateTime.Now.Millisecond);
            }
        }

        /// <summary>
        /// Runs on the UI thread, which makes it the place where grid view models are marked as
        /// stopped. Items that are not in the currently shown playlist are marked stopped through
        /// the worker's own view models, so that no later pass sends their stop again.
        /// </summary>
        private void BackgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            try
            {
                if (itemsToStopFromBackground?.Count > 0)
                {
                    foreach (var itemId in itemsToStopFromBackground)
                    {
                        // The grid's own view model is preferred so the visible row shows the
                        // stop; Single throws if the ID is in neither list.
                        var item = playlistItemViewModels.SingleOrDefault(t => t.ID == itemId) ?? backgroundItems.Single(t => t.ID == itemId);
                        // StopItem acts only while the item is marked running, then saves it as
                        // stopped, which removes it from the next pass's repository read.
                        StopItem(item);
                    }
                }

                // The loop goes on by starting a new pass after each completion, until a pass
                // leaves no running items.
                if (backgroundItemsCount > 0)
                    StartBackgroundWorker();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }
        #endregion
    }
}
