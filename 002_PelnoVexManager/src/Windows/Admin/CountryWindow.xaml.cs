/*
 * Runs a dialog that creates or edits a country's name and active flag. SetDetails fills the
 * controls from the Country object, and Save_Click writes them back through GetDetails, saves with
 * LeagueRepository.SaveCountry and sets DialogResult to true. If saving throws, the error is
 * logged and shown and the window stays open.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using MahApps.Metro.Controls;
using System;
using System.Windows;

namespace PelnoVex.Manager.Windows.Admin
{
    /// <summary>
    /// Interaction logic for CountryWindow.xaml
    /// </summary>
    public partial class CountryWindow : MetroWindow
    {
        private Country Country { get; }
        private readonly LeagueRepository repository = new();

        public CountryWindow()
        {
            InitializeComponent();
            Title = "Add new country";
            Country = new Country { ObjectState = ObjectState.Added };
            SetDetails();
        }

        public CountryWindow(Country country)
        {
            InitializeComponent();
            Title = "Edit country";
            Country = country;
            // An Added country stays Added; only an Unchanged one is marked Modified, so the repository
            // can tell an insert from an update.
            if (Country.ObjectState == ObjectState.Unchanged)
                Country.ObjectState = ObjectState.Modified;
            SetDetails();
        }

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // GetDetails must run first because SaveCountry receives the entity, not the
                // controls.
                GetDetails();
                repository.SaveCountry(Country);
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
            chkActive.IsChecked = Country.IsActive;
            txtName.Text = Country.Name;
        }

        private void GetDetails()
        {
            // An unset checkbox (null) counts as inactive.
            Country.IsActive = chkActive.IsChecked == true;
            Country.Name = txtName.Text;
        }
    }
}
