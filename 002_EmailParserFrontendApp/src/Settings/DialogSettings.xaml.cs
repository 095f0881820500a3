using System.Windows;

namespace EmailParserFrontendApp.Settings
{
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

        public DialogSettings(int initially_selected_tab_index)
        {
            InitializeComponent();
        }

        public void ChangeUIState(MainWindow.UIState ui_state)
        {
        }

        private void button_save_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
