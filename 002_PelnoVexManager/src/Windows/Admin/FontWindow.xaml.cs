/*
 * Runs a dialog that creates or edits a font, which is kept either as an HTML value or as a file
 * path. SetDetails chooses the mode from whether FilePath is set, and Save_Click checks that the
 * chosen mode has a value. GetDetails then writes that value and clears the other before
 * SystemRepository.SaveFont stores the font. SelectPath_Click offers web font files and shows the
 * picked path relative to the application's Fonts folder.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;

namespace PelnoVex.Manager.Windows.Admin
{
    /// <summary>
    /// Interaction logic for FontWindow.xaml
    /// </summary>
    public partial class FontWindow : MetroWindow
    {
        public Font Font { get; }
        private readonly SystemRepository systemRepository = new();

        public FontWindow()
        {
            InitializeComponent();
            Title = "Add new font";
            Font = new Font { ObjectState = ObjectState.Added };
            SetDetails();
        }

        public FontWindow(Font font)
        {
            InitializeComponent();
            Title = "Edit font";
            Font = font;
            // Only an Unchanged font becomes Modified, which keeps Added fonts as inserts.
            if (Font.ObjectState == ObjectState.Unchanged)
                Font.ObjectState = ObjectState.Modified;
            SetDetails();
        }

        private void SelectPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new()
                {
                    Filter = "Web fonts (*.eot, *.ttf, *.woff, *.woff2) | *.eot; *.ttf; *.woff; *.woff2"
                };
                if (openFileDialog.ShowDialog() == true)
                {
                    // Removing the Fonts folder prefix turns a file inside it into a relative path
                    // such as Sans\a.woff2 once the leading slash is trimmed. A file chosen
                    // elsewhere keeps its full path.
                    var file = openFileDialog.FileName.Replace(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fonts"), string.Empty);
                    if (file.StartsWith("\\"))
                    {
                        file = file.Substring(1);
                    }

                    txtFilePath.Text = file;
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
                // Both checks run before GetDetails. A missing value therefore only shows a
                // warning and returns, leaving the font object untouched and the window open.
                if (chkHtmlValue.IsChecked == true && string.IsNullOrWhiteSpace(txtHtmlValue.Text))
                {
                    UiHelper.ShowWarning("Enter HTML value, please.", "Warning");
                    return;
                }
                if (chkFilePath.IsChecked == true && string.IsNullOrWhiteSpace(txtFilePath.Text))
                {
                    UiHelper.ShowWarning("Select font file path, please.", "Warning");
                    return;
                }

                GetDetails();
                systemRepository.SaveFont(Font);
                DialogResult = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void SetDetails()
        {
            chkActive.IsChecked = Font.IsActive;
            txtName.Text = Font.Name;
            // A font with no FilePath opens in HTML mode, showing its HtmlValue; otherwise file
            // mode shows the path.
            if (!string.IsNullOrEmpty(Font.FilePath))
            {
                chkFilePath.IsChecked = true;
                txtFilePath.Text = Font.FilePath;
            }
            else
            {
                chkHtmlValue.IsChecked = true;
                txtHtmlValue.Text = Font.HtmlValue;
            }
            txtFilePath.Text = Font.FilePath;
        }

        private void GetDetails()
        {
            Font.IsActive = chkActive.IsChecked == true;
            Font.Name = txtName.Text;
            // Only chkHtmlValue decides the mode. If it is not checked, the font is saved as a
            // file path even when chkFilePath is also unchecked, and HtmlValue is cleared.
            if (chkHtmlValue.IsChecked == true)
            {
                Font.HtmlValue = txtHtmlValue.Text;
                Font.FilePath = null;
            }
            else
            {
                Font.HtmlValue = null;
                Font.FilePath = txtFilePath.Text;
            }
        }
    }
}
