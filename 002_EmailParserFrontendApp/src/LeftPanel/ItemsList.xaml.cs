using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Fields;
using EmailParserFrontendApp.ApiClient.Model.Filters;
using EmailParserFrontendApp.ApiClient.Model.Parsers;
using EmailParserFrontendApp.ApiClient.Model.Sources;
using EmailParserFrontendApp.InternalServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using Action = EmailParserFrontendApp.ApiClient.Model.Actions.Action;

namespace EmailParserFrontendApp.LeftPanel
{
    /// <summary>
    /// The items of the selected group: sources (each with its filters), parsers (each with the
    /// email parts its fields read and its fields) and actions, one ListView per list. Rebuilt
    /// from the ItemsStore on each of its changes; the selection is kept by id.
    /// </summary>
    public partial class ItemsList : UserControl
    {
        public enum ItemAttachPointType
        {
            LeftTop,
            LeftDown
        }

        public event EventHandler<List<Tuple<ListView, Item>>> SelectionChanged;

        private MainWindow main_window;
        private int current_group_number = 0;
        private bool is_rebuilding = false;
        private List<ListView> list_views = new List<ListView>();
        /// <summary>
        /// The line of each shown item (without its nested list), for arrow positions.
        /// </summary>
        private Dictionary<int, FrameworkElement> line_by_item_id = new Dictionary<int, FrameworkElement>();
        private List<Tuple<DefaultField, FrameworkElement>> default_field_lines = new List<Tuple<DefaultField, FrameworkElement>>();
        private DataTemplate row_template = new DataTemplate() { VisualTree = new FrameworkElementFactory(typeof(ItemsListRow)) };

        /// <summary>
        /// The window's one items list, for the row template.
        /// </summary>
        internal static ItemsList instance;

        public ItemsList()
        {
            InitializeComponent();
            instance = this;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (main_window != null)
            {
                return;
            }
            main_window = Window.GetWindow(this) as MainWindow;
            if (main_window == null)
            {
                return;
            }
            ItemsStore.SourcesFiltersParsersFieldsOrActionsListHaveChanged += (s, changes) => Rebuild();
            // the event comes before the new state is saved, so the rebuild waits for it
            CollapsedFiltersAndFieldsLists.ItemCollapsedStateChanged += (s, args) => Dispatcher.InvokeAsync(Rebuild);
            main_window.left_panel.ep_items_groups_tabs.SelectedGroupChanged += (s, group) =>
            {
                current_group_number = group.number;
                Rebuild();
            };
        }

        public void ChangeUIState(MainWindow.UIState ui_state)
        {
            // on every (re)connection the store is filled again from the backend
            if (ui_state == MainWindow.UIState.Loaded)
            {
                ItemsStore.LoadFromBackend();
            }
        }

        #region Building the lists

        private void Rebuild()
        {
            var selected_ids = GetCurrentlySelectedItemsInCurrentGroup().Select(i => i.id).ToList();
            is_rebuilding = true;
            try
            {
                stack_panel_lists.Children.Clear();
                list_views.Clear();
                line_by_item_id.Clear();
                default_field_lines.Clear();

                var group_sources = ItemsStore.sources.Where(i => i.group_number == current_group_number).ToList();
                var group_parsers = ItemsStore.parsers.Where(i => i.group_number == current_group_number).ToList();
                AddSection(stack_panel_lists, "Sources", group_sources);
                // filters and fields whose parent is not shown in this group
                AddSection(stack_panel_lists, "Filters", ItemsStore.filters.Where(f => f.group_number == current_group_number &&
                    !group_sources.Any(s => s.id == f.filters_email_from_the_email_source_id)).ToList());
                AddSection(stack_panel_lists, "Parsers", group_parsers);
                AddSection(stack_panel_lists, "Fields", ItemsStore.fields.Where(f => f.group_number == current_group_number &&
                    !group_parsers.Any(p => p.id == f.belongs_to_the_parser_id)).ToList());
                AddSection(stack_panel_lists, "Actions", ItemsStore.actions.Where(i => i.group_number == current_group_number).ToList());

                UpdateLayout();
                foreach (var list_view in list_views)
                {
                    foreach (var item in list_view.Items.OfType<Item>().Where(i => selected_ids.Contains(i.id)))
                    {
                        list_view.SelectedItems.Add(item);
                    }
                }
            }
            finally
            {
                is_rebuilding = false;
            }
        }

        private void AddSection(Panel parent, string title, IEnumerable<Item> items)
        {
            var list = items.ToList();
            if (list.Count == 0 && (title == "Filters" || title == "Fields"))
            {
                return;
            }
            parent.Children.Add(new TextBlock() { Text = title, FontWeight = FontWeights.Bold, Margin = new Thickness(4, 6, 0, 2) });
            parent.Children.Add(CreateListView(list));
        }

