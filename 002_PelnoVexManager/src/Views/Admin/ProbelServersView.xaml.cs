/*
 * Lists the Probel server records from the system repository in a grid and lets the user add, edit
 * or delete them and start or stop the Probel service. Every handler catches its exceptions, logs
 * them and shows them on screen. Record changes end in ReloadData, which rebinds the grid and
 * updates the item count. The selectedItem field carries the last edited or deleted record across
 * a reload so that the same row can be selected again by its ID.
 */
using System;
using System.Collections.Generic;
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
using PelnoVex.Shared.Services;

namespace PelnoVex.Manager.Views.Admin
{
    /// <summary>
    /// Interaction logic for ProbelServersView.xaml
    /// </summary>
    public partial class ProbelServersView : UserControl
    {
        /// <summary>
        /// Set only by Edit and Delete from the grid's current selection, and not cleared after
        /// Add; ReloadData compares IDs against it to restore the selection.
        /// </summary>
        private ProbelServer selectedItem;
        private readonly SystemRepository systemRepository = new SystemRepository();

        public ProbelServersView()
        {
            InitializeComponent();

            // Loading here means a repository exception is not caught in this class and goes to
            // whoever creates the view.
            ReloadData();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var window = new ProbelServerWindow();
                // The grid is refreshed only when the dialog returns true; cancelling or closing
                // it returns false or null and leaves the grid unchanged.
                if (window.ShowDialog() == true) ReloadData();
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
            // The confirmation runs before the try block, so answering No returns without setting
            // busy state, calling the repository or reloading.
            if (MessageBox.Show("Are you sure you want to delete selected record?", "Servers", MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == MessageBoxResult.No) return;

            try
            {
                UiHelper.SetBusyState();

                selectedItem = dgMain.SelectedItem as ProbelServer;
                if (selectedItem != null)
                {
                    // Deletion works by marking the entity's ObjectState and passing it to the
                    // same save method used for other changes; with no row selected this is
                    // skipped, but the grid is still reloaded.
                    selectedItem.ObjectState = ObjectState.Deleted;
                    systemRepository.SaveProbelServer(selectedItem);
                }
                ReloadData();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Start_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UiHelper.SetBusyState();
                // Start and Stop act only on the service; the grid is not reloaded afterwards.
                ProbelService.Start();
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
                UiHelper.SetBusyState();
                ProbelService.Stop();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void ReloadData()
        {
            List<ProbelServer> items = systemRepository.GetProbelServers(false);
            dgMain.ItemsSource = items;

            // A null or empty list leaves nothing selected and shows a count of 0.
            if (items?.Count > 0)
            {
                // Selects the row whose ID matches the remembered item, or the first row when none
                // matches; SingleOrDefault throws if two rows share that ID.
                dgMain.SelectedItem = items.SingleOrDefault(t => t.ID == selectedItem?.ID) ?? items[0];
                txtItemsCount.Text = items.Count.ToString();
            }
            else
                txtItemsCount.Text = "0";
        }
        
        private void Edit()
        {
            // The Edit button and the grid double-click both come here. The selection is stored
            // first so ReloadData can select it again, and with no row selected no window opens.
            selectedItem = dgMain.SelectedItem as ProbelServer;
            if (selectedItem != null)
            {
                ProbelServerWindow window = new ProbelServerWindow(selectedItem);
                if (window.ShowDialog() == true) ReloadData();
            }
        }
    }
}
