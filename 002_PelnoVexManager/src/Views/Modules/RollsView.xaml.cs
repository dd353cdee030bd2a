/*
 * Drives a WPF panel that plays, stops and clears templates on a channel layer through the Caspar
 * service and adds them to playlists. The combo box selection handlers copy the chosen channel,
 * template, field and playlist into fields, and the button handlers read those fields. Template
 * data comes either from the selected data source or from the static text box, which the mapping
 * control's Apply can fill from the data source grid. When a played template has a duration, one
 * background worker sleeps for that time, then stops the layer and can send a stop message through
 * ucProbel. Each handler logs and shows its own exceptions.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Manager.Services;
using PelnoVex.Manager.ViewModels;
using PelnoVex.Shared.DTOs;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows.Controls;

namespace PelnoVex.Manager.Views.Modules
{
    public partial class RollsView : UserControl
    {
        /// <summary>
        /// Lists loaded by ReloadData; the matching selected* fields hold the current combo box
        /// selections. They are set only in the selection handlers and are null until an item is
        /// selected.
        /// </summary>
        List<ChannelConfig> channels;
        ChannelConfig selectedChannel;

        readonly EditorRepository editorRepository = new EditorRepository();
        List<Template> templates;
        Template selectedTemplate;
        /// <summary>
        /// Name of the collection field in use. ReloadDynamicFields fills cmbFields from the
        /// template's collection fields, and this name is passed into the template data and the
        /// playlist fields.
        /// </summary>
        string selectedFieldName;

        readonly PlaylistRepository playlistRepository = new PlaylistRepository();
        readonly SystemRepository systemRepository = new SystemRepository();
        readonly CasparService casparService = new CasparService();
        readonly MappingService mappingService = new MappingService();
        readonly LicensingService licensingService = new LicensingService();
        /// <summary>
        /// A single worker. Play_Click checks IsBusy, so only one timed stop can be pending at a
        /// time.
        /// </summary>
        readonly BackgroundWorker backgroundWorker = new BackgroundWorker();
        List<Shared.Entities.Playlist> playlists;
        Shared.Entities.Playlist selectedPlaylist;
        /// <summary>
        /// Built by ReloadMappings and kept so that ApplyCollectionMapping works on the same list
        /// the mapping control shows.
        /// </summary>
        List<DynamicFieldMappingViewModel> dynamicFieldsMappings;

        public RollsView()
        {
            InitializeComponent();

            // Subscribed before ReloadData so that any data source change from then on refreshes
            // the mappings.
            ucDataSource.SelectionChanged += DataSource_SelectionChanged;
            ucMapping.ApplyClicked += Mapping_ApplyClicked;

            ReloadData();
            // Copied by hand after the reload so the mapping control starts with the same source
            // that DataSource_SelectionChanged would give it later.
            ucMapping.SelectedDataSource = ucDataSource.SelectedDataSource;

            // The handlers ignore sender and e, so calling them with nulls fills the two text
            // boxes from the sliders' starting values.
            RefreshInterval_ValueChanged(null, null);
            Gap_ValueChanged(null, null);

            // Wired before any Play can run, because RunWorkerAsync needs a DoWork handler to do
            // anything.
            backgroundWorker.DoWork += BackgroundWorker_DoWork;

            GetRights();
        }

        private void Refresh_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                UiHelper.SetBusyState();
                ReloadData();
            }
            catch (Exception ex)
            {
                Shared.Helpers.LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Play_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                // The layer comes from numLayer, but channel and template must be chosen first.
                // Nothing has been sent yet, so returning here leaves the channel untouched.
                if (selectedChannel == null || selectedTemplate == null)
                {
                    UiHelper.ShowWarning("Select channel and template, please.", "Warning");
                    return;
                }
                if (!CasparStatusService.CheckChannel(selectedChannel))
                {
                    UiHelper.ShowWarning($"Channel '{selectedChannel}' is not available.", "Warning");
                    return;
                }
                UiHelper.SetBusyState();
                var layer = Convert.ToInt32(numLayer.Value);
                string data;
                if (rbUseDataSource.IsChecked == true)
                {
                    if (ucDataSource.SelectedDataSource == null)
                    {
                        UiHelper.ShowWarning("Select data source, please.", "Warning");
                        return;
                    }
                    // Data source mode passes the template, the source and the field name, and the
                    // helper builds the data from them.
                    data = XmlHelper.GetTemplateData(selectedTemplate, ucDataSource.SelectedDataSource, selectedFieldName, GetAdditionalParams());
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(txtFieldValue.Text))
                    {
                        UiHelper.ShowWarning("Enter or load static data, please.", "Warning");
                        return;
                    }
                    // Static mode passes only the field name and the raw text. That text may come
                    // from typing, from loading, or from the mapping Apply.
                    data = XmlHelper.GetTemplateData(selectedFieldName, txtFieldValue.Text, GetAdditionalParams());
                }
                // The play message is queued before the template is sent. In Stop_Click the stop
                // message follows the stop.
                ucProbel.AddPlayMessage();
                casparService.PlayTemplate(selectedChannel, layer, selectedTemplate, data);
                // A timed stop is scheduled only for templates with a duration. If a second Play
                // happens while the worker is still sleeping, it gets no stop of its own; the
                // pending stop keeps the first play's channel and layer.
                if (selectedTemplate.Duration.HasValue && !backgroundWorker.IsBusy)
                {
                    // The protocol values are read here, on the UI thread, and carried in the DTO,
                    // so the worker uses the values from the moment of play.
                    backgroundWorker.RunWorkerAsync(
                        new StopTemplateDto
                        {
                            TemplateDuration = selectedTemplate.Duration.Value,
                            ChannelConfig = selectedChannel,
                            Layer = layer,
                            IsProbelRequired = ucProbel.chkProbelStop.IsChecked ?? false,
                            ProbelServer = ucProbel.SelectedProbelServer,
                            ProbelDestination = (int)ucProbel.numStopDestination.Value,
                            ProbelSource = (int)ucProbel.numStopSource.Value,
                        });
                }
            }
            catch (Exception ex)
            {
                Shared.Helpers.LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Stop_Click(object sender, System.Windows.RoutedEventArgs e)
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
                casparService.StopTemplate(selectedChannel, layer);
                ucProbel.AddStopMessage();
            }
            catch (Exception ex)
            {
                Shared.Helpers.LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void ClearLayer_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (!CasparStatusService.CheckChannel(selectedChannel))
                {
                    UiHelper.ShowWarning($"Channel '{selectedChannel}' is not available.", "Warning");
                    return;
                }
                int layer = Convert.ToInt32(numLayer.Value);
                // Answering No returns before the busy state is set and before anything is
                // cleared.
                if (System.Windows.MessageBox.Show($"Are you sure you want to clear {selectedChannel}, layer {layer}?", "Rolls",
                                                   System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question)
                    == System.Windows.MessageBoxResult.No) return;
                UiHelper.SetBusyState();
                casparService.ClearLayer(selectedChannel, layer);
            }
            catch (Exception ex)
            {
                Shared.Helpers.LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Clear_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                if (!CasparStatusService.CheckChannel(selectedChannel))
                {
                    UiHelper.ShowWarning($"Channel '{selectedChannel}' is not available.", "Warning");
                    return;
                }
                if (System.Windows.MessageBox.Show($"Are you sure you want to clear {selectedChannel}?", "Rolls",
                                                   System.Windows.MessageBoxButton.YesNo, System.Windows.MessageBoxImage.Question)
                    == System.Windows.MessageBoxResult.No) return;
                UiHelper.SetBusyState();
                casparService.ClearChannel(selectedChannel);
            }
            catch (Exception ex)
            {
                Shared.Helpers.LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Add_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            try
            {
                UiHelper.SetBusyState();
                var fieldValues = new List<PlaylistField>();
                int? dataSourceId;
                if (rbUseDataSource.IsChecked == true)
                {
                    if (ucDataSource.SelectedDataSource == null)
                    {
                        UiHelper.ShowWarning("Select data source, please.", "Warning");
                        return;
                    }
                    // In data source mode a single field is stored with no value. The item records
                    // the data source ID instead.
                    fieldValues.Add(new PlaylistField { FieldName = selectedFieldName });
                    // The playlist, channel and template used below are not checked for null.
                    dataSourceId = ucDataSource.SelectedDataSource.ID;
                }
                else
                {
                    fieldValues = new List<PlaylistField>();
                    // The text is trimmed, split on Environment.NewLine, and empty lines are
                    // dropped, so each line becomes one field value. On Windows, "A\r\n\r\nB\r\n"
                    // gives "A" and "B". Text that holds only whitespace gives no fields, and the
                    // item is still added.
                    txtFieldValue.Text.Trim().Split(new[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList().ForEach(t => fieldValues.Add(new PlaylistField { FieldName = selectedFieldName, FieldValue = t }));
                    dataSourceId = null;
                }
                var playlistItem = new PlaylistItem
                {
                    PlaylistId = selectedPlaylist.ID,
                    ChannelId = selectedChannel.ID,
                    Layer = Convert.ToInt32(numLayer.Value),
                    TemplateId = selectedTemplate.ID,
                    DataSourceId = dataSourceId
                };
                // The additional parameters and the ucProbel parameters are captured now, so the
                // item stores the slider and protocol settings as they are at the time of adding.
                playlistRepository.AddPlaylistItem(playlistItem, fieldValues, GetAdditionalParams(), ucProbel.AddParameters());
            }
            catch (Exception ex)
            {
                Shared.Helpers.LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void cmbChannels_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The as cast gives null when the box has no selection, and later handlers then
                // see no channel.
                selectedChannel = cmbChannels.SelectedItem as ChannelConfig;
            }
            catch (Exception ex)
            {
                Shared.Helpers.LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void cmbTemplates_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // A null template leaves the earlier field list, mapping template ID and mappings
                // in place.
                selectedTemplate = cmbTemplates.SelectedItem as Template;
                if (selectedTemplate != null)
                {
                    // The mapping control gets the template ID first, then the field list and
                    // mappings are rebuilt for the new template.
                    ucMapping.SelectedTemplateId = selectedTemplate.ID;
                    ReloadDynamicFields();
                    ReloadMappings();
                }
            }
            catch (Exception ex)
            {
                Shared.Helpers.LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void cmbFields_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                selectedFieldName = cmbFields.SelectedItem as string;
            }
            catch (Exception ex)
            {
                Shared.Helpers.LogHelper.LogException(ex);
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
                Shared.Helpers.LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void DataSource_SelectionChanged(object sender, EventArgs e)
        {
            // The mapping control's source is updated before the mappings are rebuilt against the
            // new source's data.
            ucMapping.SelectedDataSource = ucDataSource.SelectedDataSource;
            ReloadMappings();
        }

        private void Mapping_ApplyClicked(object sender, EventArgs e)
        {
            try
            {
                ApplyCollectionMapping();
            }
            catch (Exception ex)
            {
                Shared.Helpers.LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void RefreshInterval_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // Returns when the text box does not exist yet. This can happen if the slider
                // raises ValueChanged while the XAML is still loading, before txtRefreshInterval
                // is created.
                if (txtRefreshInterval == null) return;
                // Convert.ToInt32 rounds a double to the nearest whole number, with halves going
                // to the even one, so 2.5 shows as 2.
                txtRefreshInterval.Text = Convert.ToInt32(slRefreshInterval.Value).ToString();
            }
            catch (Exception ex)
            {
                Shared.Helpers.LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Gap_ValueChanged(object sender, System.Windows.RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (txtGap == null) return;
                txtGap.Text = Convert.ToInt32(slGap.Value).ToString();
            }
            catch (Exception ex)
            {
                Shared.Helpers.LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Each list replaces the combo box items only when it is non-empty. An empty or null
        /// result leaves the earlier items and selection in place.
        /// </summary>
        private void ReloadData()
        {
            channels = systemRepository.GetChannels(true);
            if (channels?.Count > 0)
            {
                cmbChannels.ItemsSource = channels;
                cmbChannels.SelectedItem = channels[0];
            }

            templates = editorRepository.GetTemplates(true, (int)Shared.Enums.ModuleType.Rolls);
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
            cmbFields.ItemsSource = null;
            if (selectedTemplate != null)
            {
                // Only template items that have a field name and are marked as collections become
                // choices.
                var itemsCollection = editorRepository.GetTemplateItems(selectedTemplate.ID).Where(t => !string.IsNullOrEmpty(t.FieldName) && t.IsCollection).ToList();
                if (itemsCollection?.Count > 0)
                {
                    cmbFields.ItemsSource = itemsCollection.Select(t => t.FieldName).ToList();
                    // The first collection field is selected, so a template that has one always
                    // has a field chosen.
                    cmbFields.SelectedItem = itemsCollection[0].FieldName;
                }
            }
        }

        /// <summary>
        /// Only the collection field type is passed to the mapping service. The result is stored so
        /// a later Apply uses the same mappings that are on screen.
        /// </summary>
        private void ReloadMappings()
        {
            var types = new List<int> { (int)Shared.Enums.FieldType.Collection };
            dynamicFieldsMappings = mappingService.ReloadMappings(selectedTemplate, ucDataSource.SelectedDataSource, ucDataSource.DataSourceData, types);
            ucMapping.icMappings.ItemsSource = dynamicFieldsMappings;
        }

        private void ApplyCollectionMapping()
        {
            // Overwrites the static text box. The mapped values are used only when static data is
            // chosen for Play or Add.
            txtFieldValue.Text = mappingService.ApplyCollectionMapping(dynamicFieldsMappings, selectedFieldName, ucDataSource.dgDataSource);
        }

        private Dictionary<string, string> GetAdditionalParams()
        {
            return new Dictionary<string, string>
            {
                { "refreshInterval", Math.Abs(Convert.ToInt32(slRefreshInterval.Value) - 110).ToString() },
                { "difference", txtGap.Text }
            };
        }

        public void GetRights()
        {
            var isFreeVersion = licensingService.IsFreeVersion();
            // ucProbel is shown only for a licensed, non-free version that holds the named right.
            // Otherwise it is collapsed, and its settings stay hidden.
            ucProbel.Visibility = !isFreeVersion && licensingService.CheckRight("Protocol_SW-P-08")
                ? System.Windows.Visibility.Visible
                : System.Windows.Visibility.Collapsed;
        }

        /// <summary>
        /// Runs on a worker thread, so it blocks nothing in the UI while it waits out the template
        /// duration. Exceptions are logged and shown through the dispatcher.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var stopTemplate = e.Argument as StopTemplateDto;
                // Blocks only the worker thread for the template's duration. A Stop or Clear done
                // in the meantime does not cancel the later stop.
                Thread.Sleep(stopTemplate.TemplateDuration);
                // Uses the channel and layer captured at play time, not the ones selected now.
                casparService.StopTemplate(stopTemplate.ChannelConfig, stopTemplate.Layer);
                if (stopTemplate.IsProbelRequired)
                {
                    ucProbel.AddStopMessage(stopTemplate.ProbelServer, stopTemplate.ProbelDestination, stopTemplate.ProbelSource);
                }
            }
            catch (Exception ex)
            {
                Shared.Helpers.LogHelper.LogException(ex);
                // The exception is shown through the dispatcher because UI calls must run on the
                // UI thread.
                Dispatcher.Invoke(() => UiHelper.ShowException(ex));
            }
        }
    }
}
