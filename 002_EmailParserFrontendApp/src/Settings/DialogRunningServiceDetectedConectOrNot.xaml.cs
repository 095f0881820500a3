/*
 * WPF window that asks whether to connect to a detected running service or stay in app mode. Each
 * button writes the choice into a public field before closing, so the caller reads it after the
 * window shuts.
 */
using System.Windows;

using System.Diagnostics;

namespace EmailParserFrontendApp.Settings
{
    public partial class DialogRunningServiceDetectedConectOrNot : Window
    {
        public enum DialogRunningServiceDetectedConectOrNotResult
        {
            KeepUsingAppMode,
            ConnectToService
        }

        /// <summary>
        /// The default is KeepUsingAppMode, so closing the window any other way, such as from the
        /// title bar, reads as declining to connect.
        /// </summary>
        public DialogRunningServiceDetectedConectOrNotResult dialog_result = DialogRunningServiceDetectedConectOrNotResult.KeepUsingAppMode;

        public DialogRunningServiceDetectedConectOrNot()
        {
            InitializeComponent();
        }

        private void hyperlink_what_is_this_Click(object sender, RoutedEventArgs e)
        {
            // Only starts the link; the returned process is stored but never used.
            var open_uri = Process.Start(EmailParserFrontendApp.Resources.Epa_Resources.DCC_url_1001);
        }

        private void button_do_not_connect_to_service_Click(object sender, RoutedEventArgs e)
        {
            dialog_result = DialogRunningServiceDetectedConectOrNotResult.KeepUsingAppMode;
            Close();
        }

        private void button_connect_to_service_Click(object sender, RoutedEventArgs e)
        {
            dialog_result = DialogRunningServiceDetectedConectOrNotResult.ConnectToService;
            Close();
        }
    }
}
