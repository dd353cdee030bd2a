/*
 * Lists image sequences in a grid and lets the user add, edit or delete them through dialogs
 * backed by the system repository. The constructor calls ReloadData, and so does each add or edit
 * confirmed in its dialog and each completed delete. ReloadData refetches the list with
 * GetImageSequences(false), rebinds dgMain and updates the count label. The selectedItem field
 * carries state between these steps: Edit and Delete fill it from the grid's current selection,
 * and ReloadData uses its ID to select the same record again after the refresh.
 */
#region usings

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
using PelnoVex.Shared.Services;

#endregion

namespace PelnoVex.Manager.Views.Admin
{
    public partial class ImageSequencesView
    {
        #region private member properties

        private ImageSequence selectedItem;

        #endregion

        #region private member variables

        private readonly SystemRepository systemRepository = new SystemRepository();
        private readonly LicensingService licensingService = new LicensingService();

        #endregion

        public ImageSequencesView()
        {
            InitializeComponent();

            ReloadData();
        }

        #region UI Events

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // In the free version the add is refused before the dialog opens once three
                // sequences exist. With a count of 2 the user may add a third; with a count of 3
                // the message is shown instead.
                if (licensingService.IsFreeVersion() && systemRepository.GetImageSequences(false).Count >= 3)
                {
                    UiHelper.ShowInfo("Trial license allows only 3 image sequences.", "Info");
                    return;
                }
                var imageSequenceWindow = new ImageSequenceWindow();
                // ShowDialog returns bool?, and only an explicit true, set by the dialog after a
                // save, triggers a reload. Cancelling or closing leaves the grid untouched.
                if (imageSequenceWindow.ShowDialog() == true)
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
            try
            {
                // Answering No returns before anything changes. The inner try covers the delete
                // itself, so the outer handler only sees errors from the confirmation box.
                if (MessageBox.Show("Are you sure you want to delete selected record?", "Image sequences",
                        MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No) return;

                try
                {
                    UiHelper.SetBusyState();

                    // The selection is read only after confirmation. With no row selected, nothing
                    // is deleted and no reload happens.
                    selectedItem = dgMain.SelectedItem as ImageSequence;
                    if (selectedItem == null) return;
                    // Deletion is expressed through ObjectState and sent to the same
                    // SaveImageSequence used for adds and edits.
                    selectedItem.ObjectState = ObjectState.Deleted;
                    systemRepository.SaveImageSequence(selectedItem);

                    ReloadData();
                }
                catch (Exception ex)
                {
                    LogHelper.LogException(ex);
                    UiHelper.ShowException(ex);
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        #endregion

        #region private methods

        private void ReloadData()
        {
            var imageSequences = systemRepository.GetImageSequences(false);

            dgMain.ItemsSource = imageSequences;

            // A null list makes the null-conditional comparison false, so the count shows "0" and
            // nothing is selected.
            if (imageSequences?.Count > 0)
            {
                // SingleOrDefault expects at most one record per ID. When selectedItem is null, or
                // its record is gone (for example just deleted), the first row is selected
                // instead.
                dgMain.SelectedItem = imageSequences.SingleOrDefault(t => t.ID == selectedItem?.ID) ??
                                      imageSequences[0];
                txtItemsCount.Text = imageSequences.Count.ToString();
            }
            else
            {
                txtItemsCount.Text = "0";
            }
        }

        private void Edit()
        {
            selectedItem = dgMain.SelectedItem as ImageSequence;

            if (selectedItem != null)
            {
                // The grid's own instance is passed, so the dialog marks and updates that object
                // directly.
                var imageSequenceWindow = new ImageSequenceWindow(selectedItem);
                if (imageSequenceWindow.ShowDialog() == true)
                {
                    ReloadData();
                }
            }
        }

        #endregion
    }
}
