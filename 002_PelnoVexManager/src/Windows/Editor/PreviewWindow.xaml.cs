/*
 * Shows a local HTML file in the wvMain control when the button is clicked. Any failure to read or
 * show it is reported in a message box.
 */
using MahApps.Metro.Controls;
using System;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace PelnoVex.Manager.Windows.Editor
{
    /// <summary>
    /// Interaction logic for PreviewWindow.xaml
    /// </summary>
    public partial class PreviewWindow : MetroWindow
    {
        public PreviewWindow()
        {
            InitializeComponent();
        }
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The relative path resolves against the process's current directory.
                string html = File.ReadAllText("salah.html");
                wvMain.NavigateToString(html);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }

        }
    }
}
