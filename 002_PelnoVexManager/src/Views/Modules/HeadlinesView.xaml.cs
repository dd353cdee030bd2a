/*
 * A user control that lets an operator fill in a template's single and image fields, play it on a
 * channel layer, stop or clear that layer or channel, or save it as an item of a playlist.
 * ReloadData fills the channel, template and playlist lists and picks the first entry of each, and
 * the selection handlers keep the selected* fields in step with the combo boxes. Choosing a
 * template rebuilds dynamicFields, the inputs the operator edits, and dynamicFieldsMappings, which
 * link those fields to columns of the chosen data source. Play, Add and the mapping Apply button
 * all read and write the same dynamicFields list. When the played template has a duration, a
 * BackgroundWorker waits for it and then stops the layer.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Manager.Services;
using PelnoVex.Manager.ViewModels;
using PelnoVex.Shared.DTOs;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;

namespace PelnoVex.Manager.Views.Modules
{
    /// <summary>
    /// Interaction logic for HeadlinesView.xaml
    /// </summary>
    public partial class HeadlinesView : UserControl
    {
        /// <summary>
        /// Set from the repository on each reload and bound as the channel combo's items;
        /// selectedChannel is then set by the combo's selection handler, not here.
        /// </summary>
        List<ChannelConfig> channels;
        readonly EditorRepository editorRepository = new EditorRepository();
        readonly PlaylistRepository playlistRepository = new PlaylistRepository();
        readonly SystemRepository systemRepository = new SystemRepository();
        readonly CasparService casparService = new CasparService();
        readonly MappingService mappingService = new MappingService();
        readonly LicensingService licensingService = new LicensingService();
        readonly BackgroundWorker backgroundWorker = new BackgroundWorker();
        ChannelConfig selectedChannel;
        List<Template> templates;
        Template selectedTemplate;
        List<Shared.Entities.Playlist> playlists;
        Shared.Entities.Playlist selectedPlaylist;
        /// <summary>
        /// Rebuilt whenever the template changes and bound to icFields, so the values typed by the
        /// operator live in these view models and are read by Play, Add and CheckEmptyFields.
        /// </summary>
        List<DynamicFieldViewModel> dynamicFields;
        List<DynamicFieldMappingViewModel> dynamicFieldsMappings;

        public HeadlinesView()
        {
            InitializeComponent();
            // Both events are hooked before ReloadData, so a data source selection raised during
            // the first load already updates the mapping control.
            ucDataSource.SelectionChanged += DataSource_SelectionChanged;
            ucMapping.ApplyClicked += Mapping_ApplyClicked;
            ReloadData();
            // Copies the data source into the mapping control directly as well, so it holds the
            // current one even when no selection event was raised during the load.
            ucMapping.SelectedDataSource = ucDataSource.SelectedDataSource;
            backgroundWorker.DoWork += BackgroundWorker_DoWork;
            // Sets the visibility of the ucProbel panel from the license before the view is first
            // shown.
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
                if (!CasparStatusService.CheckChannel(selectedChannel))
                {
                    UiHelper.ShowWarning(string.Format("Channel '{0}' is not available.", selectedChannel), "Warning");
                    return;
                }
                // CheckEmptyFields runs first and the && short-circuits, so the operator is asked
                // only when at least one field is empty.
                if (CheckEmptyFields() && MessageBox.Show("There are empty template fields, do you want to continue?", "Headlines", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                UiHelper.SetBusyState();
                ucProbel.AddPlayMessage();
                var layer = Convert.ToInt32(numLayer.Value);
                // Built from dynamicFields as they are now, so edits made after this click do not
                // reach the played template.
                var data = XmlHelper.GetTemplateData(selectedChannel, dynamicFields);
                casparService.PlayTemplate(selectedChannel, layer, selectedTemplate, data);

                // A template with no duration is never stopped automatically. While an earlier
                // timed stop is still waiting, IsBusy is true and no second stop is queued; the
                // pending one still stops its own layer when its wait ends.
                if (selectedTemplate.Duration.HasValue && !backgroundWorker.IsBusy)
                {
                    // Channel, layer and the ucProbel stop settings are copied into the DTO now,
                    // so changing the UI during the wait does not change what gets stopped.
                    backgroundWorker.RunWorkerAsync(new StopTemplateDto { TemplateDuration = selectedTemplate.Duration.Value, ChannelConfig = selectedChannel, Layer = layer, IsProbelRequired = ucProbel.chkProbelStop.IsChecked ?? false, ProbelServer = ucProbel.SelectedProbelServer, ProbelDestination = (int)ucProbel.numStopDestination.Value, ProbelSource = (int)ucProbel.numStopSource.Value });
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
                    UiHelper.ShowWarning(string.Format("Channel '{0}' is not available.", selectedChannel), "Warning");
                    return;
                }

                UiHelper.SetBusyState();
                var layer = Convert.ToInt32(numLayer.Value);
                // The layer is stopped before ucProbel.AddStopMessage runs.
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
                    UiHelper.ShowWarning(string.Format("Channel '{0}' is not available.", selectedChannel), "Warning");
                    return;
                }

                var layer = Convert.ToInt32(numLayer.Value);
                // Unlike Stop, clearing asks for confirmation first and names both the channel and
                // the layer.
                if (MessageBox.Show(string.Format("Are you sure you want to clear {0}, layer {1}?", selectedChannel, layer), "Headlines", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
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
                    UiHelper.ShowWarning(string.Format("Channel '{0}' is not available.", selectedChannel), "Warning");
                    return;
                }

                if (MessageBox.Show(string.Format("Are you sure you want to clear {0}?", selectedChannel), "Headlines", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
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
                UiHelper.SetBusyState();
                // Same empty-field prompt as Play; no channel check is made, since this only
                // writes to the playlist repository.
                if (CheckEmptyFields() && MessageBox.Show("There are empty template fields, do you want to continue?", "Headlines", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                // Needs a selected playlist, channel and template; the item stores only their IDs
                // and the layer number.
                var playlistItem = new PlaylistItem { PlaylistId = selectedPlaylist.ID, ChannelId = selectedChannel.ID, Layer = Convert.ToInt32(numLayer.Value), TemplateId = selectedTemplate.ID };
                var fieldValues = new List<PlaylistField>();
                // Each field's name, value and type is copied into a new PlaylistField, so the
                // saved item keeps the values as entered at this moment.
                dynamicFields.ForEach(t => fieldValues.Add(new PlaylistField { FieldName = t.Name, FieldValue = t.FieldValue, FieldTypeId = t.FieldTypeId }));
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
                // The as-cast leaves selectedChannel null when nothing is selected.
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
                selectedTemplate = cmbTemplates.SelectedItem as Template;
                // When the selection becomes null the fields and mappings of the previous template
                // are kept.
                if (selectedTemplate != null)
                {
                    // The mapping control gets the new template ID before the mappings are rebuilt
                    // for it.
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
            // Keeps the mapping control on the same data source as the picker, then rebuilds the
            // mappings against the new source and its data.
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

        private void ReloadData()
        {
            channels = systemRepository.GetChannels(true);
            // A null or empty result leaves the combo's items and selection as they were.
            // Selecting the first item lets the combo's handler set selectedChannel.
            if (channels?.Count > 0)
            {
                cmbChannels.ItemsSource = channels;
                cmbChannels.SelectedItem = channels[0];
            }

            // Only templates of the Titles module type are listed; selecting the first one also
            // rebuilds the fields and mappings through its handler.
            templates = editorRepository.GetTemplates(true, (int)Shared.Enums.ModuleType.Titles);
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

            // The data source control reloads last, after the template, and therefore the fields,
            // is in place.
            ucDataSource.ReloadData();
        }

        private void ReloadDynamicFields()
        {
            // The list is cleared first so a template with no qualifying fields shows no inputs,
            // and plays or adds none of the previous template's fields.
            icFields.ItemsSource = null;
            dynamicFields = new List<DynamicFieldViewModel>();
            if (selectedTemplate != null)
            {
                var allFields = editorRepository.GetTemplateItems(selectedTemplate.ID);
                // Keeps only named fields that are single or image fields, sorted by name; for
                // example named single fields "Title" and "Body" plus an unnamed one give the
                // inputs Body, Title.
                var templateFields = allFields.Where(t => !string.IsNullOrEmpty(t.FieldName) && (t.IsSingle || t.IsImage)).OrderBy(t => t.FieldName).ToList();

                if (templateFields?.Count > 0)
                {
                    dynamicFields = new List<DynamicFieldViewModel>(templateFields.Select(t => new DynamicFieldViewModel(t.FieldName, t.FieldTypeId)));
                    icFields.ItemsSource = dynamicFields;
                }
            }
        }

        private void ReloadMappings()
        {
            // The same two field types that ReloadDynamicFields keeps, so the mappings cover the
            // same fields as the inputs.
            var templateFieldsTypes = new List<int> { (int)Shared.Enums.FieldType.Single, (int)Shared.Enums.FieldType.Image };
            dynamicFieldsMappings = mappingService.ReloadMappings(selectedTemplate, ucDataSource.SelectedDataSource, ucDataSource.DataSourceData, templateFieldsTypes);
            ucMapping.icMappings.ItemsSource = dynamicFieldsMappings;
        }

        private void ApplySingleMapping()
        {
            // Passes the mappings, the field view models bound to icFields and the data source
            // grid to the mapping service, where the values are moved.
            mappingService.ApplySingleMapping(dynamicFieldsMappings, dynamicFields, ucDataSource.dgDataSource);
        }

        /// <summary>
        /// Public so that ModulesView can recheck the license each time it shows this cached view
        /// again.
        /// </summary>
        public void GetRights()
        {
            var isFreeVersion = licensingService.IsFreeVersion();
            // The free-version test runs first and short-circuits, so CheckRight is only called
            // for a licensed version; the panel is visible only when that right is granted.
            ucProbel.Visibility = !isFreeVersion && licensingService.CheckRight("Protocol_SW-P-08") ? Visibility.Visible : Visibility.Collapsed;
        }

        private bool CheckEmptyFields()
        {
            // True when any field value is null or empty; with no fields at all it returns false
            // and no prompt appears.
            return dynamicFields.Exists(t => string.IsNullOrEmpty(t.FieldValue));
        }

        /// <summary>
        /// Runs on a worker thread. Errors are logged and shown to the operator through the dispatcher.
        /// </summary>
        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                var stopTemplate = e.Argument as StopTemplateDto;
                // Blocks only the worker thread for the template's duration; the UI stays
                // responsive while it waits.
                Thread.Sleep(stopTemplate.TemplateDuration);
                casparService.StopTemplate(stopTemplate.ChannelConfig, stopTemplate.Layer);

                // The ucProbel stop is sent only if its checkbox was ticked when Play was clicked.
                if (stopTemplate.IsProbelRequired)
                {
                    ucProbel.AddStopMessage(stopTemplate.ProbelServer, stopTemplate.ProbelDestination, stopTemplate.ProbelSource);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                // ShowException runs through the dispatcher because this handler is not on the UI
                // thread.
                Dispatcher.Invoke(() => UiHelper.ShowException(ex));
            }
        }
    }
}
