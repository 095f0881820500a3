using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Sources;
using System.Windows.Controls;

namespace EmailParserFrontendApp.Tabs
{
    public partial class TabManager : UserControl
    {
        public TabManager()
        {
            InitializeComponent();
        }

        public void CloseAllTabs()
        {
        }

        public void ChangeUIState(MainWindow.UIState ui_state)
        {
        }

        public void ShowTabEditItem(Item item)
        {
        }

        public void ShowTabEditSource(Source source)
        {
        }
    }
}
