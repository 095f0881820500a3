using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;

namespace EmailParserFrontendApp.LeftPanel.Tips
{
    /// <summary>
    /// Points to the web version until the user closes it; closed stays closed
    /// (Settings.UserAlreadyClosedTheEpWebTip).
    /// </summary>
    public partial class EpWebAppTipPanel : UserControl
    {
        public EpWebAppTipPanel()
        {
            InitializeComponent();
            if (!Properties.Settings.Default.UserAlreadyClosedTheEpWebTip)
            {
                Visibility = Visibility.Visible;
            }
        }

        private void button_close_tip_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
            Properties.Settings.Default.UserAlreadyClosedTheEpWebTip = true;
            Properties.Settings.Default.Save();
        }

        private void hyperlink_tip_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                Process.Start("http://emailparser.online");
            }
            catch
            {
            }
        }
    }
}
