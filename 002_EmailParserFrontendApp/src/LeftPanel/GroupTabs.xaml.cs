using EmailParserFrontendApp.ApiClient.Model;
using System;
using System.Windows;
using System.Windows.Controls;

namespace EmailParserFrontendApp.LeftPanel
{
    public partial class GroupTabs : UserControl
    {
        public event EventHandler<ItemGroup> SelectedGroupChanged;

        public GroupTabs()
        {
            InitializeComponent();
        }

        public void ChangeUIState(MainWindow.UIState ui_state) { }

        private void tab_control_groups_SelectionChanged(object sender, SelectionChangedEventArgs e) { }

        private void button_add_group_Click(object sender, RoutedEventArgs e) { }
    }
}
