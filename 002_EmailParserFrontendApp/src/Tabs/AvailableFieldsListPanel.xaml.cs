using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace EmailParserFrontendApp.Tabs
{
    /// <summary>
    /// Interaction logic for AvailableFieldsListPanel.xaml
    /// </summary>
    
    public partial class AvailableFieldsListPanel : System.Windows.Controls.UserControl
    {
        public delegate void SelectedFieldCallbackType(string field_name);
        /// <summary>
        /// While this is null, picks and manual entries are ignored.
        /// </summary>
        public SelectedFieldCallbackType selected_field_callback = null;

        public AvailableFieldsListPanel()
        {
            InitializeComponent();
        }

        // This class exists to enable the use of PropertyGroupDescription with a verbose, human-readable property name for the Field Group. 
        private class AvailableFieldListItem
        {
            public String field_name { get; set; } = "";
            public int parent_ep_item_id { get; set; } = -1; 
            public String parent_ep_item_name { get; set; } = "";

            public AvailableFieldListItem()
            {

            }
        }

        private void listview_available_fields_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Deselection alone adds nothing and fires no callback. Clicking the already-selected
            // field again doesn't raise SelectionChanged either.
            if( e.AddedItems.Count > 0 ) { 
                if(this.selected_field_callback != null)
                {
                    this.selected_field_callback((e.AddedItems[0] as AvailableFieldListItem).field_name);
                }
            }
        }

        private void button_manual_field_input_Click(object sender, RoutedEventArgs e)
        {
            // Trigger the 'field is selected' callback with the contents of the manual-input text box
            if (this.texbox_manual_field_input.Text.Length > 0)
            {
                if (this.selected_field_callback != null)
                {
                    this.selected_field_callback(this.texbox_manual_field_input.Text);
                }
            }
        }

        private void what_is_field_placeholder_Click(object sender, RoutedEventArgs e)
        {
            Process psi = Process.Start("https://land.ralritor.com/content/email-parser-fields#availablefields");
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // If the new context isn't valid, just return.
            if(this.DataContext == null || !(this.DataContext is ApiClient.Model.Actions.Action))
            {
                // The list and message visibility from the previous context are left as they were.
                return;
            }

            try
            {
                var action_context = this.DataContext as ApiClient.Model.Actions.Action;

                // Get a list of available fields from the API
                ObservableCollection<ApiClient.Model.FieldNameList> fields = ApiClient.Proxy.client.GetFieldNamesGeneratedByPreviousItems( Math.Abs(action_context.apply_to_output_from_id) );

                // Reset listview
                this.listview_available_fields.ItemsSource = null;

                var available_field_list = new ObservableCollection<AvailableFieldListItem>();
                foreach (var item in fields)
                {
                    // Blank and whitespace-only names are skipped, but duplicates are kept. A null
                    // name throws here and ends in the catch below.
                    foreach (var field in item.field_list.Where(name => name.Trim().Length > 0) )
                    {
                        available_field_list.Add(new AvailableFieldListItem()
                        {
                            field_name = field,
                            parent_ep_item_id = item.item_id,
                            // The backend sends the item's name; the id stands in when it is blank.
                            parent_ep_item_name = String.IsNullOrWhiteSpace(item.item_name) ? item.item_id.ToString() : item.item_name
                        });
                    }
                }

                // Bind the collection of field names to the list view
                this.listview_available_fields.ItemsSource = available_field_list;


                // Set up the grouping for the field names, so that we can show the user what components created these fields: 
                var view = (CollectionView) CollectionViewSource.GetDefaultView(listview_available_fields.ItemsSource);

                // Groups by the name of the item that produces the fields. The header binds the
                // group's Name, so fields from the parser "Invoices" appear under "Invoices".
                var groupDescription = new PropertyGroupDescription("parent_ep_item_name");
                // The collection is new on every context change, so its default view is new too
                // and group descriptions don't pile up.
                view.GroupDescriptions.Add(groupDescription);

                // Determine if anything is in the collection:
                if(this.listview_available_fields.Items.Count == 0)
                {
                    // All four row-0 elements share one grid cell, so exactly one of them is made
                    // visible.
                    this.listview_available_fields.Visibility = Visibility.Collapsed;
                    this.textblock_select_a_run_condition.Visibility = Visibility.Collapsed;
                    this.textblock_action_is_detached.Visibility = Visibility.Collapsed;
                    this.textblock_there_are_no_available_fields.Visibility = Visibility.Visible;
                }
                else
                {
                    this.listview_available_fields.Visibility = Visibility.Visible;
                    this.textblock_select_a_run_condition.Visibility = Visibility.Collapsed;
                    this.textblock_there_are_no_available_fields.Visibility = Visibility.Collapsed;
                    this.textblock_action_is_detached.Visibility = Visibility.Collapsed;
                }
            }
            catch
            {
                // If anything goes wrong, we can just not show the available fields control, and let the user use the manual-entry control to specify the field that they wish to operate on
            }
        }
         
        private void ListViewScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            // This is needed to give the nested ScrollViewers a chance at processing the event first
            var list_scroll = (ScrollViewer)sender;
            // Delta is positive when the wheel turns away from the user, so subtracting scrolls
            // up. One notch (Delta 120) moves the offset by 120.
            list_scroll.ScrollToVerticalOffset(list_scroll.VerticalOffset - e.Delta);
            // Handling the preview event keeps the ListView's own scroller from also acting on the
            // same wheel turn.
            e.Handled = true;
        }

        private void texbox_manual_field_input_KeyDown(object sender, KeyEventArgs e)
        {
            // Trigger the 'field is selected' callback with the contents of the manual-input text box
            if (e.Key == Key.Return)
            {
                // The text is passed untrimmed. Only an empty box is ignored.
                if (this.texbox_manual_field_input.Text.Length > 0)
                {
                    if (this.selected_field_callback != null)
                    {
                        this.selected_field_callback(this.texbox_manual_field_input.Text);
                    }
                }
            }
        }
    }
}
