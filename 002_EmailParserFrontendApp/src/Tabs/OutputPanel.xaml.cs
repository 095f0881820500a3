using System.Windows;
using System.Windows.Controls;

namespace EmailParserFrontendApp.Tabs
{
    public partial class OutputPanel : UserControl
    {
        public OutputPanel()
        {
            InitializeComponent();
        }

        public void ShowDebugMessageFromClient(string message)
        {
        }

        public void ShowHTMLMessage(string html)
        {
        }

        private void button_clear_output_Click(object sender, RoutedEventArgs e)
        {
        }
    }
}
