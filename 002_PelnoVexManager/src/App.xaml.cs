/*
 * Starts the manager UI: it sets the culture used for formatting, shows a blocking splash window,
 * applies the theme, then runs the main window as a modal dialog. If any of these steps throws,
 * the application shuts down.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Manager.Services;
using PelnoVex.Manager.Windows;
using PelnoVex.Shared.Helpers;
using System;
using System.Windows;

namespace PelnoVex.Manager
{
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        private readonly ThemeService themeService = new ThemeService();

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            // Makes every element default to the current culture's language tag, so WPF formatting
            // in bindings follows the user's regional settings instead of en-US.
            FrameworkElement.LanguageProperty.OverrideMetadata(
            typeof(FrameworkElement),
            new FrameworkPropertyMetadata(System.Windows.Markup.XmlLanguage.GetLanguage(System.Globalization.CultureInfo.CurrentCulture.IetfLanguageTag)));

            OpenManager();
        }

        public void OpenManager()
        {
            try
            {
                // Shutdown is explicit while the splash is up, so closing the splash, the only
                // open window at that point, does not end the application.
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                ShowSplashScreen();
                themeService.SetThemeAndColor();
                var window = new MainWindow();
                Application.Current.MainWindow = window;
                // Only from here on does closing the main window end the process.
                Application.Current.ShutdownMode = ShutdownMode.OnMainWindowClose;
                window.ShowDialog();
            }
            catch (Exception ex)
            {
                UiHelper.ShowException(ex);
                Application.Current.ShutdownMode = ShutdownMode.OnExplicitShutdown;
                Application.Current.Shutdown();
            }
        }

        private void ShowSplashScreen()
        {
            var window = new SplashWindow();
            window.ShowDialog();
        }
    }
}
