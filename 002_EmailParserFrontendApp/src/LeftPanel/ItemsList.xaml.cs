using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.InternalServices;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EmailParserFrontendApp.LeftPanel
{
    public partial class ItemsList : UserControl
    {
        public enum ItemAttachPointType
        {
            LeftTop,
            LeftDown
        }

        public event EventHandler<List<Tuple<ListView, Item>>> SelectionChanged;

        public ItemsList()
        {
            InitializeComponent();
        }

        public void ChangeUIState(MainWindow.UIState ui_state) { }
        public List<Item> GetCurrentlySelectedItemsInCurrentGroup() { return new List<Item>(); }
        public List<Tuple<ListView, Item>> GetCurrentlySelectedItemsAcrossLists2() { return new List<Tuple<ListView, Item>>(); }
        public void MoveItemsToAnotherGroup(List<Item> items, int group_number) { }
        public void ClearSelectionsFromListViews(ListView except_this_list_view) { }
        public List<int> GetItemIdsSortedByDistanceToPosition(double y, double max_distance) { return new List<int>(); }
        public List<DefaultField> GetDefaultFieldsByDistanceToPosition(double y, double max_distance) { return new List<DefaultField>(); }
        public Point GetPositionOfItem(int id, Visual relative_to, ItemAttachPointType attach_point) { return new Point(); }
        public Point GetPositionOfDefaultField(DefaultField default_field, Visual relative_to, ItemAttachPointType attach_point) { return new Point(); }
    }
}
