/*
 * Shows the seasons from the league repository in a grid with add, edit and delete. Each handler
 * logs and displays any exception. Dialogs that return true trigger ReloadData, which rebinds the
 * grid and updates the item count. The selectedItem field lets that reload select the last edited
 * or deleted season again by its ID.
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

namespace PelnoVex.Manager.Views.Admin
{
    /// <summary>
    /// Interaction logic for SeasonsView.xaml
    /// </summary>
    public partial class SeasonsView : UserControl
    {
        /// <summary>
        /// Set only by Edit and Delete from the grid's current selection; ReloadData compares IDs
        /// against it to restore the selection.
        /// </summary>
        private Season selectedItem;
        private readonly LeagueRepository repository = new LeagueRepository();

        public SeasonsView()
        {
            InitializeComponent();

            // Filling the grid here means a failing GetSeasons call throws out of the constructor,
            // outside any of the try blocks below.
            ReloadData();
        }
        private void Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var window = new SeasonWindow();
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
            // The confirmation comes before the busy state, so answering No returns without
            // touching the repository.
            if (MessageBox.Show("Are you sure you want to delete selected record?", "Seasons", MessageBoxButton.YesNo,
                    MessageBoxImage.Question) == MessageBoxResult.No) return;

            try
            {
                UiHelper.SetBusyState();

                selectedItem = dgMain.SelectedItem as Season;
                if (selectedItem != null)
                {
                    // A season is deleted by flagging the entity Deleted and handing it to
                    // SaveSeason; the grid is reloaded even when no row was selected.
                    selectedItem.ObjectState = ObjectState.Deleted;
                    repository.SaveSeason(selectedItem);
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
            List<Season> items = repository.GetSeasons(false);
            dgMain.ItemsSource = items;
            
            if (items?.Count > 0)
            {
                // For example, if season 7 was last edited and is still listed, row 7 is selected
                // again; if it is gone, the first row is selected; two rows with ID 7 would make
                // SingleOrDefault throw.
                dgMain.SelectedItem = items.SingleOrDefault(t => t.ID == selectedItem?.ID) ?? items[0];
                txtItemsCount.Text = items.Count.ToString();
            }
            else
                txtItemsCount.Text = "0";
        }

        private void Edit()
        {
            // The Edit button and the double-click both arrive here; with nothing selected no
            // window opens and nothing reloads.
            selectedItem = dgMain.SelectedItem as Season;
            if (selectedItem != null)
            {
                SeasonWindow window = new SeasonWindow(selectedItem);
                if (window.ShowDialog() == true) ReloadData();
            }
        }
    }
}
