/*
 * Lets an operator pick a season, round, export type (schedule, results or standings), channel,
 * layer and a set of templates, then plays league data on a channel, adds it to a playlist, and
 * stores per-season template and mapping choices. The combo and radio handlers are the only
 * writers of the selected* fields and exportType, and each change cascades into reloads.
 * ReloadSettings loads leagueOption for the current season and export type, and the three mapping
 * loaders then read its ID, so settings must be reloaded before mappings. Play renders an HTML
 * document from the main, row, alternate-row and group templates and their field mappings, uploads
 * it, and then sends the data for the chosen export type. A template with a duration hands a timed
 * stop to the background worker.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelnoVex.Manager.Helpers;
using PelnoVex.Manager.Services;
using PelnoVex.Manager.ViewModels;
using PelnoVex.Manager.Windows.Modules;
using PelnoVex.Shared.DTOs;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Enums;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Html5;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;
using Microsoft.Win32;

namespace PelnoVex.Manager.Views.Modules {
    /// <summary>
    /// Interaction logic for LeaguesView.xaml
    /// </summary>
    public partial class LeaguesView : UserControl {
        private readonly PlaylistRepository playlistRepository = new PlaylistRepository();
        private readonly SystemRepository systemRepository = new SystemRepository();
        private readonly EditorRepository editorRepository = new EditorRepository();
        private readonly LeagueRepository repository = new LeagueRepository();
        private readonly HtmlLeagueDocument htmlDocument = new HtmlLeagueDocument();
        /// <summary>
        /// One worker per view. Play starts it only when it is idle, so a second Play during a
        /// pending timed stop schedules no further stop.
        /// </summary>
        private readonly BackgroundWorker backgroundWorker = new BackgroundWorker();
        private readonly CasparService casparService = new CasparService();
        private readonly LeagueService leagueService = new LeagueService();
        private readonly ImportService importService = new ImportService();
        private readonly LicensingService licensingService = new LicensingService();

        private List<ChannelConfig> channels;
        private ChannelConfig selectedChannel;
        /// <summary>
        /// Loaded once per ReloadData and shared by all four template combos; ReloadSettings falls
        /// back to templates[0] from this same list.
        /// </summary>
        private List<Template> templates;
        private Template selectedTemplate;
        private Template selectedRowTemplate;
        private Template selectedAlterRowTemplate;
        private Template selectedGroupTemplate;
        /// <summary>
        /// Name of a collection field of the main template, chosen in cmbFields. Play passes it to
        /// GetDocument, and SaveLeagueOptions stores it as RowsContainerField.
        /// </summary>
        private string selectedField;
        /// <summary>
        /// Starts as Standings. The radio handlers change it, and it keys the saved LeagueOption,
        /// the Name and parameters of playlist items, and the mapping view models.
        /// </summary>
        private LeagueExportType exportType = LeagueExportType.Standings;
        /// <summary>
        /// Saved options for selectedSeason and exportType, or null when none are stored.
        /// ReloadSettings loads it and SaveLeagueOptions creates it.
        /// </summary>
        private LeagueOption leagueOption;
        private List<Shared.Entities.Playlist> playlists;
        private Shared.Entities.Playlist selectedPlaylist;
        private Season selectedSeason;
        /// <summary>
        /// Matches of selectedSeason at the current round, also bound to dgMatches. Play reads it
        /// for schedule and results, and Import refuses to run while it is non-empty.
        /// </summary>
        private List<Match> matches;
        /// <summary>
        /// Document-level field values built by ReloadMappings and bound to icMappings. Play passes
        /// the same list to the XmlLeagueHelper data builders, so edits in the UI reach the played
        /// data.
        /// </summary>
        private List<DynamicFieldViewModel> dynamicFields;

        public LeaguesView() {
            InitializeComponent();
            ReloadData();
            ReloadSettings();
            // The handler is attached here, but the worker is started only from Play.
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            // Hides the ucProbel control when the licence right is missing.
            GetRights();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e) {
            try {
                UiHelper.SetBusyState();
                // Lists and selections are loaded before saved settings, for the same reason as in
                // the constructor.
                ReloadData();
                ReloadSettings();
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Play_Click(object sender, RoutedEventArgs e) {
            try {
                // On an unavailable channel nothing is rendered, uploaded or played, and no play
                // message is added.
                if (!CasparStatusService.CheckChannel(selectedChannel)) {
                    UiHelper.ShowWarning(string.Format("Channel '{0}' is not available.", selectedChannel), "Warning");
                    return;
                }
                UiHelper.SetBusyState();
                // The play message is added before rendering, so it is already added even when a
                // later step throws.
                ucProbel.AddPlayMessage();

                // A null box value converts to 0. Convert.ToInt32 rounds a double to the nearest
                // even integer, for example 2.5 gives 2 and 3.5 gives 4.
                int layer = Convert.ToInt32(numLayer.Value);
                int round = Convert.ToInt32(numRound.Value);

                // Row mappings must be bound, that is, the row template must have plain fields.
                // Group mappings are optional and go through as null when grouping is off.
                List<LeagueMappingViewModel> rowMappings = (icRowMappings.ItemsSource as List<LeagueMappingViewModel>);
                List<LeagueMappingViewModel> groupMappings = (icGroupMappings.ItemsSource as List<LeagueMappingViewModel>);
                // Each view model is flattened to its field name, chosen column and image flag,
                // which is what the HTML builder takes.
                List<LeagueMappingDto> rowMappingsDto = rowMappings.Select(t => new LeagueMappingDto { FieldName = t.FieldName, ColumnName = t.SelectedColumnsName, IsImage = t.IsImage }).ToList();
                List<LeagueMappingDto> groupMappingsDto = groupMappings != null ? groupMappings.Select(t => new LeagueMappingDto { FieldName = t.FieldName, ColumnName = t.SelectedColumnsName, IsImage = t.IsImage }).ToList() : null;

                // The main and row templates must be selected. The alternate-row and group
                // template IDs pass as null when their combos are empty.
                string data = htmlDocument.GetDocument(selectedTemplate.ID, selectedRowTemplate.ID, selectedAlterRowTemplate?.ID, selectedGroupTemplate?.ID, selectedField, rowMappingsDto, groupMappingsDto);
                // The rendered document is uploaded for the main template before any play command
                // is sent.
                FileHelper.Upload(selectedTemplate, data);

                // Each export type has its own block. With one radio checked, exactly one data set
                // is played.
                if (rbSchedule.IsChecked == true) {
                    // Without paging, the whole loaded round is sent. With paging, ApplyPaging
                    // gets the page size and page number from the boxes.
                    List<Match> schedule = matches;
                    if (chkPaging.IsChecked == true)
                        schedule = leagueService.ApplyPaging(matches, Convert.ToInt32(numPageSize.Value), Convert.ToInt32(numPageNumber.Value));
                    // Day grouping follows chkGroupByDay. UpdateVariables receives the built data
                    // together with the season and the round read above.
                    var scheduleData = leagueService.UpdateVariables(XmlLeagueHelper.GetScheduleData(selectedChannel, dynamicFields, schedule, chkGroupByDay.IsChecked == true), selectedSeason, round);
                    casparService.PlayTemplate(selectedChannel, layer, selectedTemplate, scheduleData);
                }
                if (rbResults.IsChecked == true) {
                    List<Match> results = matches;
                    if (chkPaging.IsChecked == true)
                        results = leagueService.ApplyPaging(matches, Convert.ToInt32(numPageSize.Value), Convert.ToInt32(numPageNumber.Value));
                    var resultsData = leagueService.UpdateVariables(XmlLeagueHelper.GetResultsData(selectedChannel, dynamicFields, results), selectedSeason, round);
                    casparService.PlayTemplate(selectedChannel, layer, selectedTemplate, resultsData);
                }
                if (rbStandings.IsChecked == true) {
                    // Unlike matches, standings are not cached in the view. They are read from the
                    // repository for the season and round at each Play.
                    List<Standing> standings = repository.GetStandings(selectedSeason.ID, round);
                    if (chkPaging.IsChecked == true)
                        standings = leagueService.ApplyPaging(standings, Convert.ToInt32(numPageSize.Value), Convert.ToInt32(numPageNumber.Value));
                    var standingsData = leagueService.UpdateVariables(XmlLeagueHelper.GetStandingsData(selectedChannel, dynamicFields, standings), selectedSeason, round);
                    casparService.PlayTemplate(selectedChannel, layer, selectedTemplate, standingsData);
                }
                // Only a template with a duration schedules an automatic stop. The duration is
                // handed to Thread.Sleep in the worker.
                if (selectedTemplate.Duration != null) {
                    // If an earlier stop is still waiting, this Play adds none, and that earlier
                    // stop fires with its own channel and layer.
                    if (!backgroundWorker.IsBusy) {
                        // numStopDestination and numStopSource are read through .Value.Value, so
                        // both boxes must hold a number even when the stop flag is off.
                        backgroundWorker.RunWorkerAsync(new StopTemplateDto { TemplateDuration = selectedTemplate.Duration.Value, ChannelConfig = selectedChannel, Layer = layer, IsProbelRequired = ucProbel.chkProbelStop.IsChecked ?? false, ProbelServer = ucProbel.SelectedProbelServer, ProbelDestination = (int)ucProbel.numStopDestination.Value.Value, ProbelSource = (int)ucProbel.numStopSource.Value.Value });
                    }
                }
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Stop_Click(object sender, RoutedEventArgs e) {
            try {
                if (!CasparStatusService.CheckChannel(selectedChannel)) {
                    UiHelper.ShowWarning(string.Format("Channel '{0}' is not available.", selectedChannel), "Warning");
                    return;
                }
                UiHelper.SetBusyState();
                int layer = Convert.ToInt32(numLayer.Value);
                // Targets the channel and layer shown at click time, not necessarily the ones the
                // last Play used.
                casparService.StopTemplate(selectedChannel, layer);
                // The stop message is added only after the stop call returns without throwing.
                ucProbel.AddStopMessage();
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void ClearLayer_Click(object sender, RoutedEventArgs e) {
            try {
                if (!CasparStatusService.CheckChannel(selectedChannel)) {
                    UiHelper.ShowWarning(string.Format("Channel '{0}' is not available.", selectedChannel), "Warning");
                    return;
                }
                int layer = Convert.ToInt32(numLayer.Value);
                // The confirmation follows the availability check, so an unavailable channel never
                // prompts.
                if (MessageBox.Show(string.Format("Are you sure you want to clear {0}, layer {1}?", selectedChannel, layer), "Leagues", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) {
                    return;
                }
                UiHelper.SetBusyState();
                // Affects only the chosen layer, whereas Clear_Click clears the whole channel.
                casparService.ClearLayer(selectedChannel, layer);
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Clear_Click(object sender, RoutedEventArgs e) {
            try {
                if (!CasparStatusService.CheckChannel(selectedChannel)) {
                    UiHelper.ShowWarning(string.Format("Channel '{0}' is not available.", selectedChannel), "Warning");
                    return;
                }
                // Asks for confirmation before the whole channel is cleared; No leaves everything
                // untouched.
                if (MessageBox.Show(string.Format("Are you sure you want to clear {0}?", selectedChannel), "Leagues", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) {
                    return;
                }
                UiHelper.SetBusyState();
                casparService.ClearChannel(selectedChannel);
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e) {
            try {
                UiHelper.SetBusyState();

                // The item stores references and not rendered data. selectedPlaylist,
                // selectedChannel and selectedTemplate must be set, otherwise the null access is
                // caught, logged and shown.
                PlaylistItem playlistItem = new PlaylistItem {
                    PlaylistId = selectedPlaylist.ID,
                    ChannelId = selectedChannel.ID,
                    Layer = Convert.ToInt32(numLayer.Value),
                    TemplateId = selectedTemplate.ID
                };
                List<PlaylistField> playlistFields = new List<PlaylistField>();
                // Display name example: a season shown as "Spring", round 3, Schedule, with paging
                // on page 2, gives "Spring, Round #3, Schedule, Page #2". Without paging, the page
                // part is an empty string.
                playlistFields.Add(new PlaylistField {
                    FieldName = "Name",
                    FieldValue = string.Format("{0}, Round #{1}, {2}{3}", selectedSeason, Convert.ToInt32(numRound.Value), exportType, chkPaging.IsChecked == true ? string.Concat(", Page #", Convert.ToInt32(numPageNumber.Value)) : string.Empty)
                });
                // Stores the query as text (module, season ID, round and export type) rather than
                // the data itself.
                Dictionary<string, string> parameters = new Dictionary<string, string> {
                    { "Module", "Leagues" },
                    { "SeasonId", selectedSeason.ID.ToString() },
                    { "RoundNumber", Convert.ToInt32(numRound.Value).ToString() },
                    { "ExportType", exportType.ToString() },
                };
                // Without paging, neither page key is stored.
                if (chkPaging.IsChecked == true) {
                    parameters.Add("PageSize", Convert.ToInt32(numPageSize.Value).ToString());
                    parameters.Add("PageNumber", Convert.ToInt32(numPageNumber.Value).ToString());
                }
                // ucProbel contributes its own parameter set, which is passed separately from the
                // league parameters.
                playlistRepository.AddPlaylistItem(playlistItem, playlistFields, parameters, ucProbel.AddParameters());
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void SaveMapping_Click(object sender, RoutedEventArgs e) {
            try {
                UiHelper.SetBusyState();
                // Order matters. SaveLeagueOptions creates leagueOption when none exists, and the
                // three mapping savers then read leagueOption.ID.
                SaveLeagueOptions();
                SaveMappings();
                SaveRowMappings();
                SaveGroupMappings();
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void AddMatch_Click(object sender, RoutedEventArgs e) {
            try {
                // New matches are tied to the selected season, and the grid reloads only when the
                // dialog returns true.
                MatchWindow window = new MatchWindow(selectedSeason.ID);
                if (window.ShowDialog() == true)
                    ReloadMatches();
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void EditMatch_Click(object sender, RoutedEventArgs e) {
            try {
                Edit();
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Grid_DoubleClick(object sender, MouseButtonEventArgs e) {
            try {
                Edit();
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void DeleteMatch_Click(object sender, RoutedEventArgs e) {
            // Confirmation is asked before anything is read. Deletion then marks the selected
            // match Deleted and lets SaveMatch persist that state.
            if (MessageBox.Show("Are you sure you want to delete selected record?", "Matches", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) {
                return;
            }
            try {
                UiHelper.SetBusyState();
                Match item = dgMatches.SelectedItem as Match;
                item.ObjectState = ObjectState.Deleted;
                repository.SaveMatch(item);
                ReloadMatches();
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Import_Click(object sender, RoutedEventArgs e) {
            try {
                // A null or empty match list lets the import proceed; a round that already has
                // matches is refused.
                if (matches?.Count > 0) {
                    UiHelper.ShowWarning("Selected round already contains matches, import is not available.", "Warning");
                    return;
                }
                OpenFileDialog dialog = new OpenFileDialog();
                if (dialog.ShowDialog() == true) {
                    UiHelper.SetBusyState();
                    // The round is read at import time, so matches go into the round shown in the
                    // box, and the grid reloads afterwards.
                    int round = Convert.ToInt32(numRound.Value);
                    importService.ImportMatches(dialog.FileName, selectedSeason.ID, round);
                    ReloadMatches();
                }
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Edit() {
            Match item = dgMatches.SelectedItem as Match;
            // With no row selected, a double-click or Edit does nothing.
            if (item != null) {
                MatchWindow window = new MatchWindow(item);
                if (window.ShowDialog() == true)
                    ReloadMatches();
            }
        }

        private void cmbChannels_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                selectedChannel = cmbChannels.SelectedItem as ChannelConfig;
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void cmbPlaylists_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                selectedPlaylist = cmbPlaylists.SelectedItem as Shared.Entities.Playlist;
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void cmbTemplates_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                selectedTemplate = cmbTemplates.SelectedItem as Template;
                // When the combo is cleared, the previous fields and mappings stay bound.
                // ReloadFields runs first, and its selection of the first collection field updates
                // selectedField through cmbFields_SelectionChanged.
                if (selectedTemplate != null) {
                    ReloadFields();
                    ReloadMappings();
                }
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void cmbFields_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                selectedField = cmbFields.SelectedItem as string;
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void cmbTemplatesRow_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                selectedRowTemplate = cmbTemplatesRow.SelectedItem as Template;
                // ReloadRowMappings returns early on null, so clearing this combo keeps the old
                // row mappings on screen.
                ReloadRowMappings();
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void cmbTemplatesRowAlter_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                // The alternate row template has no mappings of its own. It is only passed to
                // GetDocument and saved.
                selectedAlterRowTemplate = cmbTemplatesRowAlter.SelectedItem as Template;
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void cmbTemplatesGroup_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                selectedGroupTemplate = cmbTemplatesGroup.SelectedItem as Template;
                // Clearing the group combo leaves the old list bound, which is why
                // chkGroupByDay_Unchecked clears icGroupMappings itself.
                ReloadGroupMappings();
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Jumps to the highest round of the new season, then reloads matches and the saved options
        /// and mappings for it. Setting numRound also raises Round_ValueChanged, so matches may
        /// load twice.
        /// </summary>
        private void cmbSeasons_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            try {
                selectedSeason = cmbSeasons.SelectedItem as Season;
                if (selectedSeason != null) {
                    numRound.Value = repository.GetMaxRoundNumber(selectedSeason.ID);
                    ReloadMatches();
                    // Settings load before the mapping loaders, so those loaders read the
                    // leagueOption of the new season.
                    ReloadSettings();
                    ReloadMappings();
                    ReloadRowMappings();
                    ReloadGroupMappings();
                }
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Round_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double?> e) {
            try {
                // Only matches depend on the round. Saved options are kept per season and export
                // type, not per round.
                ReloadMatches();
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void rbSchedule_Checked(object sender, RoutedEventArgs e) {
            try {
                // exportType is set first because ReloadSettings and the mapping loaders key on
                // it. The mappings are reloaded explicitly, since re-selecting the same template
                // raises no selection change.
                exportType = LeagueExportType.Schedule;
                ReloadSettings();
                ReloadMappings();
                ReloadRowMappings();
                ReloadGroupMappings();
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void rbResults_Checked(object sender, RoutedEventArgs e) {
            try {
                // Same sequence as rbSchedule_Checked, for the results option and row mappings.
                exportType = LeagueExportType.Results;
                ReloadSettings();
                ReloadMappings();
                ReloadRowMappings();
                ReloadGroupMappings();
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void rbStandings_Checked(object sender, RoutedEventArgs e) {
            try {
                // Same sequence as rbSchedule_Checked, for the standings option and row mappings.
                exportType = LeagueExportType.Standings;
                ReloadSettings();
                ReloadMappings();
                ReloadRowMappings();
                ReloadGroupMappings();
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void chkGroupByDay_Unchecked(object sender, RoutedEventArgs e) {
            try {
                // Clearing the combo sets selectedGroupTemplate to null through its handler, so
                // Play renders with no group template and sends null group mappings. The list is
                // cleared here because ReloadGroupMappings returns early on null.
                cmbTemplatesGroup.SelectedItem = null;
                icGroupMappings.ItemsSource = null;
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Selects the first item in each list. Setting a season here fires its selection handler,
        /// which loads the matches and settings. Templates are bound last, so that first settings
        /// load returns early, and the constructor and Refresh call ReloadSettings again afterwards.
        /// </summary>
        private void ReloadData() {
            // When a list comes back null or empty, its combo keeps whatever items and selection
            // it had before.
            channels = systemRepository.GetChannels(true);
            if (channels?.Count > 0) {
                cmbChannels.ItemsSource = channels;
                cmbChannels.SelectedItem = channels[0];
            }
            playlists = playlistRepository.GetPlaylists(true);
            if (playlists?.Count > 0) {
                cmbPlaylists.ItemsSource = playlists;
                cmbPlaylists.SelectedItem = playlists[0];
            }
            List<Season> seasons = repository.GetSeasons(true);
            if (seasons?.Count > 0) {
                cmbSeasons.ItemsSource = seasons;
                cmbSeasons.SelectedItem = seasons[0];
            }
            // Only templates of the Leagues module type are offered.
            templates = editorRepository.GetTemplates(true, (int)ModuleType.Leagues);
            if (templates?.Count > 0) {
                // One list feeds all four combos, so any league template can serve as main, row,
                // alternate or group template. No selection is made here; ReloadSettings selects
                // the templates.
                cmbTemplates.ItemsSource = templates;
                cmbTemplatesRow.ItemsSource = templates;
                cmbTemplatesRowAlter.ItemsSource = templates;
                cmbTemplatesGroup.ItemsSource = templates;
            }
        }

        /// <summary>
        /// Restores the saved choices for the season and export type. A template ID that is no
        /// longer found falls back to the first template; an alternate row template that was
        /// never chosen stays unset.
        /// </summary>
        private void ReloadSettings() {
            if (selectedSeason == null) return;
            if (templates == null) return;

            // One option record exists per season and export type.
            leagueOption = repository.GetLeagueOption(selectedSeason.ID, (int)exportType);
            if (leagueOption != null) {
                // Re-selecting the template already shown raises no SelectionChanged, so fields
                // and mappings are not reloaded from here in that case. SingleOrDefault expects
                // template IDs to be unique.
                cmbTemplates.SelectedItem = templates.SingleOrDefault(t => t.ID == leagueOption.TemplateId) ?? templates[0];
                // Set after the main template, whose handler has just refilled cmbFields. The
                // saved field name is expected to be among those fields.
                cmbFields.SelectedItem = leagueOption.RowsContainerField;
                cmbTemplatesRow.SelectedItem = templates.SingleOrDefault(t => t.ID == leagueOption.RowTemplateId) ?? templates[0];
                cmbTemplatesRowAlter.SelectedItem = leagueOption.AlterRowTemplateId != null ? templates.SingleOrDefault(t => t.ID == leagueOption.AlterRowTemplateId) ?? templates[0] : null;
                // A stored group template turns grouping on, and an empty or null one turns it
                // off.
                if (!string.IsNullOrEmpty(leagueOption.GroupTemplateId)) {
                    chkGroupByDay.IsChecked = true;
                    cmbTemplatesGroup.SelectedItem = templates.SingleOrDefault(t => t.ID == leagueOption.GroupTemplateId) ?? templates[0];
                } else {
                    chkGroupByDay.IsChecked = false;
                    cmbTemplatesGroup.SelectedItem = null;
                }
                // A stored page size turns paging on, and the page number stays as the user left
                // it. Without one, the boxes reset to size 10 and page 1.
                if (leagueOption.PageSize != null) {
                    chkPaging.IsChecked = true;
                    numPageSize.Value = leagueOption.PageSize;
                } else {
                    chkPaging.IsChecked = false;
                    numPageSize.Value = 10;
                    numPageNumber.Value = 1;
                }
            } else {
                // With no saved option, only paging is reset. The template selections keep their
                // previous values.
                chkPaging.IsChecked = false;
                numPageSize.Value = 10;
                numPageNumber.Value = 1;
            }
        }

        private void ReloadMatches() {
            // Returns quietly if the grid or the season is not available yet.
            if (dgMatches == null) return;
            if (selectedSeason == null) return;

            int round = Convert.ToInt32(numRound.Value);
            // The list is replaced rather than updated, and the same instance is bound to the grid
            // and read by Play and Import.
            matches = repository.GetMatches(selectedSeason.ID, round);
            dgMatches.ItemsSource = matches;
        }

        private void ReloadFields() {
            // Cleared first, so a template without collection fields leaves the combo empty
            // instead of showing the previous template's fields.
            cmbFields.ItemsSource = null;
            if (selectedTemplate != null) {
                // Only named collection fields qualify as the rows container. The first one
                // becomes the default, and ReloadSettings may override it afterwards.
                List<TemplateItem> items = editorRepository.GetTemplateItems(selectedTemplate.ID).Where(t => !string.IsNullOrEmpty(t.FieldName) && t.IsCollection).ToList();
                if (items?.Count > 0) {
                    cmbFields.ItemsSource = items.Select(t => t.FieldName).ToList();
                    cmbFields.SelectedItem = items[0].FieldName;
                }
            }
        }

        private void ReloadMappings() {
            if (selectedTemplate == null) return;

            // Plain, non-collection fields sorted by name become the document mappings. A stored
            // value is kept only if it is non-empty. dynamicFields is empty when the template has
            // no such fields.
            List<TemplateItem> templateItems = editorRepository.GetTemplateItems(selectedTemplate.ID).Where(t => !string.IsNullOrEmpty(t.FieldName) && !t.IsCollection).OrderBy(t => t.FieldName).ToList();
            // Header mappings come from the saved option. Without one, every field keeps the view
            // model's default value.
            List<LeagueOptionMapping> fieldMappings = leagueOption != null ? repository.GetMappings(leagueOption.ID, (int)LeagueMappingType.Header) : null;

            dynamicFields = new List<DynamicFieldViewModel>();
            if (templateItems?.Count > 0) {
                foreach (TemplateItem field in templateItems) {
                    DynamicFieldViewModel item = new DynamicFieldViewModel(field.FieldName, field.FieldTypeId);
                    // Matched by field name. For example, a stored pair (Title, ColA) sets Title's
                    // value to ColA.
                    string fieldValue = fieldMappings?.SingleOrDefault(t => t.FieldName == field.FieldName)?.ColumnName;
                    if (!string.IsNullOrEmpty(fieldValue)) {
                        item.FieldValue = fieldValue;
                    }
                    dynamicFields.Add(item);
                }
                icMappings.ItemsSource = dynamicFields;
            } else {
                icMappings.ItemsSource = null;
            }
        }

        private void ReloadRowMappings() {
            // A null row template leaves the previously bound list in place.
            if (selectedRowTemplate == null) return;

            List<TemplateItem> templateItems = editorRepository.GetTemplateItems(selectedRowTemplate.ID).Where(t => !string.IsNullOrEmpty(t.FieldName) && !t.IsCollection).OrderBy(t => t.FieldName).ToList();
            // Row mappings are stored separately from header and group mappings under the same
            // option.
            List<LeagueOptionMapping> fieldMappings = leagueOption != null ? repository.GetMappings(leagueOption.ID, (int)LeagueMappingType.Row) : null;

            if (templateItems?.Count > 0) {
                List<LeagueMappingViewModel> items = new List<LeagueMappingViewModel>();
                foreach (TemplateItem field in templateItems) {
                    // The final flag is false here and true in ReloadGroupMappings. Each view
                    // model also receives exportType.
                    LeagueMappingViewModel item = new LeagueMappingViewModel(field.FieldName, field.FieldTypeId, exportType, false);
                    string fieldValue = fieldMappings?.SingleOrDefault(t => t.FieldName == field.FieldName)?.ColumnName;
                    if (!string.IsNullOrEmpty(fieldValue)) {
                        item.SelectedColumnsName = fieldValue;
                    }
                    items.Add(item);
                }
                icRowMappings.ItemsSource = items;
            } else {
                icRowMappings.ItemsSource = null;
            }
        }

        private void ReloadGroupMappings() {
            if (selectedGroupTemplate == null) return;

            List<TemplateItem> templateItems = editorRepository.GetTemplateItems(selectedGroupTemplate.ID).Where(t => !string.IsNullOrEmpty(t.FieldName) && !t.IsCollection).OrderBy(t => t.FieldName).ToList();
            // Group mappings are stored under the GroupHeader type of the same option.
            List<LeagueOptionMapping> fieldMappings = leagueOption != null ? repository.GetMappings(leagueOption.ID, (int)LeagueMappingType.GroupHeader) : null;

            if (templateItems?.Count > 0) {
                List<LeagueMappingViewModel> items = new List<LeagueMappingViewModel>();
                foreach (TemplateItem field in templateItems) {
                    LeagueMappingViewModel item = new LeagueMappingViewModel(field.FieldName, field.FieldTypeId, exportType, true);
                    string fieldValue = fieldMappings?.SingleOrDefault(t => t.FieldName == field.FieldName)?.ColumnName;
                    if (!string.IsNullOrEmpty(fieldValue)) {
                        item.SelectedColumnsName = fieldValue;
                    }
                    items.Add(item);
                }
                icGroupMappings.ItemsSource = items;
            } else {
                icGroupMappings.ItemsSource = null;
            }
        }

        private void SaveLeagueOptions() {
            // A new option is marked Added and an Unchanged one becomes Modified. Any other state
            // is left as it is.
            if (leagueOption == null)
                leagueOption = new LeagueOption { ObjectState = ObjectState.Added };
            else if (leagueOption.ObjectState == ObjectState.Unchanged)
                leagueOption.ObjectState = ObjectState.Modified;

            leagueOption.SeasonId = selectedSeason.ID;
            leagueOption.ExportTypeId = (int)exportType;
            // selectedTemplate and selectedRowTemplate must be set here; only the alternate and
            // group templates may be empty.
            leagueOption.TemplateId = selectedTemplate.ID;
            leagueOption.RowsContainerField = selectedField;
            leagueOption.RowTemplateId = selectedRowTemplate.ID;
            // The alternate and group templates are read from the combos, so an empty combo saves
            // null. ReloadSettings reads null as "unset" or "grouping off".
            leagueOption.AlterRowTemplateId = (cmbTemplatesRowAlter.SelectedItem as Template)?.ID;
            leagueOption.GroupTemplateId = (cmbTemplatesGroup.SelectedItem as Template)?.ID;
            // The page size is stored only with paging on, for example 20 is stored as 20. The
            // page number is never saved.
            leagueOption.PageSize = chkPaging.IsChecked == true && numPageSize.Value != null ? Convert.ToInt32(numPageSize.Value) : (int?)null;

            repository.SaveLeagueOption(leagueOption);
        }

        /// <summary>
        /// Replaces the stored document mappings in one pass. Existing rows start as Deleted, and
        /// each field still on screen turns its row into Modified or adds a new row. The Deleted
        /// rows that are left are saved too, so a field no longer on screen loses its mapping.
        /// </summary>
        private void SaveMappings() {
            List<LeagueOptionMapping> mappings = new List<LeagueOptionMapping>();
            List<LeagueOptionMapping> fieldMappings = repository.GetMappings(leagueOption.ID, (int)LeagueMappingType.Header);
            // Example: stored Title and Score, and Title and Venue on screen, gives Title
            // Modified, Venue Added and Score left Deleted.
            fieldMappings?.ForEach(t => t.ObjectState = ObjectState.Deleted);

            // The document mappings list is empty when the template has no plain field.
            foreach (DynamicFieldViewModel fieldMapping in (icMappings.ItemsSource as List<DynamicFieldViewModel>) ?? new List<DynamicFieldViewModel>()) {
                // Existing rows are matched by field name against the freshly loaded set.
                LeagueOptionMapping item = fieldMappings.SingleOrDefault(t => t.FieldName == fieldMapping.Name);
                if (item != null) {
                    item.ObjectState = ObjectState.Modified;
                } else {
                    item = new LeagueOptionMapping {
                        ObjectState = ObjectState.Added,
                        LeagueOptionId = leagueOption.ID,
                        MappingTypeId = (int)LeagueMappingType.Header,
                        FieldName = fieldMapping.Name,
                        FieldTypeId = fieldMapping.FieldTypeId
                    };
                }
                // The value is written for both kept and new rows, even when it is null or empty.
                item.ColumnName = fieldMapping.FieldValue;
                mappings.Add(item);
            }

            // Rows still marked Deleted are appended to the kept and new rows, and everything goes
            // to the repository in one call.
            repository.SaveMappings(mappings.Concat(fieldMappings.Where(t => t.IsDeleted)).ToList());
        }

        private void SaveRowMappings() {
            List<LeagueOptionMapping> mappings = new List<LeagueOptionMapping>();
            // Same replace-in-one-pass scheme as SaveMappings, applied to Row mappings from
            // icRowMappings.
            List<LeagueOptionMapping> fieldMappings = repository.GetMappings(leagueOption.ID, (int)LeagueMappingType.Row);
            fieldMappings?.ForEach(t => t.ObjectState = ObjectState.Deleted);

            foreach (LeagueMappingViewModel fieldMapping in (icRowMappings.ItemsSource as List<LeagueMappingViewModel>) ?? new List<LeagueMappingViewModel>()) {
                LeagueOptionMapping item = fieldMappings.SingleOrDefault(t => t.FieldName == fieldMapping.FieldName);
                if (item != null) {
                    item.ObjectState = ObjectState.Modified;
                } else {
                    item = new LeagueOptionMapping {
                        ObjectState = ObjectState.Added,
                        LeagueOptionId = leagueOption.ID,
                        MappingTypeId = (int)LeagueMappingType.Row,
                        FieldName = fieldMapping.FieldName,
                        FieldTypeId = fieldMapping.FieldTypeId
                    };
                }
                // Row view models carry their value in SelectedColumnsName, not in FieldValue.
                item.ColumnName = fieldMapping.SelectedColumnsName;
                mappings.Add(item);
            }

            repository.SaveMappings(mappings.Concat(fieldMappings.Where(t => t.IsDeleted)).ToList());
        }

        private void SaveGroupMappings() {
            List<LeagueOptionMapping> mappings = new List<LeagueOptionMapping>();
            // Same scheme again, for GroupHeader mappings.
            List<LeagueOptionMapping> fieldMappings = repository.GetMappings(leagueOption.ID, (int)LeagueMappingType.GroupHeader);
            fieldMappings?.ForEach(t => t.ObjectState = ObjectState.Deleted);

            // After grouping is unchecked, the list is null, so every stored group mapping stays
            // Deleted and is removed.
            foreach (LeagueMappingViewModel fieldMapping in (icGroupMappings.ItemsSource as List<LeagueMappingViewModel>) ?? new List<LeagueMappingViewModel>()) {
                LeagueOptionMapping item = fieldMappings.SingleOrDefault(t => t.FieldName == fieldMapping.FieldName);
                if (item != null) {
                    item.ObjectState = ObjectState.Modified;
                } else {
                    item = new LeagueOptionMapping {
                        ObjectState = ObjectState.Added,
                        LeagueOptionId = leagueOption.ID,
                        MappingTypeId = (int)LeagueMappingType.GroupHeader,
                        FieldName = fieldMapping.FieldName,
                        FieldTypeId = fieldMapping.FieldTypeId
                    };
                }
                item.ColumnName = fieldMapping.SelectedColumnsName;
                mappings.Add(item);
            }

            repository.SaveMappings(mappings.Concat(fieldMappings.Where(t => t.IsDeleted)).ToList());
        }

        public void GetRights() {
            // Collapsed rather than hidden, so the control takes no layout space when the right
            // named by this string is not granted.
            ucProbel.Visibility = licensingService.CheckRight("Protocol_SW-P-08") ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Runs on a worker thread after Play when the template has a duration. It sleeps for that
        /// duration, then stops the layer and optionally sends the router stop message. The stop
        /// uses the values captured at Play time, so changing the channel or layer in the meantime
        /// does not redirect it. Exceptions are logged and shown through the dispatcher, because a
        /// worker thread cannot show UI.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e) {
            try {
                // The argument is the StopTemplateDto built in Play.
                var item = e.Argument as StopTemplateDto;
                // Blocks only the worker thread. The view stays responsive while it waits.
                System.Threading.Thread.Sleep(item.TemplateDuration);
                casparService.StopTemplate(item.ChannelConfig, item.Layer);
                if (item.IsProbelRequired) {
                    ucProbel.AddStopMessage(item.ProbelServer, item.ProbelDestination, item.ProbelSource);
                }
            } catch (Exception ex) {
                LogHelper.LogException(ex);
                Dispatcher.Invoke(() => UiHelper.ShowException(ex));
            }
        }
    }
}
