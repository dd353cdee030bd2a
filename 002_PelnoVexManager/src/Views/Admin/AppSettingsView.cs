/*
 * Shows and changes the application's theme, accent color and license. The constructor copies the
 * stored theme and color into the controls and fills the license panel; since setting those
 * controls fires their change handlers, isLoaded stays false until the end so the handlers do not
 * write the same values back. Theme and color changes are applied at once and stored as the
 * AppTheme and AppColor system parameters. Online activation, offline activation and deactivation
 * each refresh the module checkboxes and license panel on success and then raise
 * ActivationStatusChanged so a host can refresh its own state.
 */
using PelnoVex.Manager.Helpers;
using PelnoVex.Manager.Services;
using PelnoVex.Manager.Windows.Admin;
using PelnoVex.Shared.Helpers;
using PelnoVex.Shared.Repository;
using PelnoVex.Shared.Services;
using Microsoft.Win32;
using System;
using System.Diagnostics;
using System.IO;
using System.Security;
using System.Windows;
using System.Windows.Controls;

namespace PelnoVex.Manager.Views.Admin
{
    /// <summary>
    /// Interaction logic for AppSettingsView.xaml
    /// </summary>
    public partial class AppSettingsView : UserControl
    {
        /// <summary>
        /// Raised only after a successful activation or deactivation, once this view has refreshed
        /// its own controls.
        /// </summary>
        public event EventHandler ActivationStatusChanged;

        public AppSettingsView()
        {
            InitializeComponent();

            // One flag for each of the two theme controls.
            var (light, dark) = themeService.GetSelectedTheme();
            chkLight.IsChecked = light;
            chkDark.IsChecked = dark;
            var (colors, selectedColor) = themeService.GetSelectedColor();
            cmbColors.ItemsSource = colors;
            cmbColors.SelectedItem = selectedColor;

            GetRights();
            UpdateLicenseInfo();

            // Set last; from here on the theme and color handlers persist user changes.
            isLoaded = true;
        }

        private void Light_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                // Skips the event raised while the constructor sets the initial value.
                if (!isLoaded) return;

                // The theme is applied to the running UI first, then stored under the AppTheme
                // parameter.
                themeService.UpdateTheme("BaseLight");
                themeService.UpdateSystemParameter("AppTheme", "BaseLight");
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Dark_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                if (!isLoaded) return;

                themeService.UpdateTheme("BaseDark");
                themeService.UpdateSystemParameter("AppTheme", "BaseDark");
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void Colors_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                if (!isLoaded) return;

                // If nothing is selected, SelectedItem is null and ToString throws; the catch
                // below logs and shows it.
                var color = cmbColors.SelectedItem.ToString();
                themeService.UpdateColor(color);
                themeService.UpdateSystemParameter("AppColor", color);
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void GetRights()
        {
            var isFree = licensingService.IsFreeVersion();

            // The basic module is always shown as licensed; every other module needs a non-free
            // license plus its own right.
            chkModuleBasic.IsChecked = true;
            chkModuleLeagues.IsChecked = (!isFree && licensingService.CheckRight("Module_Leagues")) ? true : false;
            chkProtocolUdp.IsChecked = (!isFree && licensingService.CheckRight("Protocol_UDP")) ? true : false;
            chkProtocolProbel.IsChecked = (!isFree && licensingService.CheckRight("Protocol_SW-P-08")) ? true : false;
            chkProtocolEmber.IsChecked = (!isFree && licensingService.CheckRight("Protocol_Ember+")) ? true : false;
        }

        private void UpdateLicenseInfo()
        {
            lblLicenseInfo.Content = licensingService.ActivationStatus;
            // An activated license hides key entry and every activation button and shows only
            // Deactivate; otherwise the reverse.
            txtLicenseKey.Visibility = licensingService.IsActivated() ? Visibility.Collapsed : Visibility.Visible;
            btnActivateOffline.Visibility = btnPrepareOffline.Visibility = btnActivate.Visibility = licensingService.IsActivated() ? Visibility.Collapsed : Visibility.Visible;
            btnDeactivate.Visibility = licensingService.IsActivated() ? Visibility.Visible : Visibility.Collapsed;
        }

        private async void Activate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Busy state is set before validation, so it is also set for the empty-key case.
                UiHelper.SetBusyState();

                // Only null or empty text is rejected; a key made of spaces is passed on to the
                // service.
                if (string.IsNullOrEmpty(txtLicenseKey.Text))
                {
                    UiHelper.ShowWarning("Enter license key, please.", "Warning");
                    return;
                }

                // The service reports an expected failure through the tuple with a message, while
                // exceptions go to the catch below.
                var (success, errorMessage) = await licensingService.ActivateAsync(txtLicenseKey.Text);

                if (success)
                {
                    GetRights();
                    UpdateLicenseInfo();
                    // The key is cleared only on success, so a mistyped key stays in the box for
                    // correction.
                    txtLicenseKey.Clear();
                    // Raised after the local refresh, so listeners run with this view already
                    // updated.
                    ActivationStatusChanged?.Invoke(this, EventArgs.Empty);
                    UiHelper.ShowInfo("Activation finished successfully.", "Info");
                }
                else
                {
                    UiHelper.ShowWarning(errorMessage, "Warning");
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private async void Deactivate_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UiHelper.SetBusyState();

                // Handled like activation: refresh and notify on success, show the returned
                // message on failure.
                var (success, errorMessage) = await licensingService.DeactivateAsync();

                if (success)
                {
                    GetRights();
                    UpdateLicenseInfo();
                    ActivationStatusChanged?.Invoke(this, EventArgs.Empty);
                    UiHelper.ShowInfo("Deactivation finished successfully.", "Info");
                }
                else
                {
                    UiHelper.ShowWarning(errorMessage, "Warning");
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void PrepareOffline_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                UiHelper.SetBusyState();

                // If preparation throws, the folder below is not opened.
                licensingService.PrepareOffline();
                
                // The Licensing folder under the base directory is opened in the shell after
                // preparation returns.
                var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Licensing");

                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private void ActivateOffline_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Only .cclf files are offered in the dialog.
                var openFileDialog = new OpenFileDialog { Filter = "PelnoVex license file (*.cclf) | *.cclf" };

                // ShowDialog returns true only when a file was chosen; cancelling does nothing.
                if (openFileDialog.ShowDialog() == true)
                {
                    UiHelper.SetBusyState();

                    // No result value comes back here, so a failed offline activation can only
                    // surface as an exception, which skips the refresh, the event and the success
                    // message.
                    licensingService.ActivateOffline(openFileDialog.FileName);
                    GetRights();
                    UpdateLicenseInfo();
                    ActivationStatusChanged?.Invoke(this, EventArgs.Empty);
                    UiHelper.ShowInfo("Activation finished successfully.", "Info");
                }
            }
            catch (Exception ex)
            {
                LogHelper.LogException(ex);
                UiHelper.ShowException(ex);
            }
        }

        private readonly SystemRepository systemRepository = new SystemRepository();
        private readonly ThemeService themeService = new ThemeService();
        private readonly LicensingService licensingService = new LicensingService();
        private bool isLoaded = false;
    }
}
