/*
 * Code-behind for a WPF notice window: the OK button closes it, and the link handler passes a
 * resource string to Process.Start.
 */
using System.Windows;

using System.Diagnostics;

namespace EmailParserFrontendApp.Settings
{
    public partial class DialogEpOnlineHasBeenMoved : Window
    {
        public DialogEpOnlineHasBeenMoved()
        {
            InitializeComponent();
        }

        private void button_ok_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void web_link_Click(object sender, RoutedEventArgs e)
        {
            // The returned process is neither kept nor awaited, so the dialog stays open while it
            // starts.
            Process.Start(EmailParserFrontendApp.Resources.Epa_Resources.Uri_GotoEpOnline_2);
        }
    }
}
