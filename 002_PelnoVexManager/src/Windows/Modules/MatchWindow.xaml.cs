/*
 * Adds or edits a league match. The add constructor creates a match marked Added for the given
 * season, and the edit constructor takes an existing match. Both call SetDetails, which loads
 * clubs and statuses from the window's LeagueRepository and shows the match's values. Save_Click
 * copies the controls back into the same Match object through GetDetails and saves it, so when
 * editing, the caller's object is changed in place.
 */
using System;
using System.Linq;
using System.Windows;
using MahApps.Metro.Controls;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Infrastructure;
using PelnoVex.Shared.Repository;
using PelnoVex.Manager.Helpers;

namespace PelnoVex.Manager.Windows.Modules
{
	public partial class MatchWindow : MetroWindow
	{
		private Match Match { get; }

		private readonly LeagueRepository repository = new LeagueRepository();

		/// <summary>
		/// Add, into the given season
		/// </summary>
		public MatchWindow(int seasonId)
		{
			InitializeComponent();
			Title = "Add new metch";
			Match = new Match { ObjectState = ObjectState.Added, SeasonId = seasonId };
			SetDetails();
		}

		/// <summary>
		/// Edit
		/// </summary>
		public MatchWindow(Match match)
		{
			InitializeComponent();
			Title = "Edit match";
			Match = match;

			// Only an untouched match is switched to Modified, so a match still marked Added (or
			// any other state) keeps that state and is saved as before.
			if (Match.ObjectState == ObjectState.Unchanged)
				Match.ObjectState = ObjectState.Modified;

			SetDetails();
		}
		private void Save_Click(object sender, RoutedEventArgs e)
		{
			try
			{
				UiHelper.SetBusyState();
				GetDetails();
				repository.SaveMatch(Match);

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
			numRoundNumber.Value = Match.RoundNumber;
			dtStartTime.SelectedDate = Match.Start;

			var clubs = repository.GetClubs(true);
			if (clubs?.Count > 0)
			{
				cmbHomeClub.ItemsSource = clubs;
				// Club IDs with no matching club fall back to the first club. Both boxes share one
				// list, so a new match starts with the same club on both sides.
				cmbHomeClub.SelectedItem = clubs.SingleOrDefault(t => t.ID == Match.HomeClubId) ?? clubs[0];

				cmbAwayClub.ItemsSource = clubs;
				cmbAwayClub.SelectedItem = clubs.SingleOrDefault(t => t.ID == Match.AwayClubId) ?? clubs[0];
			}


			numHomeScore.Value = Match.HomeScore;
			numAwayScore.Value = Match.AwayScore;

			var matchStatuses = repository.GetMatchStatuses();
			if (matchStatuses?.Count > 0)
			{
				cmbStatus.ItemsSource = matchStatuses;
				// A status ID with no matching status falls back to the first status.
				cmbStatus.SelectedItem = matchStatuses.SingleOrDefault(t => t.ID == Match.StatusId) ?? matchStatuses[0];
			}
		}
		private void GetDetails()
		{
			Match.RoundNumber = Convert.ToInt32(numRoundNumber.Value);
			// SelectedDate.Value throws when no date is picked, and a null selection makes the ID
			// reads throw. Save_Click catches this and leaves the window open, with the fields
			// before the failing one already written to Match.
			Match.Start= dtStartTime.SelectedDate.Value;
			Match.HomeClubId = (cmbHomeClub.SelectedItem as Club).ID;
			Match.AwayClubId = (cmbAwayClub.SelectedItem as Club).ID;
			// An empty score box stores null rather than 0.
			Match.HomeScore = numHomeScore.Value != null ? Convert.ToInt32(numHomeScore.Value) : (int?)null;
			Match.AwayScore = numAwayScore.Value != null ? Convert.ToInt32(numAwayScore.Value) : (int?)null;
			Match.StatusId = (cmbStatus.SelectedItem as MatchStatus).ID;
			
		}
	}
}
