/*
 * Backs a WPF control for editing an ordered list of name/value pairs shown in a DataGrid. The
 * Add, Up, Down and Delete buttons change the bound ItemsSource collection in place. Reorders,
 * deletions and text edits start a one-second DispatcherTimer whose tick sends the control's
 * DataContext item to the backend through ItemsStore. Selection changes decide which buttons are
 * enabled. ShowInsertFieldPlaceHolderButton switches between two value text boxes by setting their
 * visibility properties to opposite values.
 */
using EmailParserFrontendApp.ApiClient.Model;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Threading;

using Alias_Model_Item = EmailParserFrontendApp.ApiClient.Model.Item;

namespace EmailParserFrontendApp.Tabs
{
    public partial class NameValueTableControl : UserControl
    {
        /// <summary>
        /// The timer starts disabled and is started by text edits in the grid and by the Up, Down
        /// and Delete buttons.
        /// </summary>
        public NameValueTableControl()
        {
            InitializeComponent();

            timer_update_list_in_backend.IsEnabled = false;
            // The backend update runs about one second after the timer is started, not right at
            // the edit.
            timer_update_list_in_backend.Interval = TimeSpan.FromMilliseconds(1000);//milliseconds
            timer_update_list_in_backend.Tick += Timer_update_list_in_backend_Tick;
        }

        /// <summary>
        /// The only requirement is that we get input and output values
        /// that can be taken as ObservableCollection<NameValueTuple>.
        /// </summary>
        public static readonly DependencyProperty ItemsSourceProperty
            = DependencyProperty.Register(
                name: A.R.jr(15034),
                propertyType: typeof(System.Collections.ObjectModel.ObservableCollection<NameValueTuple>),
                ownerType: typeof(NameValueTableControl),
                typeMetadata: new UIPropertyMetadata(new ObservableCollection<NameValueTuple>()));

        /// <summary>
        /// Until a collection is bound, the getter returns the default from the property metadata.
        /// That is one collection object that WPF hands to every instance which leaves ItemsSource
        /// unset.
        /// </summary>
        public ObservableCollection<NameValueTuple> ItemsSource
        {
            get
            {
                // The as cast gives null for a value of any other type, and each button handler
                // checks for that null.
                return this.GetValue(ItemsSourceProperty) as ObservableCollection<NameValueTuple>;
            }
            set
            {
                this.SetValue(ItemsSourceProperty, value);
            }
        }

        /// <summary>
        /// Can be used for display purposes.
        /// </summary>
        public static readonly DependencyProperty NameOfWhatARowIsProperty
            = DependencyProperty.Register(
                name: A.R.jr(15057),
                propertyType: typeof(string),
                ownerType: typeof(NameValueTableControl),
                typeMetadata: new UIPropertyMetadata(""));

        public string NameOfWhatARowIs
        {
            get
            {
                return this.GetValue(NameOfWhatARowIsProperty) as string;
            }
            set
            {
                this.SetValue(NameOfWhatARowIsProperty, value);
            }
        }

        /// <summary>
        /// If an if-row of a table has this enabled, we show a text-box with a 
        /// placeholder button for more comfortable value editing. This button must 
        /// only be clickable for an if-row, so this property is about it.
        /// </summary>
        public static readonly DependencyProperty TextBoxWithPlaceHolderButtonVisibilityProperty
            = DependencyProperty.Register(
                name: A.R.jr(15090),
                propertyType: typeof(Visibility),
                ownerType: typeof(NameValueTableControl),
                typeMetadata: new UIPropertyMetadata(defaultValue: Visibility.Visible));

        /// <summary>
        /// Defaults to Collapsed to pair with the Visible default of the placeholder property, so
        /// only one of the two value text boxes shows at start.
        /// </summary>
        public static readonly DependencyProperty NormalValueTextBoxVisibilityProperty
            = DependencyProperty.Register(
                name: A.R.jr(15167),
                propertyType: typeof(Visibility),
                ownerType: typeof(NameValueTableControl),
                typeMetadata: new UIPropertyMetadata(defaultValue: Visibility.Collapsed));

