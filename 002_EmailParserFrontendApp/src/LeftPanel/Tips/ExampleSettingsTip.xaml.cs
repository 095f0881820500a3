using System.Windows;
using System.Windows.Controls;

namespace EmailParserFrontendApp.LeftPanel.Tips
{
    public partial class ExampleSettingsTip : UserControl
    {
        public ExampleSettingsTip()
        {
            InitializeComponent();
        }

        private void button_close_tip_Click(object sender, RoutedEventArgs e)
        {
            Visibility = Visibility.Collapsed;
        }
    }
}
