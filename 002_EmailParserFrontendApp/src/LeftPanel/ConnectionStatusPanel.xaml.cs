using System.Windows;
using System.Windows.Controls;

namespace EmailParserFrontendApp.LeftPanel
{
    public partial class ConnectionStatusPanel : UserControl
    {
        public ConnectionStatusPanel()
        {
            InitializeComponent();
        }

        public void ChangeUIState(MainWindow.UIState ui_state) { }

        private void hyperlink_retry_Click(object sender, RoutedEventArgs e) { }
    }
}
