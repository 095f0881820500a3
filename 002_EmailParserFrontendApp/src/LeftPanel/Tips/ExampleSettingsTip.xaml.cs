using System.Windows;
using System.Windows.Controls;

namespace EmailParserFrontendApp.LeftPanel.Tips
{
    /// <summary>
    /// Shown by the main window once it has created the sample configuration.
    /// </summary>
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
