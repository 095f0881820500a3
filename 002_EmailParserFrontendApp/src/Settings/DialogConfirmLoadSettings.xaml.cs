using System.Windows;

namespace EmailParserFrontendApp.Settings
{
    public partial class DialogConfirmLoadSettings : Window
    {
        public enum DialogConfirmLoadSettingsResult
        {
            Cancel,
            Replace
        }

        /// <summary>
        /// Stays Cancel unless the replace button is clicked, so closing the window any other way
        /// keeps the current settings.
        /// </summary>
        public DialogConfirmLoadSettingsResult dialog_result = DialogConfirmLoadSettingsResult.Cancel;

        public DialogConfirmLoadSettings(string settings_file_path)
        {
            InitializeComponent();
            textblock_message.Text = "Loading '" + System.IO.Path.GetFileName(settings_file_path) +
                "' replaces all current sources, filters, parsers, fields, actions and groups. Continue?";
        }

        private void button_replace_Click(object sender, RoutedEventArgs e)
        {
            dialog_result = DialogConfirmLoadSettingsResult.Replace;
            Close();
        }

        private void button_cancel_Click(object sender, RoutedEventArgs e)
        {
            dialog_result = DialogConfirmLoadSettingsResult.Cancel;
            Close();
        }
    }
}
