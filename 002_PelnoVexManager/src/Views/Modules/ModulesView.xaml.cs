/*
 * A container view that swaps the module views into mainContent when their buttons are clicked.
 * Each module view is created on its first visit and kept in a field, so returning to a module
 * shows the same instance with its selections and values intact. On a repeat visit the view only
 * rechecks its license rights, since its constructor has already loaded everything else. The
 * constructor opens the headlines module and then sets the visibility of the Leagues button.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Services;
using System;
using System.Windows;

namespace PelnoVex.Manager.Views.Modules
{
    /// <summary>
    /// Interaction logic for ModulesView.xaml
    /// </summary>
    public partial class ModulesView
    {
        /// <summary>
        /// Each cached view is null until its module is first opened and is then reused for the
        /// life of this control.
        /// </summary>
        HeadlinesView headlinesView;
        CrawlsView crawlsView;
        RollsView rollsView;
        ExternalsView externalsView;
        LeaguesView leaguesView;
        readonly LicensingService licensingService = new LicensingService();

        public ModulesView()
        {
            InitializeComponent();
            // Headlines is shown first, so it is the only module created when this control is
            // constructed.
            GoToHeadlines();
            GetRights();
        }

        private void Headlines_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoToHeadlines();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Crawls_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoToCrawls();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Rolls_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoToRolls();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Externals_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoToExternals();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Leagues_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoToLeagues();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// A new HeadlinesView already reads its rights in its constructor; a reused one calls
        /// GetRights again so license changes made since it was created take effect before it is
        /// shown.
        /// </summary>
        private void GoToHeadlines()
        {
            if (headlinesView == null)
            {
                headlinesView = new HeadlinesView();
            }
            else
            {
                headlinesView.GetRights();
            }
            // Setting Content replaces the module shown before it; that view stays cached in its
            // field.
            mainContent.Content = headlinesView;
        }

        private void GoToCrawls()
        {
            if (crawlsView == null)
            {
                crawlsView = new CrawlsView();
            }
            else
            {
                crawlsView.GetRights();
            }
            mainContent.Content = crawlsView;
        }

        private void GoToRolls()
        {
            if (rollsView == null)
            {
                rollsView = new RollsView();
            }
            else
            {
                rollsView.GetRights();
            }
            mainContent.Content = rollsView;
        }

        private void GoToExternals()
        {
            if (externalsView == null)
            {
                externalsView = new ExternalsView();
            }
            else
            {
                externalsView.GetRights();
            }
            mainContent.Content = externalsView;
        }

        private void GoToLeagues()
        {
            if (leaguesView == null)
            {
                leaguesView = new LeaguesView();
            }
            else
            {
                leaguesView.GetRights();
            }
            mainContent.Content = leaguesView;
        }

        /// <summary>
        /// The Leagues button follows the leagues module's right, as the league admin pages do: it
        /// is hidden in the free version or without the "Module_Leagues" right.
        /// </summary>
        public void GetRights()
        {
            var isFreeVersion = licensingService.IsFreeVersion();
            // The free-version test runs first and short-circuits, so CheckRight is only called
            // for a licensed version.
            btnLeagues.Visibility = !isFreeVersion && licensingService.CheckRight("Module_Leagues") ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}
