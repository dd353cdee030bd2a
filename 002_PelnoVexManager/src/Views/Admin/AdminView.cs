/*
 * Hosts the admin area: buttons swap the child view shown in mainContent, open application folders
 * or a web page through the shell, or start the updater and end the process. The app settings view
 * is created once and kept, while every other view is built fresh on each click, so its on-screen
 * state is dropped when the user navigates away. Button visibility follows the license: GetRights
 * runs at construction and again whenever the cached settings view raises ActivationStatusChanged
 * after an activation or deactivation. Each click handler logs and shows any exception instead of
 * letting it escape the event.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Manager.Services;
using PelnoVex.Manager.Views.Admin;
using PelnoVex.Shared.Entities;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Windows;
using System.Windows.Controls;

namespace PelnoVex.Manager.Views.Admin
{
    /// <summary>
    /// Interaction logic for AdminView.xaml
    /// </summary>
    public partial class AdminView : UserControl
    {
        /// <summary>
        /// Created on first use by GoToAppSettings and reused afterwards, so the
        /// ActivationStatusChanged handler is attached only once.
        /// </summary>
        AppSettingsView appSettingsView;

        public AdminView()
        {
            InitializeComponent();

            // The settings view is the initial page; GetRights then sets button visibility from
            // the license. The licensingService field is already set here because field
            // initializers run before the constructor body.
            GoToAppSettings();
            GetRights();
        }

        private void AppSettings_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoToAppSettings();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        /// <summary>
        /// Each navigation handler follows the same pattern: if building the view throws, the error
        /// is logged and shown, and mainContent keeps its previous content because the assignment
        /// never ran.
        /// </summary>
        private void DataSources_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoToDataSources();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Channels_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoToChannels();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Fonts_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoToFonts();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Templates_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoToTemplates();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void ProbelServers_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoToProbelServers();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Countries_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoToCountries();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Clubs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoToClubs();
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

        private void Seasons_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                GoToSeasons();
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Images_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The folder is resolved under the application's base directory, not the current
                // working directory.
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Images");

                // UseShellExecute = true lets the shell open the directory in the file browser;
                // without it Process.Start would try to run the path as an executable.
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void FontsDir_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Fonts");

                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Logs_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Logs");

                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Tutorials_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Started through the shell so the system's default browser handles the address.
                Process.Start(new ProcessStartInfo("https://www.youtube.com/channel/EXAMPLE_CHANNEL_ID") { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Update_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // If starting the updater throws, the exit below is never reached and the app
                // keeps running with the error shown.
                Process.Start("PelnoVex.Updater.exe");

                // For not show error message during app close
                Environment.Exit(0);
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void GoToAppSettings()
        {
            // Reusing the one instance keeps its controls as they were and avoids attaching a
            // second ActivationStatusChanged handler.
            if (appSettingsView == null)
            {
                appSettingsView = new AppSettingsView();
                // After the settings view activates or deactivates a license, the admin buttons
                // are recomputed so granted or withdrawn modules appear or disappear without
                // reopening this view.
                appSettingsView.ActivationStatusChanged += new EventHandler((sender, e) => GetRights());
            }

            mainContent.Content = appSettingsView;
        }

        private void GoToChannels()
        {
            // A new view on every visit; ChannelsView, for example, reloads its list in its own
            // constructor, so nothing from an earlier visit is carried over.
            mainContent.Content = new ChannelsView();
        }

        private void GoToDataSources()
        {
            mainContent.Content = new DataSourcesView();
        }

        private void GoToFonts()
        {
            mainContent.Content = new FontsView();
        }

        private void GoToTemplates()
        {
            mainContent.Content = new ExternalTemplatesView();
        }

        private void GoToCountries()
        {
            mainContent.Content = new CountriesView();
        }

        private void GoToClubs()
        {
            mainContent.Content = new ClubsView();
        }

        private void GoToLeagues()
        {
            mainContent.Content = new LeaguesView();
        }

        private void GoToSeasons()
        {
            mainContent.Content = new SeasonsView();
        }

        private void GoToProbelServers()
        {
            mainContent.Content = new ProbelServersView();
        }

        private void GetRights()
        {
            // Paid modules need both a non-free license and the matching right; for example, a
            // free version that holds Module_Leagues still hides all four league buttons.
            var isFree = licensingService.IsFreeVersion();

            // The four league-related buttons always share one visibility value.
            btnLeaguesCountries.Visibility = btnLeaguesClubs.Visibility = btnLeaguesLeagues.Visibility = btnLeaguesSeasons.Visibility = (!isFree && licensingService.CheckRight("Module_Leagues")) ? Visibility.Visible : Visibility.Collapsed;

            btnProbelServers.Visibility = (!isFree && licensingService.CheckRight("Protocol_SW-P-08")) ? Visibility.Visible : Visibility.Collapsed;

            // Updates depend only on the AppUpdate right, not on isFree, so the button can appear
            // in the free version too.
            btnUpdate.Visibility = licensingService.CheckRight("AppUpdate") ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// A separate instance from the one in AppSettingsView; GetRights reads the license through
        /// this one.
        /// </summary>
        private readonly LicensingService licensingService = new LicensingService();
    }
}