        private ListView CreateListView(List<Item> items)
        {
            var list_view = new ListView()
            {
                ItemsSource = items,
                ItemTemplate = row_template,
                SelectionMode = SelectionMode.Extended,
                BorderThickness = new Thickness(0),
                HorizontalContentAlignment = HorizontalAlignment.Stretch
            };
            ScrollViewer.SetHorizontalScrollBarVisibility(list_view, ScrollBarVisibility.Disabled);
            list_view.SelectionChanged += ListView_SelectionChanged;
            list_view.MouseDoubleClick += ListView_MouseDoubleClick;
            list_views.Add(list_view);
            return list_view;
        }

        /// <summary>
        /// Content of one row, built when the row's container is created (ItemsListRow).
        /// </summary>
        internal UIElement CreateRowContent(Item item)
        {
            var row = new StackPanel();
            var line = new DockPanel() { Background = Brushes.Transparent };
            var has_children = item is Source || item is Parser;
            if (has_children)
            {
                var is_collapsed = CollapsedFiltersAndFieldsLists.IsCollapsedItem(item.id);
                var toggle = new Button()
                {
                    Content = is_collapsed ? "+" : "-",
                    Width = 16,
                    Padding = new Thickness(0),
                    Margin = new Thickness(0, 0, 4, 0),
                    ToolTip = item is Source ? "Show or hide the filters" : "Show or hide the fields"
                };
                toggle.Click += (s, e) => CollapsedFiltersAndFieldsLists.SetCollapsedItem(item.id, !is_collapsed);
                DockPanel.SetDock(toggle, Dock.Left);
                line.Children.Add(toggle);
            }
            var kind = new TextBlock() { Text = GetKindText(item), Foreground = Brushes.Gray, Margin = new Thickness(6, 0, 0, 0) };
            DockPanel.SetDock(kind, Dock.Right);
            line.Children.Add(kind);
            line.Children.Add(new TextBlock() { Text = ItemsStore.GetItemName(item), TextTrimming = TextTrimming.CharacterEllipsis });
            line.Opacity = item.enabled ? 1 : 0.45;
            row.Children.Add(line);
            line_by_item_id[item.id] = line;

            if (has_children && !CollapsedFiltersAndFieldsLists.IsCollapsedItem(item.id))
            {
                var nested = new StackPanel() { Margin = new Thickness(20, 0, 0, 0) };
                if (item is Source)
                {
                    var source_filters = ItemsStore.filters.Where(f => f.filters_email_from_the_email_source_id == item.id).Cast<Item>().ToList();
                    if (source_filters.Count > 0) nested.Children.Add(CreateListView(source_filters));
                }
                else
                {
                    var parser_fields = ItemsStore.fields.Where(f => f.belongs_to_the_parser_id == item.id).ToList();
                    // the email parts the fields read from, each once, above the fields
                    foreach (var name in parser_fields.Select(f => f.get_field_from).Where(n => !string.IsNullOrEmpty(n) &&
                        !parser_fields.Any(f => f.name == n)).Distinct())
                    {
                        var default_line = new TextBlock() { Text = name, FontStyle = FontStyles.Italic, Foreground = Brushes.Gray, Margin = new Thickness(6, 1, 0, 1) };
                        nested.Children.Add(default_line);
                        default_field_lines.Add(Tuple.Create(new DefaultField() { belongs_to_parser_id = item.id, name = name }, (FrameworkElement)default_line));
                    }
                    if (parser_fields.Count > 0) nested.Children.Add(CreateListView(parser_fields.Cast<Item>().ToList()));
                }
                row.Children.Add(nested);
            }
            return row;
        }

        private static string GetKindText(Item item)
        {
            var name = item.GetType().Name;
            foreach (var prefix in new[] { "Source", "Action", "Field" })
            {
                if (name.StartsWith(prefix) && name.Length > prefix.Length)
                {
                    return name.Substring(prefix.Length);
                }
            }
            return name;
        }

        #endregion

        #region Selection

        private void ListView_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // nested lists' events bubble through their parent list
            if (is_rebuilding || e.OriginalSource != sender)
            {
                return;
            }
            e.Handled = true;
            if ((e.AddedItems.Count > 0) && (Keyboard.Modifiers & ModifierKeys.Control) == 0)
            {
                ClearSelectionsFromListViews(sender as ListView);
            }
            if (e.AddedItems.Count > 0 && main_window != null)
            {
                main_window.left_panel.control_flow_arrows.ClearSelectedArrow();
            }
            SelectionChanged?.Invoke(this, GetCurrentlySelectedItemsAcrossLists2());
        }

