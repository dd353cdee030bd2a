/*
 * Shows a dialog that creates or edits one ImageSequence and saves it through the system
 * repository. The parameterless constructor starts a new entity marked Added, and the other
 * constructor takes an existing one. SetDetails copies the entity into the controls when the
 * dialog opens. GetDetails copies the control values back just before SaveImageSequence in
 * Save_Click. Setting DialogResult to true closes the dialog and tells the caller to reload, while
 * a failed save is logged, shown and leaves the dialog open.
 */
#region usings

using System;
using System.IO;
using System.Windows;
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using Microsoft.Win32;
using MahApps.Metro.Controls;

#endregion

namespace PelnoVex.Manager.Windows.Admin
{
    public partial class ImageSequenceWindow
    {
        #region public properties

        /// <summary>
        /// For edits this is the caller's own instance, so saving writes the field values into that
        /// object.
        /// </summary>
        public ImageSequence ImageSequence { get; }

        #endregion

        #region private member variables

        private readonly SystemRepository systemRepository = new SystemRepository();

        #endregion

        // New
        public ImageSequenceWindow()
        {
            InitializeComponent();

            Title = "Add new image sequence";
            ImageSequence = new ImageSequence { ObjectState = ObjectState.Added };
            SetDetails();
        }

        // Edit
        public ImageSequenceWindow(ImageSequence imageSequence)
        {
            InitializeComponent();

            Title = "Edit image sequence";
            ImageSequence = imageSequence;
            // An unchanged sequence is switched to Modified as soon as the dialog opens, before any
            // save, so the change stays on the instance even if the dialog is cancelled.
            if (ImageSequence.ObjectState == ObjectState.Unchanged)
            {
                ImageSequence.ObjectState = ObjectState.Modified;
            }
            SetDetails();
        }

        #region UI Events

        private void SelectPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var imageDialog = new OpenFileDialog
                {
                    Multiselect = true
                };

                if (imageDialog.ShowDialog() == true)
                {
                    var paths = string.Empty;
                    foreach (var fileName in imageDialog.FileNames)
                    {
                        // Files under the application's Images folder become relative. With a base
                        // of C:\App\, the file C:\App\Images\a\1.png becomes \a\1.png and then
                        // a\1.png after the trim. Files elsewhere keep their full path.
                        var path = fileName.Replace(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images"), string.Empty);
                        if (path.StartsWith("\\")) path = path.TrimStart('\\');

                        // Every name gets a trailing ';', and the last one is trimmed, so two
                        // files give "a.png;b.png". The new list replaces the text box content
                        // instead of adding to it.
                        paths += $"{path};";
                    }
                    txtPath.Text = paths.TrimEnd(';');
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The control values must be copied first, or the old values would be saved. A
                // null IsChecked is stored as inactive.
                GetDetails();

                systemRepository.SaveImageSequence(ImageSequence);
                // Reached only if the save did not throw, so the caller reloads only after a
                // successful save.
                DialogResult = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        #endregion

        #region private methods

        private void SetDetails()
        {
            chActive.IsChecked = ImageSequence.IsActive;
            txtName.Text = ImageSequence.Name;
            txtPath.Text = ImageSequence.FilePath;
        }

        private void GetDetails()
        {
            ImageSequence.IsActive = chActive.IsChecked == true;
            ImageSequence.Name = txtName.Text;
            ImageSequence.FilePath = txtPath.Text;
        }

        #endregion
    }
}
