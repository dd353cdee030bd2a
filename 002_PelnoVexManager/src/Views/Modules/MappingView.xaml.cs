/*
 * Hosts a mapping editor whose save button passes the selected template id, data source and the
 * rows bound to icMappings to MappingService, and whose apply button only raises ApplyClicked for
 * the host view to handle. The host must set both properties before saving, and failures in either
 * handler are logged and shown rather than rethrown.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using PelnoVex.Manager.Helpers;
using PelnoVex.Manager.Services;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Services;

namespace PelnoVex.Manager.Views.Modules
{
    /// <summary>
    /// Interaction logic for MappingView.xaml
    /// </summary>
    public partial class MappingView : UserControl
    {
        private readonly MappingService mappingService = new MappingService();
        public MappingView()
        {
            InitializeComponent();
        }
        #region properties
        public string SelectedTemplateId { get; set; }

        public PelnoVex.Shared.Entities.DataSource SelectedDataSource { get; set; }
        #endregion

        #region events
        public event EventHandler ApplyClicked;
        #endregion

        #region button handler
        private void SaveMapping_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // set busy
                UiHelper.SetBusyState();
                // The as cast gives null when ItemsSource holds anything other than a List of
                // DynamicFieldMappingViewModel, so the service then receives null rows.
                this.mappingService.SaveMappings(this.SelectedTemplateId, this.SelectedDataSource, this.icMappings.ItemsSource as System.Collections.Generic.List<ViewModels.DynamicFieldMappingViewModel>);
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void ApplyMapping_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Exceptions thrown by subscribers are caught below, so a failing host handler is
                // reported here instead of escaping the click.
                this.ApplyClicked?.Invoke(this, new EventArgs());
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
