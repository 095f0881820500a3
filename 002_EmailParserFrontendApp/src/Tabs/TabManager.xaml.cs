using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Actions;
using EmailParserFrontendApp.ApiClient.Model.Fields;
using EmailParserFrontendApp.ApiClient.Model.Filters;
using EmailParserFrontendApp.ApiClient.Model.Parsers;
using EmailParserFrontendApp.ApiClient.Model.Sources;
using EmailParserFrontendApp.InternalServices;
using EmailParserFrontendApp.Tabs.Actions;
using EmailParserFrontendApp.Tabs.Fields;
using EmailParserFrontendApp.Tabs.Parsers.ParserOverviewDialog;
using EmailParserFrontendApp.Tabs.Sources;
using EmailParserFrontendApp.Tabs.Sources.Filters;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace EmailParserFrontendApp.Tabs
{
    /// <summary>
    /// The output tab (always first), one editor tab per item being edited and one tab per source
    /// whose emails are shown. The editor is the one the item's type has; items of other types open
    /// nothing.
    /// </summary>
    public partial class TabManager : UserControl
    {
        public TabManager()
        {
            InitializeComponent();
            Loaded += (s, e) =>
            {
                ItemsStore.SourcesFiltersParsersFieldsOrActionsListHaveChanged -= ItemsStore_ListHaveChanged;
                ItemsStore.SourcesFiltersParsersFieldsOrActionsListHaveChanged += ItemsStore_ListHaveChanged;
            };
        }

        private IEnumerable<TabItem> EditorTabs
        {
            get { return tab_control.Items.OfType<TabItem>().Where(t => t != tab_output).ToList(); }
        }

        public void CloseAllTabs()
        {
            foreach (var tab in EditorTabs)
            {
                CloseTab(tab);
            }
        }

        public void ChangeUIState(MainWindow.UIState ui_state)
        {
            foreach (var tab in EditorTabs)
            {
                (tab.Content as UIElement).IsEnabled = ui_state == MainWindow.UIState.Loaded;
            }
        }

        /// <summary>
        /// Shows the source's emails (PanelEmailViewer) in a tab of their own.
        /// </summary>
        public void ShowTabEditSource(Source source)
        {
            ShowTab(source, new PanelEmailViewer(), "Emails: ");
        }

        /// <summary>
        /// Opens the item's editor; a parser shows its overview window.
        /// </summary>
        public void ShowTabEditItem(Item item)
        {
            if (item is Parser)
            {
                new DialogParserOverview(item as Parser) { Owner = Window.GetWindow(this) }.Show();
                return;
            }
            ShowTab(item, CreateEditor(item), "");
        }

        private void ShowTab(Item item, FrameworkElement editor, string header_prefix)
        {
            var open_tab = EditorTabs.FirstOrDefault(t => ((t.Content as FrameworkElement).DataContext as Item)?.id == item.id && (t.Content is PanelEmailViewer) == (editor is PanelEmailViewer));
            if (open_tab != null)
            {
                tab_control.SelectedItem = open_tab;
                return;
            }

            if (editor == null)
            {
                return;
            }
            editor.DataContext = item;

            var header_text = new TextBlock() { Text = header_prefix + ItemsStore.GetItemName(item), Tag = header_prefix, VerticalAlignment = VerticalAlignment.Center };
            var button_close = new Button() { Content = "x", ToolTip = "Close", Margin = new Thickness(6, 0, 0, 0), Padding = new Thickness(4, 0, 4, 0) };
            var header = new StackPanel() { Orientation = Orientation.Horizontal };
            header.Children.Add(header_text);
            header.Children.Add(button_close);

            var tab = new TabItem() { Header = header, Content = editor };
            button_close.Click += (s, e) => CloseTab(tab);
            tab_control.Items.Add(tab);
            tab_control.SelectedItem = tab;
        }

        /// <summary>
        /// The editor the files hold for the item's type: a whole panel for fields and filters, a
        /// sub panel (in a scroll viewer) for the sources and actions that have one.
        /// </summary>
        private FrameworkElement CreateEditor(Item item)
        {
            if (item is Field) return new PanelField();
            if (item is Filter) return new PanelFilter();

            EpItemSubPanel sub_panel = null;
            if (item is SourceExchange) sub_panel = new ConfigSourceExchange();
            else if (item is SourceGmail) sub_panel = new ConfigSourceGmail();
            else if (item is SourceOffice365) sub_panel = new ConfigSourceOffice365();
            else if (item is SourceWebAppMailbox) sub_panel = new ConfigSourceHub();
            else if (item is ActionMoveEmail) sub_panel = new ActionMoveEmailPanel();
            else if (item is ActionInsertToGoogleSheet) sub_panel = new ActionGoogleSheetTab();
            else if (item is ActionAwsLambda) sub_panel = new ActionAwsLambdaTab();

            if (sub_panel == null)
            {
                return null;
            }
            return new ScrollViewer() { Content = sub_panel, VerticalScrollBarVisibility = ScrollBarVisibility.Auto, Padding = new Thickness(5) };
        }

        private void CloseTab(TabItem tab)
        {
            try
            {
                var editor = tab.Content is ScrollViewer viewer ? viewer.Content : tab.Content;
                if (editor is EpItemPanel panel) panel.Closing();
                if (editor is EpItemSubPanel sub_panel) sub_panel.Closing();
                if (editor is PanelEmailViewer viewer_panel) viewer_panel.Closing();
            }
            catch (Exception ex)
            {
                output_panel.ShowDebugMessageFromClient(ex.Message);
            }
            tab_control.Items.Remove(tab);
        }

        /// <summary>
        /// Keeps the editor tabs on the store's objects: a deleted item's tab closes, an item the
        /// backend replaced is given to its editor, and headers follow renames.
        /// </summary>
        private void ItemsStore_ListHaveChanged(object sender, List<(object source, EventArgs args)> changes)
        {
            foreach (var tab in EditorTabs)
            {
                var editor = tab.Content as FrameworkElement;
                var item = editor.DataContext as Item;
                if (item == null || !ItemsStore.dict_item_by_id.ContainsKey(item.id))
                {
                    CloseTab(tab);
                    continue;
                }
                var current = ItemsStore.dict_item_by_id[item.id];
                if (current != item)
                {
                    editor.DataContext = current;
                }
                var header_text = (tab.Header as StackPanel).Children[0] as TextBlock;
                header_text.Text = header_text.Tag + ItemsStore.GetItemName(current);
            }
        }
    }
}
