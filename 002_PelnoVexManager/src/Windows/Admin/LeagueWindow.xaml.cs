/*
 * Runs a dialog that creates or edits a league with a name, active flag and country. SetDetails
 * fills the controls and loads the countries from LeagueRepository.GetCountries into the combo.
 * Save_Click copies the controls back through GetDetails and saves with SaveLeague. It sets
 * DialogResult to true only when nothing threw; otherwise the error is logged and shown and the
 * window stays open.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using MahApps.Metro.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace PelnoVex.Manager.Windows.Admin
{
    /// <summary>
    /// Interaction logic for LeagueWindow.xaml
    /// </summary>
    public partial class LeagueWindow : MetroWindow
    {
        private League League { get; }
        private readonly LeagueRepository repository = new();

        public LeagueWindow()
        {
            InitializeComponent();
            Title = "Add new league";
            League = new League { ObjectState = ObjectState.Added };
            SetDetails();
        }

        public LeagueWindow(League league)
        {
            InitializeComponent();
            Title = "Edit league";
            League = league;
            // An Added league stays Added; only an Unchanged one is marked Modified.
            if (League.ObjectState == ObjectState.Unchanged)
                League.ObjectState = ObjectState.Modified;
            SetDetails();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GetDetails();
                repository.SaveLeague(League);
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
            chkActive.IsChecked = League.IsActive;
            txtName.Text = League.Name;
            List<Country> countries = repository.GetCountries(true);
            if (countries?.Count > 0)
            {
                cmbCountry.ItemsSource = countries;
                // SingleOrDefault returns the one country whose ID equals League.CountryId. With
                // no match the first country is selected, and a null or empty list leaves the
                // combo empty.
                cmbCountry.SelectedItem = countries.SingleOrDefault(t => t.ID == League.CountryId) ?? countries[0];
            }
        }

        private void GetDetails()
        {
            // A null checkbox state counts as inactive.
            League.IsActive = chkActive.IsChecked == true;
            League.Name = txtName.Text;
            League.CountryId = (cmbCountry.SelectedItem as Country).ID;
        }
    }
}
