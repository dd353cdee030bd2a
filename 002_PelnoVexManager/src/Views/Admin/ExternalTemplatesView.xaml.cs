/*
 * Manages external templates stored through the system repository: lists them in a grid, adds and
 * edits them through a modal window, deletes them, and duplicates the selected one as a new
 * record. Adding and duplicating first ask the licensing service whether the free version is
 * running; if so, they count the stored templates and stop with a message once there are five or
 * more. Each change saves through the entity's ObjectState and then calls ReloadData, which
 * refills the grid and reselects the template by the ID kept in selectedItem. Each handler
 * catches, logs and shows its exceptions.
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
    public partial class ExternalTemplatesView : UserControl
    {
        /// <summary>
        /// Shared by Edit, Delete_Click and Duplicate_Click; ReloadData uses its ID to pick the row
        /// to select after refreshing.
        /// </summary>
        private TemplateExternal selectedItem;
        private readonly SystemRepository systemRepository = new SystemRepository();
        /// <summary>
        /// Only asked whether the free version is running; the answer decides whether the
        /// five-template limit applies.
        /// </summary>
        private readonly LicensingService licensingService = new LicensingService();

        public ExternalTemplatesView()
        {
            InitializeComponent();
            ReloadData();
        }

        private void Add_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (licensingService.IsFreeVersion())
                {
                    // The count comes from a fresh repository query rather than the grid, so it
                    // reflects what is stored at this moment.
                    List<TemplateExternal> items = systemRepository.GetExternalTemplates(false);
                    // With a count of four a new template may still be added; at five the limit is
                    // reached and the add window never opens.
                    if (items.Count >= 5)
                    {
                        UiHelper.ShowInfo("Trial license allows only 5 templates.", "Info");
                        return;
                    }
                }

                var w = new ExternalTemplateWindow();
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
            if (MessageBox.Show("Are you sure you want to delete selected record?", "External templates",
                MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.No)
            {
                return;
            }
            try
            {
                UiHelper.SetBusyState();

                this.selectedItem = dgMain.SelectedItem as TemplateExternal;
                // With nothing selected the handler returns without saving or refreshing.
                if (this.selectedItem == null) return;
                this.selectedItem.ObjectState = ObjectState.Deleted;
                this.systemRepository.SaveExternalTemplate(this.selectedItem);

                this.ReloadData();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Duplicate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (licensingService.IsFreeVersion())
                {
                    // Same limit as in Add_Click, because a duplicate also adds one stored
                    // template.
                    List<TemplateExternal> items = systemRepository.GetExternalTemplates(false);
                    if (items.Count >= 5)
                    {
                        UiHelper.ShowInfo("Trial license allows only 5 templates.", "Info");
                        return;
                    }
                }

                UiHelper.SetBusyState();

                // The grid's selected object itself is changed and saved, so after the save the
                // row held in memory carries the new ID and the suffixed name.
                this.selectedItem = dgMain.SelectedItem as TemplateExternal;
                // Marking the record Added with a fresh ID makes the save add a second record
                // instead of updating the first. Name gets a suffix to tell the two apart.
                this.selectedItem.ObjectState = ObjectState.Added;
                this.selectedItem.ID = Guid.NewGuid().ToString();
                this.selectedItem.Name += " duplicate";
                this.systemRepository.SaveExternalTemplate(this.selectedItem);

                // Because selectedItem now holds the new ID, the reload selects the copy rather
                // than the template it came from.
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
            var items = this.systemRepository.GetExternalTemplates(false);
            dgMain.ItemsSource = items;
            if (items?.Count > 0)
            {
                // If the remembered ID is missing, for example after a delete, selection falls
                // back to the first template; if there are no templates, the count reads 0.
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
            selectedItem = dgMain.SelectedItem as TemplateExternal;
            if (selectedItem != null)
            {
                var w = new ExternalTemplateWindow(selectedItem);
                // Only a true dialog result reloads; a cancel keeps the current list.
                if (w.ShowDialog() == true)
                {
                    ReloadData();
                }
            }
        }
    }
}