        private void ListView_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            var element = e.OriginalSource as DependencyObject;
            while (element != null && !(element is ListViewItem))
            {
                element = VisualTreeHelper.GetParent(element);
            }
            if (element is ListViewItem container && container.DataContext is Item item && main_window != null)
            {
                e.Handled = true;
                main_window.tab_manager.ShowTabEditItem(item);
            }
        }

        public List<Item> GetCurrentlySelectedItemsInCurrentGroup()
        {
            return GetCurrentlySelectedItemsAcrossLists2().Select(t => t.Item2).ToList();
        }

        public List<Tuple<ListView, Item>> GetCurrentlySelectedItemsAcrossLists2()
        {
            return list_views.SelectMany(lv => lv.SelectedItems.OfType<Item>().Select(i => Tuple.Create(lv, i))).ToList();
        }

        public void ClearSelectionsFromListViews(ListView except_this_list_view)
        {
            var was_rebuilding = is_rebuilding;
            is_rebuilding = true;
            foreach (var list_view in list_views.Where(lv => lv != except_this_list_view))
            {
                list_view.UnselectAll();
            }
            is_rebuilding = was_rebuilding;
            if (!is_rebuilding)
            {
                SelectionChanged?.Invoke(this, GetCurrentlySelectedItemsAcrossLists2());
            }
        }

        /// <summary>
        /// A source takes its filters along, a parser its fields.
        /// </summary>
        public void MoveItemsToAnotherGroup(List<Item> items, int group_number)
        {
            foreach (var item in items)
            {
                item.group_number = group_number;
                foreach (var filter in ItemsStore.filters.Where(f => item is Source && f.filters_email_from_the_email_source_id == item.id))
                {
                    filter.group_number = group_number;
                }
                foreach (var field in ItemsStore.fields.Where(f => item is Parser && f.belongs_to_the_parser_id == item.id))
                {
                    field.group_number = group_number;
                }
            }
        }

        #endregion

        #region Positions for the arrows (in the coordinates of the element given, or of the arrows panel)

        internal bool IsItemShown(int id)
        {
            return line_by_item_id.ContainsKey(id) && line_by_item_id[id].IsVisible;
        }

        internal bool IsDefaultFieldShown(DefaultField default_field)
        {
            return FindDefaultFieldLine(default_field) != null;
        }

        public Point GetPositionOfItem(int id, Visual relative_to, ItemAttachPointType attach_point)
        {
            return GetAttachPoint(line_by_item_id[id], relative_to, attach_point);
        }

        public Point GetPositionOfDefaultField(DefaultField default_field, Visual relative_to, ItemAttachPointType attach_point)
        {
            return GetAttachPoint(FindDefaultFieldLine(default_field), relative_to, attach_point);
        }

        private FrameworkElement FindDefaultFieldLine(DefaultField default_field)
        {
            return default_field_lines.Where(t => t.Item1.belongs_to_parser_id == default_field.belongs_to_parser_id && t.Item1.name == default_field.name && t.Item2.IsVisible)
                .Select(t => t.Item2).FirstOrDefault();
        }

        /// <summary>
        /// An arrow leaves an item a little below its middle and enters it a little above.
        /// </summary>
        private static Point GetAttachPoint(FrameworkElement line, Visual relative_to, ItemAttachPointType attach_point)
        {
            var y = line.ActualHeight * (attach_point == ItemAttachPointType.LeftTop ? 0.35 : 0.65);
            return line.TranslatePoint(new Point(0, y), relative_to as UIElement);
        }

        /// <summary>
        /// Ids of the shown items whose line is at most max_distance from y (in the arrows panel),
        /// nearest first.
        /// </summary>
        public List<int> GetItemIdsSortedByDistanceToPosition(double y, double max_distance)
        {
            return SortByDistance(line_by_item_id.Where(p => p.Value.IsVisible).Select(p => Tuple.Create(p.Key, p.Value)), y, max_distance);
        }

        public List<DefaultField> GetDefaultFieldsByDistanceToPosition(double y, double max_distance)
        {
            return SortByDistance(default_field_lines.Where(t => t.Item2.IsVisible), y, max_distance);
        }

        private List<T> SortByDistance<T>(IEnumerable<Tuple<T, FrameworkElement>> lines, double y, double max_distance)
        {
            var arrows_panel = main_window.left_panel.control_flow_arrows;
            return lines.Select(t =>
            {
                var top = t.Item2.TranslatePoint(new Point(0, 0), arrows_panel).Y;
                var bottom = top + t.Item2.ActualHeight;
                var distance = y < top ? top - y : (y > bottom ? y - bottom : 0);
                return new { value = t.Item1, distance, to_middle = Math.Abs(y - (top + bottom) / 2) };
            })
            .Where(d => d.distance <= max_distance)
            .OrderBy(d => d.distance).ThenBy(d => d.to_middle)
            .Select(d => d.value).ToList();
        }

        #endregion

        private void UserControl_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // the lists' own scroll viewers would swallow the wheel: the panel around scrolls instead
            DependencyObject parent = VisualTreeHelper.GetParent(this);
            while (parent != null && !(parent is ScrollViewer))
            {
                parent = VisualTreeHelper.GetParent(parent);
            }
            if (parent is ScrollViewer scroll_viewer)
            {
                scroll_viewer.ScrollToVerticalOffset(scroll_viewer.VerticalOffset - e.Delta / 3.0);
                e.Handled = true;
            }
        }
    }

    /// <summary>
    /// Row template of the item lists: asks the ItemsList around it for the row's content.
    /// </summary>
    public class ItemsListRow : ContentControl
    {
        public ItemsListRow()
        {
            // built as soon as the row gets its item, so a rebuild's layout pass includes the nested lists
            DataContextChanged += (s, e) =>
            {
                if (ItemsList.instance != null && DataContext is Item item)
                {
                    Content = ItemsList.instance.CreateRowContent(item);
                }
            };
        }
    }
}
