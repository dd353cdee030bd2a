/*
 * Lists the data sources in a grid, opens the add and edit dialogs or deletes the selected source,
 * and reloads the grid after each change. selectedItem keeps the last chosen source across
 * reloads, so the same row is selected again. Each handler logs and shows its exceptions instead
 * of passing them on.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using PelnoVex.Manager.Helpers;
using PelnoVex.Manager.Windows.Admin;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;

namespace PelnoVex.Manager.Views.Admin
{
    /// <summary>
    /// Lists all data sources; file and database sources each have their own dialog, which saves
    /// the source itself.
    /// </summary>
    public partial class DataSourcesView : UserControl
    {
        /// <summary>
        /// The source last edited or deleted; ReloadData selects it again by ID, or the first row
        /// when no row has that ID.
        /// </summary>
        private DataSource selectedItem;
        private readonly SystemRepository systemRepository = new SystemRepository();

        public DataSourcesView()
        {
            InitializeComponent();
            ReloadData();
        }

        private void AddFile_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // ShowDialog gives true only when the dialog closes with a positive result, so a
                // cancelled add leaves the grid as it was.
                if (new DataSourceFileWindow().ShowDialog() == true)
                {
                    ReloadData();
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void AddDatabase_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (new DataSourceDatabaseWindow().ShowDialog() == true)
                {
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

        private void Delete_Click(object sender, RoutedEventArgs e)
        {
            if (MessageBox.Show("Are you sure you want to delete selected record?", "Data sources",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }
            try
            {
                // The wait cursor clears by itself once the UI thread goes idle, so no reset is
                // needed after the save.
                UiHelper.SetBusyState();

                // With no row selected nothing is deleted, but the grid is still reloaded.
                selectedItem = dgMain.SelectedItem as DataSource;
                if (selectedItem != null)
                {
                    // The Deleted state is what tells SaveDataSource to remove the record rather
                    // than update it.
                    selectedItem.ObjectState = ObjectState.Deleted;
                    systemRepository.SaveDataSource(selectedItem);
                }
                ReloadData();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void ReloadData()
        {
            var items = systemRepository.GetDataSources(false);
            dgMain.ItemsSource = items;
            // A null list is handled like an empty one: the count shows 0 and no row is selected.
            if (items?.Count > 0)
            {
                // When nothing was remembered, selectedItem?.ID is null, no row matches and
                // items[0] is selected.
                dgMain.SelectedItem = items.SingleOrDefault(t => t.ID == selectedItem?.ID) ?? items[0];
                txtItemsCount.Text = items.Count.ToString();
            }
            else
            {
                txtItemsCount.Text = "0";
            }
        }

        /// <summary>
        /// The source's type decides the dialog: file types open the file dialog, the others the
        /// database dialog.
        /// </summary>
        private void Edit()
        {
            // The selection is remembered before the dialog opens, so the reload after a save
            // selects the edited source again.
            selectedItem = dgMain.SelectedItem as DataSource;
            if (selectedItem != null)
            {
                Window w = selectedItem.DataSourceType.IsFile
                    ? new DataSourceFileWindow(selectedItem)
                    : new DataSourceDatabaseWindow(selectedItem);
                if (w.ShowDialog() == true)
                {
                    ReloadData();
                }
            }
        }
    }
}
