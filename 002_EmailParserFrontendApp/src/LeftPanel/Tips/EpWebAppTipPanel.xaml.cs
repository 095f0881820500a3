using System.Windows;
using System.Windows.Controls;

namespace EmailParserFrontendApp.LeftPanel.Tips
{
    public partial class EpWebAppTipPanel : UserControl
    {
        public EpWebAppTipPanel()
        {
            InitializeComponent();
        }

        private void button_close_tip_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
