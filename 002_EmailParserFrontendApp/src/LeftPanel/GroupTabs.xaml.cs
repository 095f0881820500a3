using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.InternalServices;
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EmailParserFrontendApp.LeftPanel
{
    /// <summary>
    /// One tab per group of ItemsStore.groups; the items list and the arrows show the selected
    /// one. With no groups yet, a tab for group 0 (where new items go) stands in until a group is added.
    /// </summary>
    public partial class GroupTabs : UserControl
    {
        public event EventHandler<ItemGroup> SelectedGroupChanged;

        private ItemGroup default_group = new ItemGroup() { name = "Group 1", number = 0 };
        private int selected_group_number = 0;
        private bool is_rebuilding = false;

        public GroupTabs()
        {
            InitializeComponent();
            Loaded += (s, e) =>
            {
                ItemsStore.SourcesFiltersParsersFieldsOrActionsListHaveChanged -= ItemsStore_ListHaveChanged;
                ItemsStore.SourcesFiltersParsersFieldsOrActionsListHaveChanged += ItemsStore_ListHaveChanged;
                Rebuild();
            };
        }

        public void ChangeUIState(MainWindow.UIState ui_state)
        {
            IsEnabled = ui_state == MainWindow.UIState.Loaded;
        }

        private void ItemsStore_ListHaveChanged(object sender, System.Collections.Generic.List<(object source, EventArgs args)> changes)
        {
            if (changes.Any(c => c.source == ItemsStore.groups))
            {
                Rebuild();
            }
        }

        private void Rebuild()
        {
            is_rebuilding = true;
            tab_control_groups.Items.Clear();
            var groups = ItemsStore.groups.Count > 0 ? ItemsStore.groups.ToList() : new[] { default_group }.ToList();
            foreach (var group in groups)
            {
                tab_control_groups.Items.Add(CreateTab(group));
            }
            var selected = tab_control_groups.Items.OfType<TabItem>().FirstOrDefault(t => (t.Tag as ItemGroup).number == selected_group_number)
                ?? tab_control_groups.Items.OfType<TabItem>().First();
            tab_control_groups.SelectedItem = selected;
            is_rebuilding = false;
            SelectGroup(selected.Tag as ItemGroup);
        }

        private TabItem CreateTab(ItemGroup group)
        {
            var header = new TextBlock() { Text = group.name };
            var tab = new TabItem() { Header = header, Tag = group };

            // double click renames, the menu deletes an empty group
            header.MouseLeftButtonDown += (s, e) =>
            {
                if (e.ClickCount == 2 && ItemsStore.groups.Contains(group))
                {
                    var textbox = new TextBox() { Text = group.name, MinWidth = 60 };
                    Action commit = () => { group.name = textbox.Text; tab.Header = new TextBlock() { Text = group.name }; Rebuild(); };
                    textbox.LostFocus += (s2, e2) => commit();
                    textbox.KeyDown += (s2, e2) => { if (e2.Key == Key.Enter) commit(); };
                    tab.Header = textbox;
                    textbox.Focus();
                    textbox.SelectAll();
                }
            };
            var menu_item_delete = new MenuItem() { Header = "Delete group" };
            menu_item_delete.Click += (s, e) =>
            {
                var has_items = ItemsStore.dict_item_by_id.Values.Any(i => i.group_number == group.number);
                if (has_items)
                {
                    MessageBox.Show("Only an empty group can be deleted: move its items to another group first.");
                    return;
                }
                ItemsStore.groups.Remove(group);
            };
            tab.ContextMenu = new ContextMenu();
            tab.ContextMenu.Items.Add(menu_item_delete);
            return tab;
        }

        private void SelectGroup(ItemGroup group)
        {
            selected_group_number = group.number;
            SelectedGroupChanged?.Invoke(this, group);
        }

        private void tab_control_groups_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (is_rebuilding || e.OriginalSource != tab_control_groups || !(tab_control_groups.SelectedItem is TabItem tab))
            {
                return;
            }
            SelectGroup(tab.Tag as ItemGroup);
        }

        private void button_add_group_Click(object sender, RoutedEventArgs e)
        {
            // the stand-in group 0 becomes a real one first, as items may already be in it
            if (ItemsStore.groups.Count == 0)
            {
                ItemsStore.groups.Add(new ItemGroup() { name = default_group.name, number = default_group.number });
            }
            var number = ItemsStore.groups.Max(g => g.number) + 1;
            selected_group_number = number;
            ItemsStore.groups.Add(new ItemGroup() { name = "Group " + (number + 1), number = number });
        }
    }
}
