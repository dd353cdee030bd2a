/*
 * Lets an operator play, stop and clear crawl templates on a chosen channel and layer, and save
 * them as playlist items. The view loads channels, crawl-module templates and playlists into combo
 * boxes, and the SelectionChanged handlers copy each choice into a field that the button handlers
 * read. Playing builds template XML in one of two ways: from the selected data source, or from the
 * static text in txtFieldValue, which the mapping panel can fill from data source rows. If the
 * template has a Duration, a background worker waits that long and then stops the same channel and
 * layer.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Manager.Services;
using PelnoVex.Manager.ViewModels;
using PelnoVex.Shared.DTOs;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace PelnoVex.Manager.Views.Modules
{
    /// <summary>
    /// Interaction logic for CrawlsView.xaml
    /// </summary>
    public partial class CrawlsView : UserControl
    {
        #region Private declarations

        /// <summary>
        /// Each view instance creates its own repositories and services in field initializers, so
        /// they exist before the constructor calls ReloadData.
        /// </summary>
        private readonly EditorRepository editorRepository = new EditorRepository();
        private readonly PlaylistRepository playlistRepository = new PlaylistRepository();
        private readonly SystemRepository systemRepository = new SystemRepository();
        private readonly CasparService casparService = new CasparService();
        private readonly MappingService mappingService = new MappingService();
        private readonly LicensingService licensingService = new LicensingService();
        /// <summary>
        /// There is a single worker, so at most one automatic stop can be pending at a time;
        /// Play_Click does not schedule another while it is busy.
        /// </summary>
        private readonly BackgroundWorker backgroundWorker = new BackgroundWorker();

        /// <summary>
        /// These fields cache the loaded lists and current selections; they stay null until
        /// ReloadData or the user picks an item.
        /// </summary>
        private List<ChannelConfig> channels;
        private ChannelConfig selectedChannel;
        private List<Template> templates;
        private Template selectedTemplate;
        private string selectedFieldName;
        private List<Shared.Entities.Playlist> playlists;
        private Shared.Entities.Playlist selectedPlaylist;
        /// <summary>
        /// ReloadMappings rebuilds this list for the current template and data source, and
        /// ApplyCollectionMapping reads it.
        /// </summary>
        private List<DynamicFieldMappingViewModel> dynamicFieldsMappings;

        #endregion

        #region Constructor

        public CrawlsView()
        {
            InitializeComponent();

            // The handlers are attached before ReloadData, so a SelectionChanged raised while the
            // data source control reloads already reaches the mapping panel.
            this.ucDataSource.SelectionChanged += DataSource_SelectionChanged;
            this.ucMapping.ApplyClicked += Mapping_ApplyClicked;
            this.ReloadData();
            // The mapping panel is set here directly, in case loading raised no SelectionChanged.
            this.ucMapping.SelectedDataSource = this.ucDataSource.SelectedDataSource;
            // The handlers are called with null arguments, which they ignore, so the text boxes
            // show the sliders' starting values.
            this.RefreshInterval_ValueChanged(null, null);
            this.Gap_ValueChanged(null, null);
            this.backgroundWorker.DoWork += BackgroundWorker_DoWork;
            this.GetRights();
        }

        #endregion

        #region Internal methods

        private void Refresh_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UiHelper.SetBusyState();

                this.ReloadData();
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
                // The selections are null when ReloadData found no channels or templates.
                if (this.selectedChannel == null || this.selectedTemplate == null)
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

                // The layer is read once and used for both the play and any automatic stop.
                int layerNumber = Convert.ToInt32(this.numLayer.Value);
                string xml;

                // In data source mode the XML comes from the template, the data source and the
                // chosen collection field; otherwise the multiline static text is sent as that
                // field's value.
                if (this.rbUseDataSource.IsChecked == true)
                {
                    if (this.ucDataSource.SelectedDataSource == null)
                    {
                        UiHelper.ShowWarning("Select data source, please.", "Warning");

                        return;
                    }

                    xml = XmlHelper.GetTemplateData(this.selectedTemplate, this.ucDataSource.SelectedDataSource, this.selectedFieldName, this.GetAdditionalParams());
                }
                else
                {
                    if (string.IsNullOrWhiteSpace(this.txtFieldValue.Text))
                    {
                        UiHelper.ShowWarning("Enter or load static data, please.", "Warning");

                        return;
                    }

                    xml = XmlHelper.GetTemplateData(this.selectedFieldName, this.txtFieldValue.Text, this.GetAdditionalParams());
                }

                // The Probel play message is queued before the template is played.
                this.ucProbel.AddPlayMessage();

                this.casparService.PlayTemplate(this.selectedChannel, layerNumber, this.selectedTemplate, xml);

                // Duration is nullable; templates without it stay on air until stopped by hand. If
                // an earlier auto-stop is still pending, no new one is scheduled, and the earlier
                // one still fires on its own channel and layer.
                if (this.selectedTemplate.Duration != null && !this.backgroundWorker.IsBusy)
                {
                    // Every value the worker needs is copied into the DTO now, on the UI thread,
                    // so later changes in the UI do not change which channel and layer get
                    // stopped.
                    this.backgroundWorker.RunWorkerAsync(new StopTemplateDto
                    {
                        TemplateDuration = (int)this.selectedTemplate.Duration,
                        ChannelConfig = this.selectedChannel,
                        Layer = layerNumber,
                        IsProbelRequired = this.ucProbel.chkProbelStop.IsChecked ?? false,
                        ProbelServer = this.ucProbel.SelectedProbelServer,
                        ProbelDestination = (int)this.ucProbel.numStopDestination.Value,
                        ProbelSource = (int)this.ucProbel.numStopSource.Value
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
                // Stop needs only the channel and layer, not a template.
                if (!CasparStatusService.CheckChannel(selectedChannel))
                {
                    UiHelper.ShowWarning($"Channel '{selectedChannel}' is not available.", "Warning");

                    return;
                }

                UiHelper.SetBusyState();

                int layerNumber = Convert.ToInt32(this.numLayer.Value);

                this.casparService.StopTemplate(this.selectedChannel, layerNumber);

                // The Probel stop message is added after the stop command is sent.
                this.ucProbel.AddStopMessage();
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

                int layerNumber = Convert.ToInt32(this.numLayer.Value);

                // Only a No answer cancels; Yes goes on to clear just this one layer.
                if (MessageBox.Show($"Are you sure you want to clear {selectedChannel}, layer {layerNumber}?", "Crawls", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                UiHelper.SetBusyState();

                // This clears only the given layer, unlike Clear_Click, which clears the whole
                // channel.
                this.casparService.ClearLayer(this.selectedChannel, layerNumber);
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

                if (MessageBox.Show($"Are you sure you want to clear {selectedChannel}?", "Crawls", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
                {
                    return;
                }

                UiHelper.SetBusyState();

                this.casparService.ClearChannel(this.selectedChannel);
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
                // The busy state is set before validation, so it also covers the early return for
                // a missing data source.
                UiHelper.SetBusyState();

                List<PlaylistField> fieldValues;
                int? dataSourceId;
                if (this.rbUseDataSource.IsChecked == true)
                {
                    if (this.ucDataSource.SelectedDataSource == null)
                    {
                        UiHelper.ShowWarning("Select data source, please.", "Warning");

                        return;
                    }

                    // In data source mode the item stores one field holding only its name; the
                    // values come from the data source whose ID is saved with it.
                    fieldValues = new List<PlaylistField> { new PlaylistField { FieldName = this.selectedFieldName } };
                    dataSourceId = this.ucDataSource.SelectedDataSource.ID;
                }
                else
                {
                    fieldValues = new List<PlaylistField>();
                    // Each non-empty line becomes one field value. For example, "A\r\nB\r\n\r\nC"
                    // gives A, B and C. Lines holding only spaces are kept, and lines split by a
                    // bare "\n" stay as one value when Environment.NewLine is "\r\n".
                    this.txtFieldValue.Text.Trim().Split(new string[] { Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries).ToList().ForEach(t => fieldValues.Add(new PlaylistField { FieldName = this.selectedFieldName, FieldValue = t }));
                    dataSourceId = null;
                }

                // DataSourceInterval is set only when data source mode and the interval box are
                // both checked. It is the picker's time in whole seconds, so 1:30 gives 90;
                // otherwise it is null.
                PlaylistItem playlistItem = new PlaylistItem
                {
                    PlaylistId = this.selectedPlaylist.ID,
                    ChannelId = this.selectedChannel.ID,
                    Layer = Convert.ToInt32(this.numLayer.Value),
                    TemplateId = this.selectedTemplate.ID,
                    DataSourceId = dataSourceId,
                    DataSourceInterval = this.rbUseDataSource.IsChecked == true && this.chkInterval.IsChecked == true ? Convert.ToInt32(this.tpInterval.SelectedTime.Value.TotalSeconds) : (int?)null
                };

                // The same additional parameters used for playing, plus the Probel parameters, are
                // saved with the item.
                this.playlistRepository.AddPlaylistItem(playlistItem, fieldValues, this.GetAdditionalParams(), this.ucProbel.AddParameters());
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
                // The as-cast gives null when nothing is selected, which the Play and Add checks
                // then catch.
                this.selectedChannel = this.cmbChannels.SelectedItem as ChannelConfig;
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
                this.selectedTemplate = this.cmbTemplates.SelectedItem as Template;

                // When the template is cleared, the field list and mappings keep their previous
                // contents.
                if (this.selectedTemplate != null)
                {
                    this.ucMapping.SelectedTemplateId = this.selectedTemplate.ID;
                    this.ReloadDynamicFields();
                    this.ReloadMappings();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void cmbFields_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                // The field combo holds plain strings built in ReloadDynamicFields, so the cast is
                // to string.
                this.selectedFieldName = this.cmbFields.SelectedItem as string;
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
                this.selectedPlaylist = this.cmbPlaylists.SelectedItem as Shared.Entities.Playlist;
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void DataSource_SelectionChanged(object sender, EventArgs e)
        {
            // The mapping panel gets the new source first, then the mappings are rebuilt against
            // it.
            this.ucMapping.SelectedDataSource = this.ucDataSource.SelectedDataSource;
            this.ReloadMappings();
        }

        private void Mapping_ApplyClicked(object sender, EventArgs e)
        {
            try
            {
                // This replaces the static text with values taken from the data source grid.
                this.ApplyCollectionMapping();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void RefreshInterval_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                // ValueChanged can fire during InitializeComponent, before the text box exists, so
                // a null box is skipped.
                if (this.txtRefreshInterval == null) return;
                this.txtRefreshInterval.Text = Convert.ToInt32(this.slRefreshInterval.Value).ToString();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Gap_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            try
            {
                if (this.txtGap == null) return;
                this.txtGap.Text = Convert.ToInt32(this.slGap.Value).ToString();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void ReloadData()
        {
            // When a list comes back empty or null, ItemsSource is left as it was, so the combo
            // keeps any earlier items.
            this.channels = this.systemRepository.GetChannels(true);
            if (this.channels?.Count > 0)
            {
                this.cmbChannels.ItemsSource = this.channels;
                // Setting SelectedItem raises SelectionChanged, which stores the selection. For
                // templates, that also reloads the fields and mappings.
                this.cmbChannels.SelectedItem = channels[0];
            }

            // Only templates of the Crawls module type are offered.
            this.templates = this.editorRepository.GetTemplates(true, (int)Shared.Enums.ModuleType.Crawls);
            if (this.templates?.Count > 0)
            {
                this.cmbTemplates.ItemsSource = this.templates;
                this.cmbTemplates.SelectedItem = templates[0];
            }

            this.playlists = this.playlistRepository.GetPlaylists(true);
            if (this.playlists?.Count > 0)
            {
                this.cmbPlaylists.ItemsSource = this.playlists;
                this.cmbPlaylists.SelectedItem = playlists[0];
            }

            this.ucDataSource.ReloadData();
        }

        private void ReloadDynamicFields()
        {
            // The list is cleared first, so a template without collection fields leaves the field
            // combo empty instead of showing stale names.
            this.cmbFields.ItemsSource = null;

            if (this.selectedTemplate != null)
            {
                // Only named template items marked as collections can receive crawl data, so only
                // those are offered as fields.
                List<TemplateItem> dynamicFields = this.editorRepository.GetTemplateItems(this.selectedTemplate.ID).Where(t => !string.IsNullOrEmpty(t.FieldName) && t.IsCollection).ToList();
                if (dynamicFields?.Count > 0)
                {
                    this.cmbFields.ItemsSource = dynamicFields.Select(t => t.FieldName).ToList();
                    this.cmbFields.SelectedItem = dynamicFields[0].FieldName;
                }
            }
        }

        private void ReloadMappings()
        {
            // Only mappings of the Collection field type are built, matching the field filter used
            // in ReloadDynamicFields.
            List<int> fieldTypeIds = new List<int>() { (int)Shared.Enums.FieldType.Collection };
            this.dynamicFieldsMappings = this.mappingService.ReloadMappings(this.selectedTemplate, this.ucDataSource.SelectedDataSource, this.ucDataSource.DataSourceData, fieldTypeIds);
            this.ucMapping.icMappings.ItemsSource = this.dynamicFieldsMappings;
        }

        private void ApplyCollectionMapping()
        {
            // The mapped values overwrite the static text, which static mode then plays or saves
            // line by line.
            this.txtFieldValue.Text = this.mappingService.ApplyCollectionMapping(this.dynamicFieldsMappings, this.selectedFieldName, this.ucDataSource.dgDataSource);
        }

        private Dictionary<string, string> GetAdditionalParams()
        {
            // These values go into the template XML on play and are saved with playlist items.
            return new Dictionary<string, string>
            {
                { "refreshInterval", Math.Abs(-110 + Convert.ToInt32(this.slRefreshInterval.Value)).ToString() },
                { "difference", this.txtGap.Text },
                { "separator", this.txtSeparator.Text },
                { "maxPause", Convert.ToInt32(this.numPause.Value / 10).ToString() }
            };
        }

        public void GetRights()
        {
            // The Probel panel is shown only in a non-free version that also holds the
            // "Protocol_SW-P-08" right; otherwise it is collapsed.
            var freeVersion = this.licensingService.IsFreeVersion();

            this.ucProbel.Visibility = !freeVersion && this.licensingService.CheckRight("Protocol_SW-P-08") ? Visibility.Visible : Visibility.Collapsed;
        }

        private void BackgroundWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // This runs on the worker's thread and reads only the DTO built in Play_Click.
                StopTemplateDto arguments = e.Argument as StopTemplateDto;

                // Thread.Sleep takes milliseconds, so TemplateDuration is treated as milliseconds.
                Thread.Sleep(arguments.TemplateDuration);

                // The stop uses the captured channel and layer, not the current selections.
                this.casparService.StopTemplate(arguments.ChannelConfig, arguments.Layer);

                if (arguments.IsProbelRequired)
                {
                    // The Probel stop is sent only if its checkbox was checked at play time, using
                    // the server, destination and source captured then.
                    ucProbel.AddStopMessage(arguments.ProbelServer, arguments.ProbelDestination, arguments.ProbelSource);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                // The error is shown through Dispatcher.Invoke, so the dialog runs on the UI
                // thread, and the worker waits until that call returns.
                Dispatcher.Invoke(() => UiHelper.ShowException(ex));
            }
        }

        #endregion
    }
}
