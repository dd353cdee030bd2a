/*
 * Edits a Season in a dialog. A new season is flagged Added, and an existing Unchanged one is
 * flagged Modified. SetDetails fills the league list and the year fields from the entity; on Save,
 * GetDetails copies them back and LeagueRepository.SaveSeason persists the entity. DialogResult is
 * set to true only if both steps succeed; errors are logged and shown instead.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using System;
using System.Linq;
using System.Windows;

namespace PelnoVex.Manager.Windows.Admin
{
    public partial class SeasonWindow
    {
        private Season Season { get; }
        private readonly LeagueRepository repository = new LeagueRepository();

        public SeasonWindow()
        {
            InitializeComponent();

            Title = "Add new season";

            Season = new Season()
            {
                ObjectState = ObjectState.Added
            };

            SetDetails();
        }

        public SeasonWindow(Season season)
        {
            InitializeComponent();

            Title = "Edit season";
            Season = season;

            // An entity already flagged Added keeps that state.
            if (Season.ObjectState == ObjectState.Unchanged)
            {
                Season.ObjectState = ObjectState.Modified;
            }

            SetDetails();
        }

        #region [ Button ]

        private void Save_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GetDetails();

                repository.SaveSeason(Season);

                DialogResult = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        #endregion

        #region [ Methods ]

        private void SetDetails()
        {
            chkActive.IsChecked = Season.IsActive;

            var leagues = repository.GetLeagues(true);
            if (leagues?.Count > 0)
            {
                cmbLeague.ItemsSource = leagues;
                // Selects the league matching LeagueId, or the first league when none matches;
                // with no leagues the combo box stays empty.
                cmbLeague.SelectedItem = leagues.SingleOrDefault(t => t.ID == Season.LeagueId) ?? leagues[0];
            }

            numYearFrom.Value = Season.YearFrom;
            numYearTo.Value = Season.YearTo;
        }

        private void GetDetails()
        {
            Season.IsActive = chkActive.IsChecked == true;

            Season.LeagueId = (cmbLeague.SelectedItem as League).ID;
            // YearFrom is required: an empty control makes .Value throw, which Save_Click catches,
            // so nothing is saved. YearTo stays nullable.
            Season.YearFrom = Convert.ToInt32(numYearFrom.Value.Value);
            Season.YearTo = (int?)numYearTo.Value;
        }

        #endregion
    }
}
