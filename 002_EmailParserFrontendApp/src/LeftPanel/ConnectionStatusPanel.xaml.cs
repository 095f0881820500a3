using System.Windows;
using System.Windows.Controls;

namespace EmailParserFrontendApp.LeftPanel
{
    /// <summary>
    /// Shown while the window connects to the backend; when the connection loop has given up,
    /// offers to try again.
    /// </summary>
    public partial class ConnectionStatusPanel : UserControl
    {
        public ConnectionStatusPanel()
        {
            InitializeComponent();
        }

        public void ChangeUIState(MainWindow.UIState ui_state)
        {
            switch (ui_state)
            {
                case MainWindow.UIState.Loading:
                    textblock_status.Text = "Connecting to the email processing service...";
                    textblock_retry.Visibility = Visibility.Collapsed;
                    Visibility = Visibility.Visible;
                    break;

                case MainWindow.UIState.LoadingError:
                    textblock_status.Text = "Could not connect to the email processing service.";
                    textblock_retry.Visibility = Visibility.Visible;
                    Visibility = Visibility.Visible;
                    break;

                default:
                    Visibility = Visibility.Collapsed;
                    break;
            }
        }

        private void hyperlink_retry_Click(object sender, RoutedEventArgs e)
        {
            var main_window = Window.GetWindow(this) as MainWindow;
            if (main_window != null)
            {
                textblock_retry.Visibility = Visibility.Collapsed;
                main_window.ForceBackendReconnection();
            }
        }
    }
}
