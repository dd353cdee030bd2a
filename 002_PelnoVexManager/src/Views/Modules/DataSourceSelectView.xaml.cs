/*
 * Lets the user pick a data source from a combo box and shows that source's rows in a grid,
 * exposing the current source and its table to a host control. ReloadData fills the combo box and
 * selects the first entry, which fires the selection handler. That handler fetches the table
 * through the data source service, selects its first row and raises SelectionChanged, so the host
 * reads SelectedDataSource and DataSourceData only after they are set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Windows;
using System.Windows.Controls;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;
using PelnoVex.Manager.Helpers;

namespace PelnoVex.Manager.Views.Modules
{
    /// <summary>
    /// Interaction logic for DataSourceSelectView.xaml
    /// </summary>
    public partial class DataSourceSelectView : UserControl
    {
        private readonly SystemRepository systemRepository = new SystemRepository();
        private readonly DataSourceService dataSourceService = new DataSourceService();

        private List<DataSource> dataSources;

        public DataTable DataSourceData { get; private set; }
        public DataSource SelectedDataSource { get; private set; }
        public event EventHandler SelectionChanged;

        public DataSourceSelectView()
        {
            InitializeComponent();
        }

        public void ReloadData()
        {
            // Returns early in the designer so the repository is not queried while the XAML is
            // previewed.
            if (DesignerProperties.GetIsInDesignMode(this))
                return;

            dataSources = systemRepository.GetDataSources(true);
            // A null or empty list leaves the combo box and grid as they were; otherwise setting
            // the selected item fires cmbDataSources_SelectionChanged.
            if (dataSources?.Count > 0)
            {
                cmbDataSources.ItemsSource = dataSources;
                cmbDataSources.SelectedItem = dataSources[0];
            }
        }

        private void cmbDataSources_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                SelectedDataSource = cmbDataSources.SelectedItem as DataSource;
                if (SelectedDataSource != null)
                {
                    DataSourceData = dataSourceService.GetData(SelectedDataSource);
                    dgDataSource.ItemsSource = DataSourceData.DefaultView;
                    // An empty table leaves the grid with no selected row.
                    if (DataSourceData.DefaultView.Count > 0)
                        dgDataSource.SelectedItem = DataSourceData.DefaultView[0];
                }
                else
                {
                    DataSourceData = null;
                    dgDataSource.ItemsSource = null;
                }
                // Raised for a cleared selection too, so listeners then see DataSourceData as
                // null.
                SelectionChanged?.Invoke(this, e);
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }
    }
}
