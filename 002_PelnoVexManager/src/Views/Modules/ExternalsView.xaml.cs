/*
 * Drives playout of external templates: the user picks a channel, layer, template and playlist,
 * fills the template's fields by hand or from a data source row, then plays, stops or clears
 * through CasparService, or stores the setup as a playlist item. Selecting a template rebuilds the
 * field list from its comma-separated field names and reloads the mappings between the current
 * data source and those fields, and changing the data source reloads the mappings too. When a
 * played template has a duration, a background worker waits that long, stops the layer and can add
 * a stop message through ucProbel.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using PelnoVex.Manager.Services;
using PelnoVex.Manager.ViewModels;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.DTOs;
using System.Threading;

namespace PelnoVex.Manager.Views.Modules
{
    /// <summary>
    /// Interaction logic for ExternalsView.xaml
    /// </summary>
    public partial class ExternalsView : UserControl
    {
        private readonly EditorRepository editorRepository = new EditorRepository();
        private readonly PlaylistRepository playlistRepository = new PlaylistRepository();
        private readonly SystemRepository systemRepository = new SystemRepository();
        private readonly CasparService casparService = new CasparService();
        private readonly MappingService mappingService = new MappingService();
        private readonly LicensingService licensingService = new LicensingService();
        /// <summary>
        /// There is a single worker for the timed stop: Play_Click checks IsBusy, so a second play
        /// while a stop is pending schedules no further stop.
        /// </summary>
        private readonly BackgroundWorker backgroundWorker = new BackgroundWorker();

        private List<ChannelConfig> channels;
        private ChannelConfig selectedChannel;
        private List<TemplateExternal> templates;
        private TemplateExternal selectedTemplate;
        private List<Shared.Entities.Playlist> playlists;
        private Shared.Entities.Playlist selectedPlaylist;
        /// <summary>
        /// These view models hold the values of the selected template's fields; they feed the play
        /// data, the empty-field check and the fields saved with a playlist item.
        /// </summary>
        private List<DynamicFieldViewModel> dynamicFields;
        private List<DynamicFieldMappingViewModel> dynamicFieldsMappings;

        public ExternalsView()
        {
            InitializeComponent();

            // Handlers are attached before ReloadData, so the first selections made there already
            // reach the mapping control.
            ucDataSource.SelectionChanged += DataSource_SelectionChanged;
            ucMapping.ApplyClicked += Mapping_ApplyClicked;
            ReloadData();
            ucMapping.SelectedDataSource = ucDataSource.SelectedDataSource;

            // The worker runs the timed stop; it has no completion handler, so failures there are
            // shown through the dispatcher.
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            GetRights();
        }

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UiHelper.SetBusyState();

                ReloadData();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Play_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Every action that sends to the server first checks that the selected channel is
                // available, and warns instead of sending anything.
                if (!CasparStatusService.CheckChannel(selectedChannel))
                {
                    UiHelper.ShowWarning($"Channel '{selectedChannel}' is not available.", "Warning");
                    return;
                }

                // The prompt appears only when some field is empty; answering No returns before
                // the busy state is set or any message is added.
                if (CheckEmptyFields()
                    && MessageBox.Show("There are empty template fields, do you want to continue?",
                        "Externals", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                UiHelper.SetBusyState();
                ucProbel.AddPlayMessage();

                var layer = Convert.ToInt32(numLayer.Value);
                // Template data is built from the current field values, so edits to the fields
                // take effect on the next play.
                var data = XmlHelper.GetTemplateData(selectedChannel, dynamicFields);
                casparService.PlayTemplate(selectedChannel, layer, selectedTemplate, data);
                // Duration goes to Thread.Sleep in BackgroundWorker_DoWork, so it counts
                // milliseconds: a Duration of 5000 stops the layer about five seconds after play.
                if (selectedTemplate.Duration != null && !backgroundWorker.IsBusy)
                {
                    // The ucProbel settings are read here, when play is clicked, so the delayed
                    // stop uses these values even if the controls change during the wait.
                    backgroundWorker.RunWorkerAsync(new StopTemplateDto
                    {
                        TemplateDuration = (int)selectedTemplate.Duration,
                        ChannelConfig = selectedChannel,
                        Layer = layer,
                        IsProbelRequired = ucProbel.chkProbelStop.IsChecked ?? false,
                        ProbelServer = ucProbel.SelectedProbelServer,
                        ProbelDestination = (int)ucProbel.numStopDestination.Value.Value,
                        ProbelSource = (int)ucProbel.numStopSource.Value.Value
                    });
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
                if (!CasparStatusService.CheckChannel(selectedChannel))
                {
                    UiHelper.ShowWarning($"Channel '{selectedChannel}' is not available.", "Warning");
                    return;
                }

                UiHelper.SetBusyState();

                var layer = Convert.ToInt32(numLayer.Value);
                // A manual stop calls AddStopMessage after every successful stop, without the
                // checkbox test that the timed stop applies.
                casparService.StopTemplate(selectedChannel, layer);
                ucProbel.AddStopMessage();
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
                if (!CasparStatusService.CheckChannel(selectedChannel))
                {
                    UiHelper.ShowWarning($"Channel '{selectedChannel}' is not available.", "Warning");
                    return;
                }

                var layer = Convert.ToInt32(numLayer.Value);
                // Clearing asks for confirmation naming the channel and layer before anything is
                // sent; Clear_Click does the same for the whole channel.
                if (MessageBox.Show($"Are you sure you want to clear {selectedChannel}, layer {layer}?",
                    "Externals", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                UiHelper.SetBusyState();

                casparService.ClearLayer(selectedChannel, layer);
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
                if (!CasparStatusService.CheckChannel(selectedChannel))
                {
                    UiHelper.ShowWarning($"Channel '{selectedChannel}' is not available.", "Warning");
                    return;
                }

                if (MessageBox.Show($"Are you sure you want to clear {selectedChannel}?", "Externals",
                    MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                UiHelper.SetBusyState();

                casparService.ClearChannel(selectedChannel);
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Unlike Play_Click, the busy state is set here before the empty-field prompt.
                UiHelper.SetBusyState();

                if (CheckEmptyFields()
                    && MessageBox.Show("There are empty template fields, do you want to continue?", "Externals",
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                // The item records the current playlist, channel, layer and template IDs, and each
                // dynamic field is copied into one PlaylistField, which is stored with the
                // ucProbel parameters.
                var playlistItem = new PlaylistItem
                {
                    PlaylistId = selectedPlaylist.ID,
                    ChannelId = selectedChannel.ID,
                    Layer = Convert.ToInt32(numLayer.Value),
                    TemplateId = selectedTemplate.ID
                };
                var fieldValues = new List<PlaylistField>();
                dynamicFields.ForEach(t => fieldValues.Add(new PlaylistField
                {
                    FieldName = t.Name,
                    FieldValue = t.FieldValue,
                    FieldTypeId = t.FieldTypeId
                }));

                playlistRepository.AddPlaylistItem(playlistItem, fieldValues, null, ucProbel.AddParameters());
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void cmbChannels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The selection is cached for the button handlers; an empty selection or an item
                // of another type leaves it null.
                selectedChannel = cmbChannels.SelectedItem as ChannelConfig;
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void cmbTemplates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                selectedTemplate = cmbTemplates.SelectedItem as TemplateExternal;
                // Only a real template updates the mapping control and reloads fields and
                // mappings; a null selection keeps the previous fields.
                if (selectedTemplate != null)
                {
                    ucMapping.SelectedTemplateId = selectedTemplate.ID;
                    ReloadDynamicFields();
                    ReloadMappings();
                }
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
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void DataSource_SelectionChanged(object sender, EventArgs e)
        {
            // The mapping control gets the new source before the mappings are rebuilt against its
            // table.
            ucMapping.SelectedDataSource = ucDataSource.SelectedDataSource;
            ReloadMappings();
        }

        private void Mapping_ApplyClicked(object sender, EventArgs e)
        {
            try
            {
                ApplySingleMapping();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Each list selects its first entry when it has any, which fires the matching selection
        /// handler, while a null or empty list keeps the previous items. The data source control is
        /// reloaded last, so its SelectionChanged rebuilds the mappings against the freshly loaded
        /// table after the template handler has built the fields.
        /// </summary>
        private void ReloadData()
        {
            channels = systemRepository.GetChannels(true);
            if (channels?.Count > 0)
            {
                cmbChannels.ItemsSource = channels;
                cmbChannels.SelectedItem = channels[0];
            }

            templates = systemRepository.GetExternalTemplates(true);
            if (templates?.Count > 0)
            {
                cmbTemplates.ItemsSource = templates;
                cmbTemplates.SelectedItem = templates[0];
            }

            playlists = playlistRepository.GetPlaylists(true);
            if (playlists?.Count > 0)
            {
                cmbPlaylists.ItemsSource = playlists;
                cmbPlaylists.SelectedItem = playlists[0];
            }

            ucDataSource.ReloadData();
        }

        private void ReloadDynamicFields()
        {
            // Resetting first means a template with no fields leaves an empty list rather than the
            // previous template's fields, so CheckEmptyFields finds nothing empty.
            icFields.ItemsSource = null;
            dynamicFields = new List<DynamicFieldViewModel>();
            if (selectedTemplate != null && !string.IsNullOrEmpty(selectedTemplate.Fields))
            {
                // Fields holds comma-separated names: "Title,Subtitle" yields two field view
                // models in that order.
                dynamicFields = new List<DynamicFieldViewModel>(
                    selectedTemplate.Fields.Split(',').Select(t => new DynamicFieldViewModel(t)));
                icFields.ItemsSource = dynamicFields;
            }
        }

        private void ReloadMappings()
        {
            // Mappings depend on the template, the data source and its loaded table, so this runs
            // whenever the template or the data source selection changes.
            dynamicFieldsMappings = mappingService.ReloadMappings(selectedTemplate, ucDataSource.SelectedDataSource, ucDataSource.DataSourceData);
            ucMapping.icMappings.ItemsSource = dynamicFieldsMappings;
        }

        private void ApplySingleMapping()
        {
            // Works on the stored mappings and the current field view models together with the
            // data source grid itself rather than DataSourceData; Mapping_ApplyClicked is its only
            // caller.
            mappingService.ApplySingleMapping(dynamicFieldsMappings, dynamicFields, ucDataSource.dgDataSource);
        }

        public void GetRights()
        {
            // For the free version CheckRight is not evaluated; ucProbel is shown only when the
            // licence is not free and grants the Protocol_SW-P-08 right.
            var isFreeVersion = licensingService.IsFreeVersion();
            ucProbel.Visibility = isFreeVersion || !licensingService.CheckRight("Protocol_SW-P-08")
                ? Visibility.Collapsed : Visibility.Visible;
        }

        private bool CheckEmptyFields()
        {
            // True if any field value is null or empty; Play_Click and Add_Click both use it to
            // ask before going on.
            return dynamicFields.Exists(t => string.IsNullOrEmpty(t.FieldValue));
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // The DTO carries everything the stop needs, so this thread reads neither the
                // selection fields nor the layer control.
                var dto = e.Argument as StopTemplateDto;
                // Only the worker thread blocks for TemplateDuration milliseconds, so the UI stays
                // responsive during the wait.
                Thread.Sleep(dto.TemplateDuration);
                casparService.StopTemplate(dto.ChannelConfig, dto.Layer);
                // The stop message is added only if the ucProbel stop box was checked at play
                // time.
                if (dto.IsProbelRequired)
                {
                    ucProbel.AddStopMessage(dto.ProbelServer, dto.ProbelDestination, dto.ProbelSource);
                }
            }
            catch (Exception ex)
            {
                // This runs on the worker thread, so the error is shown through the dispatcher.
                LogHelper.LogException(ex);
                Dispatcher.Invoke(() => UiHelper.ShowException(ex));
            }
        }
    }
}
