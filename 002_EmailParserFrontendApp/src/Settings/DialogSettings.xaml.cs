using EmailParserFrontendApp.ApiClient;
using EmailParserFrontendApp.ApiClient.Model;
using System;
using System.Threading.Tasks;
using System.Windows;

namespace EmailParserFrontendApp.Settings
{
    /// <summary>
    /// Run mode (saved locally, takes effect on restart), the backend's debug mode and the license.
    /// The backend parts are usable only while connected.
    /// </summary>
    public partial class DialogSettings : Window
    {
        /// <summary>
        /// Stored as an int in Properties.Settings.RunMode, whose default 0 is RunEmbedded.
        /// </summary>
        public enum RunMode
        {
            RunEmbedded = 0,
            ExternalWindowsServiceAssumeReceivedANstance = 1,
            EmailParserOnline = 2
        }

        private MainWindow.UIState ui_state = MainWindow.UIState.None;
        private bool? debug_mode_read_from_backend = null;

        public DialogSettings(int initially_selected_tab_index)
        {
            InitializeComponent();
            tab_control_settings.SelectedIndex = Math.Max(0, Math.Min(initially_selected_tab_index, tab_control_settings.Items.Count - 1));
            var run_mode = (RunMode)Properties.Settings.Default.RunMode;
            radiobutton_run_embedded.IsChecked = run_mode != RunMode.ExternalWindowsServiceAssumeReceivedANstance;
            radiobutton_run_as_service.IsChecked = run_mode == RunMode.ExternalWindowsServiceAssumeReceivedANstance;
        }

        public void ChangeUIState(MainWindow.UIState ui_state)
        {
            this.ui_state = ui_state;
            var is_connected = ui_state == MainWindow.UIState.Loaded;
            checkbox_debug_mode.IsEnabled = is_connected && debug_mode_read_from_backend.HasValue;
            button_validate_license_key.IsEnabled = is_connected;
            if (is_connected && IsLoaded)
            {
                ReadFromBackend();
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            if (ui_state == MainWindow.UIState.Loaded)
            {
                ReadFromBackend();
            }
        }

        private async void ReadFromBackend()
        {
            try
            {
                var values = await Task.Run(() => Tuple.Create(Proxy.client.GetDebugMode(), Proxy.client.GetSettingsPath(), Proxy.client.GetLicenseStatus()));
                debug_mode_read_from_backend = values.Item1;
                checkbox_debug_mode.IsChecked = values.Item1;
                checkbox_debug_mode.IsEnabled = ui_state == MainWindow.UIState.Loaded;
                textblock_settings_path.Text = "Settings folder: " + values.Item2;
                var license = values.Item3;
                textblock_license_status.Text = license.license_status == LicenseStatus.evaluation
                    ? "Evaluation: " + license.trial_days_left + " days left."
                    : "License: " + license.license_status + (string.IsNullOrEmpty(license.licensed_to) ? "" : ", licensed to " + license.licensed_to);
            }
            catch (Exception ex)
            {
                textblock_license_status.Text = "Could not read the service's settings: " + ex.Message;
            }
        }

        private async void button_validate_license_key_Click(object sender, RoutedEventArgs e)
        {
            var key = textbox_license_key.Text.Trim();
            try
            {
                var result = await Task.Run(() => Proxy.client.ValidateLicenseKey(key));
                textblock_license_key_result.Text = result.validation_result == LicenseCodeValidationResult.invalid
                    ? "The key is not valid."
                    : "The key is " + (result.validation_result == LicenseCodeValidationResult.valid ? "valid" : "valid but expired") +
                      " (issued " + result.license_date.ToShortDateString() + ").";
            }
            catch (Exception ex)
            {
                textblock_license_key_result.Text = ex.Message;
            }
        }

        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.RunMode = (int)(radiobutton_run_as_service.IsChecked == true
                ? RunMode.ExternalWindowsServiceAssumeReceivedANstance
                : RunMode.RunEmbedded);
            Properties.Settings.Default.Save();

            // the debug mode is the backend's and applies at once
            if (debug_mode_read_from_backend.HasValue && checkbox_debug_mode.IsChecked != debug_mode_read_from_backend)
            {
                try
                {
                    Proxy.client.SetDebugMode(checkbox_debug_mode.IsChecked == true);
                }
                catch (Exception ex)
                {
                    MessageBox.Show("The debug mode could not be changed: " + ex.Message);
                }
            }
            DialogResult = true;
        }
    }
}
