using System.ComponentModel;
using System.Windows;

namespace EmailParserFrontendApp.Settings
{
    public partial class DialogLoadSettingsShowProgress : Window
    {
        private string settings_file_path;

        public DialogLoadSettingsShowProgress(string settings_file_path)
        {
            InitializeComponent();
            this.settings_file_path = settings_file_path;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
        }

        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
