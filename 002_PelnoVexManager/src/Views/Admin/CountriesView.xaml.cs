/*
 * Shows the countries from the league repository in a grid, adds or edits them through a modal
 * country window, and deletes one by setting its ObjectState to Deleted before saving. After each
 * successful change the list is fetched again and the previously chosen country is reselected by
 * ID, with the first row as the fallback. Repository errors and window errors are caught in each
 * handler, logged and shown to the user.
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
    public partial class CountriesView : UserControl
    {
        /// <summary>
        /// Set from the grid selection before an edit or delete, and read by ReloadData to restore
        /// that selection after the grid's source is replaced.
        /// </summary>
        private Country selectedItem;
        private readonly LeagueRepository repository = new LeagueRepository();

        public CountriesView()
        {
            InitializeComponent();
            ReloadData();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var w = new CountryWindow();
                if (w.ShowDialog() == true)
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
            // The confirmation runs before the try block, so answering No returns before the busy
            // state is set or the grid is read.
            if (MessageBox.Show("Are you sure you want to delete selected record?", "Countries",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }
            try
            {
                UiHelper.SetBusyState();

                this.selectedItem = dgMain.SelectedItem as Country;
                // With no row selected the handler returns without saving or reloading.
                if (this.selectedItem == null) return;
                this.selectedItem.ObjectState = ObjectState.Deleted;
                this.repository.SaveCountry(selectedItem);

                this.ReloadData();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void ReloadData()
        {
            var items = this.repository.GetCountries(false);
            dgMain.ItemsSource = items;
            if (items?.Count > 0)
            {
                // Replacing ItemsSource clears the old selection, so this line chooses one again:
                // the matching ID if it is still present, otherwise items[0]. With an empty or
                // null list this branch is skipped and the count shows 0.
                dgMain.SelectedItem = items.SingleOrDefault(t => t.ID == selectedItem?.ID) ?? items[0];
                txtItemsCount.Text = items.Count.ToString();
            }
            else
            {
                txtItemsCount.Text = "0";
            }
        }

        private void Edit()
        {
            // Reads the grid's current row on every call, so both the button and a double-click
            // edit the row under the selection at that moment.
            selectedItem = dgMain.SelectedItem as Country;
            if (selectedItem != null)
            {
                var w = new CountryWindow(selectedItem);
                if (w.ShowDialog() == true)
                {
                    ReloadData();
                }
            }
        }
    }
}