        /// <summary>
        /// The getter reads only the placeholder visibility, while the setter always writes both
        /// properties as opposites. For example, setting false makes the placeholder box Collapsed
        /// and the normal box Visible, and the getter then returns false.
        /// </summary>
        public bool ShowInsertFieldPlaceHolderButton
        {
            get
            {
                if ((Visibility)GetValue(TextBoxWithPlaceHolderButtonVisibilityProperty) == Visibility.Visible)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            set
            {
                if (value == true)
                {
                    SetValue(TextBoxWithPlaceHolderButtonVisibilityProperty, Visibility.Visible);
                    SetValue(NormalValueTextBoxVisibilityProperty, Visibility.Collapsed);
                }
                else 
                {
                    SetValue(TextBoxWithPlaceHolderButtonVisibilityProperty, Visibility.Collapsed);
                    SetValue(NormalValueTextBoxVisibilityProperty, Visibility.Visible);
                }
                
            }
        }

        private DispatcherTimer timer_update_list_in_backend = new DispatcherTimer();

        private void Timer_update_list_in_backend_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopping first makes each Start of the timer lead to a single backend update
                // rather than one every second. A failed update is not retried until another edit
                // starts the timer again.
                timer_update_list_in_backend.Stop();

                // Nothing is sent when the DataContext is not an Item. The catch below swallows
                // errors so a failed update does not escape the tick handler.
                if (this.DataContext is Alias_Model_Item)
                {
                    InternalServices.ItemsStore.ManuallyTriggerItemUpdateInTheBackend(this.DataContext as Alias_Model_Item);
                }
            }
            catch { }
        }

        #region Event_Handlers

        private void hyperlink_more_info_Click(object sender, RoutedEventArgs e)
        {
            // Opens the target held in the string resource through the shell.
            System.Diagnostics.Process.Start(A.R.jr(14732));
        }

        private void button_add_field_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ItemsSource == null || ItemsSource == null)
                {
                    return;
                }

                // The new row has an empty name and value and goes to the end of the list. Adding
                // does not start the timer, so the row reaches the backend only after a text edit,
                // move or delete starts it.
                var item_to_add = new NameValueTuple()
                {
                    name = "",
                    value = ""
                };

                ItemsSource.Add(item: item_to_add);

                datagrid_fields.ScrollIntoView(item: item_to_add);
            }
            catch
            {
                ;
            }
        }

        private void button_up_field_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ItemsSource == null || ItemsSource == null)
                {
                    return;
                }

                var selected_index = datagrid_fields.SelectedIndex;

                // An index of 0 (first row) or -1 (no selection) moves nothing. For example, with
                // index 2 the item is removed and re-inserted at 1, and the selection follows it
                // to 1.
                if (selected_index > 0)
                {
                    var item_to_move = ItemsSource[index: selected_index];
                    ItemsSource.RemoveAt(index: selected_index);
                    ItemsSource.Insert(index: selected_index - 1, item: item_to_move);
                    // The selection is set again because removing the item from the collection
                    // clears the grid's selection of it.
                    datagrid_fields.SelectedIndex = selected_index - 1;
                    timer_update_list_in_backend.Start();
                }
            }
            catch
            {
                ;
            }
        }

        private void button_down_field_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ItemsSource == null || ItemsSource == null)
                {
                    return;
                }

                var selected_index = datagrid_fields.SelectedIndex;

                // The bound is taken from the grid's row count. With 3 rows and index 2, 3 < 3 is
                // false and nothing moves. With index 1, the item goes to index 2.
                if (selected_index + 1 < datagrid_fields.Items.Count)
                {
                    var item_to_move = ItemsSource[index: selected_index];
                    ItemsSource.RemoveAt(index: selected_index);
                    ItemsSource.Insert(index: selected_index + 1, item: item_to_move);
                    datagrid_fields.SelectedIndex = selected_index + 1;
                    timer_update_list_in_backend.Start();
                }
            }
            catch
            {
                ;
            }
        }

        private void button_delete_field_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (ItemsSource == null || ItemsSource == null)
                {
                    return;
                }

                // The selected items are copied first because removing items from ItemsSource
                // changes SelectedItems, which is being enumerated.
                var selected_items = new List<NameValueTuple>();

                foreach (NameValueTuple ni in datagrid_fields.SelectedItems)
                {
                    selected_items.Add(item: ni);
                }

                foreach (var selected_item in selected_items)
                {
                    var v = ItemsSource.Remove(item: selected_item);
                }
                // The timer is started even when nothing was removed. In that case the tick just
                // resends the unchanged item.
                timer_update_list_in_backend.Start();
            }
            catch
            {
                ;
            }
        }

        private void datagrid_fields_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Up and Down need exactly one selected row because they work on the single
            // SelectedIndex. Delete works on any non-empty selection.
            if (datagrid_fields.SelectedItems.Count == 0)
            {
                button_delete_field.IsEnabled = false;
                button_up_field.IsEnabled = false;
                button_down_field.IsEnabled = false;
            }
            else if (datagrid_fields.SelectedItems.Count == 1)
            {
                button_delete_field.IsEnabled = true;
                button_up_field.IsEnabled = true;
                button_down_field.IsEnabled = true;
            }
            else
            {
                button_delete_field.IsEnabled = true;
                button_up_field.IsEnabled = false;
                button_down_field.IsEnabled = false;
            }
        }


        private void TextBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any text change in the grid's text boxes starts the timer, so typing is sent to the
            // backend after the one-second interval.
            timer_update_list_in_backend.Start();
        }
        #endregion
    }
}
