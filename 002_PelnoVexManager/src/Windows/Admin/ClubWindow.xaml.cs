/*
 * Runs a dialog that creates or edits a club. A constructor picks the Club object and its state,
 * and SetDetails copies it and the country list into the controls. Save_Click copies the controls
 * back through GetDetails before LeagueRepository.SaveClub stores the club. SelectPath_Click shows
 * a picked image file relative to the application's Images folder. DialogResult becomes true only
 * after a save that throws nothing.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using MahApps.Metro.Controls;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

namespace PelnoVex.Manager.Windows.Admin
{
    /// <summary>
    /// Interaction logic for ClubWindow.xaml
    /// </summary>
    public partial class ClubWindow : MetroWindow
    {
        private Club Club { get; }
        private readonly LeagueRepository repository = new();

        public ClubWindow()
        {
            InitializeComponent();
            Title = "Add new club";
            Club = new Club { ObjectState = ObjectState.Added };
            SetDetails();
        }

        public ClubWindow(Club club)
        {
            InitializeComponent();
            Title = "Edit club";
            Club = club;
            // Only an Unchanged entity is promoted to Modified, so a club that is still Added keeps
            // that state and the repository inserts it.
            if (Club.ObjectState == ObjectState.Unchanged)
                Club.ObjectState = ObjectState.Modified;
            SetDetails();
        }

        private void SelectPath_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                OpenFileDialog openFileDialog = new();
                if (openFileDialog.ShowDialog() == true)
                {
                    // Strips the Images folder prefix by exact, case-sensitive text match. For
                    // example, with base directory C:\App\ the file C:\App\Images\Logos\a.png
                    // becomes \Logos\a.png here, then Logos\a.png once the leading slash is
                    // trimmed. A file outside that folder keeps its full path.
                    var file = openFileDialog.FileName.Replace(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images"), string.Empty);
                    if (file.StartsWith("\\"))
                    {
                        file = file.Substring(1);
                    }

                    txtImagePath.Text = file;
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
                // GetDetails writes into the same Club instance the caller passed in, so the edits
                // stay on that object even when SaveClub then throws.
                GetDetails();
                repository.SaveClub(Club);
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
            chkActive.IsChecked = Club.IsActive;
            txtName.Text = Club.Name;
            txtImagePath.Text = Club.ImagePath;
            List<Country> countries = repository.GetCountries(true);
            if (countries?.Count > 0)
            {
                cmbCountry.ItemsSource = countries;
                // When no listed country has the club's CountryId, the first country is selected
                // instead. A null or empty list leaves the combo without items.
                cmbCountry.SelectedItem = countries.SingleOrDefault(t => t.ID == Club.CountryId) ?? countries[0];
            }
        }

        private void GetDetails()
        {
            Club.IsActive = chkActive.IsChecked == true;
            Club.Name = txtName.Text;
            Club.ImagePath = txtImagePath.Text;
            Club.CountryId = (cmbCountry.SelectedItem as Country).ID;
        }
    }
}
