/*
 * Lists every configured channel in a grid and lets the user add, edit, duplicate and delete
 * channels, keeping the row just worked on selected after each reload. Edit, delete and duplicate
 * stop CasparStatusService before touching a channel and start it again afterwards, including on
 * failure; add starts it after a saved dialog. The free version is limited to one channel, checked
 * before adding or duplicating. selectedItem is shared between the handlers and ReloadData:
 * handlers set it to the row they act on and ReloadData uses its ID to reselect that row.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Manager.Services;
using PelnoVex.Manager.Windows.Admin;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;
using Microsoft.Win32;
using System;
using System.Linq;
using System.Net.Http;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace PelnoVex.Manager.Views.Admin
{
    public partial class ChannelsView : UserControl
    {
        public ChannelsView()
        {
            InitializeComponent();

            // Bindings in the XAML resolve against the view itself.
            this.DataContext = this;

            ReloadData();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The trial limit is checked against all channels, active or not. One
                // existing channel is already enough to block adding another.
                if (licensingService.IsFreeVersion() && systemRepository.GetChannels(false).Count >= 1)
                {
                    UiHelper.ShowInfo("Trial license allows only 1 channel.", "Info");
                    return;
                }

                // Opened without a channel, the dialog creates a new one; true means it was saved.
                var view = new ChannelWindow();
                if (view.ShowDialog() == true)
                {
                    ReloadData();
                    // Start reads the active channels again, so the new channel is polled too.
                    CasparStatusService.Start();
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
            // Asked before anything else, even when no row is selected.
            var result = MessageBox.Show("Are you sure you want to delete selected record?", "Channels", MessageBoxButton.YesNo, MessageBoxImage.Question);
            if (result == MessageBoxResult.No) return;

            try
            {
                UiHelper.SetBusyState();

                // Polling is stopped before the repository change and started again on every exit
                // path: no selection, success or exception.
                CasparStatusService.Stop();

                selectedItem = dgMain.SelectedItem as ChannelConfig;
                if (selectedItem == null)
                {
                    CasparStatusService.Start();
                    return;
                }
                // Deletion goes through SaveChannel with the Deleted state rather than a separate
                // delete call.
                selectedItem.ObjectState = ObjectState.Deleted;

                systemRepository.SaveChannel(selectedItem);

                // The deleted row's ID is no longer in the list, so ReloadData falls back to the
                // first row.
                ReloadData();

                CasparStatusService.Start();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
                CasparStatusService.Start();
            }
        }

        private void Duplicate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Same trial rule as in Add_Click, checked before polling is stopped.
                if (licensingService.IsFreeVersion() && systemRepository.GetChannels(false).Count >= 1)
                {
                    UiHelper.ShowInfo("Trial license allows only 1 channel.", "Info");
                    return;
                }

                UiHelper.SetBusyState();

                CasparStatusService.Stop();

                selectedItem = dgMain.SelectedItem as ChannelConfig;
                if (selectedItem == null)
                {
                    CasparStatusService.Start();
                    return;
                }
                // A copy of the selected channel is saved as Added with a suffix on its name. For
                // example, "Main" becomes "Main duplicate".
                var duplicate = new ChannelConfig
                {
                    ObjectState = ObjectState.Added,
                    Name = selectedItem.Name + " duplicate",
                    IsActive = selectedItem.IsActive,
                    ServerAdress = selectedItem.ServerAdress,
                    ServerPort = selectedItem.ServerPort,
                    ServerChannel = selectedItem.ServerChannel,
                    TemplatesFolderPath = selectedItem.TemplatesFolderPath,
                    TemplatesFolderServerPath = selectedItem.TemplatesFolderServerPath
                };

                // Only the listed fields are copied; the ID is not, so the copy is saved as a
                // separate record.
                systemRepository.SaveChannel(duplicate);
                // Kept as the selection target; ReloadData picks it by ID if a loaded row matches,
                // otherwise the first row.
                selectedItem = duplicate;

                ReloadData();

                CasparStatusService.Start();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
                CasparStatusService.Start();
            }
        }

        private void ReloadData()
        {
            // Reads all channels, active or not.
            var list = systemRepository.GetChannels(false);

            // A null list leaves the grid empty and shows a count of 0.
            dgMain.ItemsSource = list;
            if (list?.Count > 0)
            {
                // Reselects the row with the remembered ID, or the first row when none matches or
                // nothing was remembered. SingleOrDefault throws if two rows share that ID.
                dgMain.SelectedItem = list.SingleOrDefault(t => t.ID == selectedItem?.ID) ?? list.First();
                txtItemsCount.Text = list.Count.ToString();
            }
            else
            {
                txtItemsCount.Text = "0";
            }
        }

        private void Edit()
        {
            // Also reached by double-click; with no selected row nothing happens and polling is
            // left running.
            selectedItem = dgMain.SelectedItem as ChannelConfig;
            if (selectedItem != null)
            {
                // Polling is paused for the whole dialog and restarted whether the edit was saved,
                // cancelled or failed.
                CasparStatusService.Stop();

                try
                {
                    var view = new ChannelWindow(selectedItem);
                    if (view.ShowDialog() == true)
                    {
                        ReloadData();
                    }
                }
                finally
                {
                    CasparStatusService.Start();
                }
            }
        }

        private readonly SystemRepository systemRepository = new SystemRepository();
        private readonly LicensingService licensingService = new LicensingService();
        /// <summary>
        /// The row last acted on; it starts as null, so the first load selects the first row.
        /// </summary>
        private ChannelConfig selectedItem;
    }
}
