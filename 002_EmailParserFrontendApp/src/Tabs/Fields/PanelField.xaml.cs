/*
 * Backs a WPF panel that edits one parsing field of a parser and lets the user switch that field
 * between its subtypes. When the DataContext becomes a Field, the panel puts the new object in the
 * place of the old one in ItemsStore.fields, watches the global field list and the field named in
 * get_field_from, adjusts the test-area layout for the subtype and loads a matching configuration
 * sub-panel. Choosing another type in the type combobox either reuses an instance kept in
 * field_cache or builds a default one that copies the shared settings, then swaps it into the
 * store and the DataContext. Two DispatcherTimers debounce rebuilds of the source combobox, which
 * lists fixed email parts plus the other named fields of the same parser. Closing detaches from
 * the field list and closes the child panels.
 */
using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Fields;
using EmailParserFrontendApp.ApiClient.Model.Filters;
using EmailParserFrontendApp.ApiClient.Model.Parsers;
using EmailParserFrontendApp.ApiClient.Model.Sources;
using EmailParserFrontendApp.InternalServices;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace EmailParserFrontendApp.Tabs.Fields
{
    /// <summary>
    /// Interaction logic for PanelField.xaml
    /// </summary>
    public partial class PanelField : EpItemPanel
    {
        #region private properties

        /// <summary>
        /// Set after the first subscription to ItemsStore.fields.CollectionChanged, because the
        /// DataContext handler runs again on every field switch and would otherwise attach
        /// Fields_CollectionChanged once per switch.
        /// </summary>
        private bool already_subscribed_to_field_list_changes;

        /// <summary>
        /// The Field whose name equals the displayed field's get_field_from. The panel listens to
        /// its PropertyChanged so that a rename can be carried over. It stays null when
        /// get_field_from names an email part that no field is called.
        /// </summary>
        private Field input_field;
        /// <summary>
        /// Earlier DataContext objects of other subtypes, kept so that switching back to a type
        /// brings back the values entered for it. Lookups match the exact runtime type and take the
        /// first hit.
        /// </summary>
        private List<Field> field_cache = new List<Field>();
        /// <summary>
        /// Delays the source-combobox rebuild until the field list has been quiet for one second,
        /// since several collection changes can arrive in a row.
        /// </summary>
        private DispatcherTimer dispatcher_timer_fields_collection_changed_debouncing = new DispatcherTimer();
        /// <summary>
        /// Delays the reaction to a rename of the source field. No Interval is set for this timer
        /// here, so it keeps DispatcherTimer's default.
        /// </summary>
        private DispatcherTimer dispatcher_timer_source_field_name_changed_debouncing = new DispatcherTimer();

        #endregion private properties

        #region constructors and destructors

        /// <summary>
        /// Sets up both debounce timers and leaves them disabled. They only run once a handler
        /// calls Start, and each Tick handler stops its own timer, so every burst of changes leads
        /// to one refresh.
        /// </summary>
        public PanelField()
        {
            this.InitializeComponent();

            this.dispatcher_timer_fields_collection_changed_debouncing.Interval = TimeSpan.FromMilliseconds(1000);
            this.dispatcher_timer_fields_collection_changed_debouncing.Tick += new EventHandler(Dispatcher_timer_fields_collection_changed_debouncing_Tick);
            this.dispatcher_timer_fields_collection_changed_debouncing.IsEnabled = false;
            this.dispatcher_timer_source_field_name_changed_debouncing.Tick += new EventHandler(Dispatcher_timer_source_field_name_changed_debouncing_Tick);
            this.dispatcher_timer_source_field_name_changed_debouncing.IsEnabled = false;
        }

        #endregion constructors and destructors

        #region event handlers

        /// <summary>
        /// Central setup for a newly assigned field. It runs both for the first binding and when
        /// combobox_text_capture_method_SelectionChanged assigns a replacement object. Any
        /// exception leaves the panel as far as it got, because the catch below swallows it.
        /// </summary>
        private void EpItemPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            try
            {
                // A null or non-Field DataContext ends the handler before any store change,
                // subscription or layout change is made.
                if (!(e.NewValue is Field))
                {
                    return;
                }

                var field = this.DataContext as Field;
                Parser parent_parser =
                    ItemsStore.parsers.FirstOrDefault(ep => ep.id == field.belongs_to_the_parser_id);

                //update the old field in the store if this field panel was instead another field.
                //This can be the case when the user has changed the processing component type in the middle of testing it.
                if (e.OldValue != null && e.OldValue is Field)
                {
                    // IndexOf compares by reference, so only the exact old object is replaced. If
                    // the type-switch code has already swapped it, nothing is found and the store
                    // is left alone.
                    int index = ItemsStore.fields.IndexOf(e.OldValue as Field);
                    if (index != -1)
                    {
                        ItemsStore.fields[index] = e.NewValue as Field;
                    }
                }

                // The subscription is added once per panel, not once per field, because
                // Fields_CollectionChanged reads the current DataContext itself.
                if (!already_subscribed_to_field_list_changes)
                {
                    ItemsStore.fields.CollectionChanged += new NotifyCollectionChangedEventHandler(Fields_CollectionChanged);
                    already_subscribed_to_field_list_changes = true;
                }

                //also register to property change of this field to monitor when the source field changes its name
                //because then the combobox with possible source field names needs to be updated.
                if (input_field != null)
                {
                    // Detaches from the previous source field before looking up the new one, so a
                    // field renamed later no longer rewrites this panel's get_field_from.
                    input_field.PropertyChanged -= Get_field_from_field_PropertyChanged;
                }
                // The lookup searches every field in the store, not only those of this parser, and
                // takes the first with a matching name.
                input_field = ItemsStore.fields.FirstOrDefault(f => f.name.Equals(field.get_field_from));
                if (input_field != null)
                {
                    input_field.PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(Get_field_from_field_PropertyChanged);
                }

                //register for property changes of the new fields.
                (this.DataContext as Field).PropertyChanged += new System.ComponentModel.PropertyChangedEventHandler(PanelField_PropertyChanged);

                // Picks the test-area layout from the runtime subtype. Attachment readers get the
                // attachment test area, lose the source combobox and let the name grid span 3
                // columns. FieldEmpty collapses both test areas and the splitter and sizes the
                // test column to its content. The four other handled types share the text layout.
                // An unlisted type leaves the layout unchanged.
                switch (field)
                {
                    case FieldStartsWithContinuesUntil _:
                        this.testing_area_for_text_fields.Visibility = Visibility.Visible;
                        this.testing_area_for_attachments.Visibility = Visibility.Collapsed;
                        this.grid_test_area_header_text_field.Visibility = Visibility.Visible;
                        this.grid_test_area_header_attachment.Visibility = Visibility.Collapsed;
                        this.combobox_capture_field_from.Visibility = Visibility.Visible;
                        this.textblock_capture_text_from.Visibility = Visibility.Visible;
                        this.test_column.Width = new GridLength(3, GridUnitType.Star);
                        this.splitter_main_window.Visibility = Visibility.Visible;
                        this.grid_for_textbox_field_name.SetValue(Grid.ColumnSpanProperty, 1);
                        break;

                    case FieldRegExp _:
                        this.testing_area_for_text_fields.Visibility = Visibility.Visible;
                        this.testing_area_for_attachments.Visibility = Visibility.Collapsed;
                        this.grid_test_area_header_text_field.Visibility = Visibility.Visible;
                        this.grid_test_area_header_attachment.Visibility = Visibility.Collapsed;
                        this.combobox_capture_field_from.Visibility = Visibility.Visible;
                        this.textblock_capture_text_from.Visibility = Visibility.Visible;
                        this.test_column.Width = new GridLength(3, GridUnitType.Star);
                        this.splitter_main_window.Visibility = Visibility.Visible;
                        this.grid_for_textbox_field_name.SetValue(Grid.ColumnSpanProperty, 1);
                        break;

                    case FieldHTMLTag _:
                        this.testing_area_for_text_fields.Visibility = Visibility.Visible;
                        this.testing_area_for_attachments.Visibility = Visibility.Collapsed;
                        this.grid_test_area_header_text_field.Visibility = Visibility.Visible;
                        this.grid_test_area_header_attachment.Visibility = Visibility.Collapsed;
                        this.combobox_capture_field_from.Visibility = Visibility.Visible;
                        this.textblock_capture_text_from.Visibility = Visibility.Visible;
                        this.test_column.Width = new GridLength(3, GridUnitType.Star);
                        this.splitter_main_window.Visibility = Visibility.Visible;
                        this.grid_for_textbox_field_name.SetValue(Grid.ColumnSpanProperty, 1);
                        break;

                    case FieldAttachmentReader _:
                        this.testing_area_for_text_fields.Visibility = Visibility.Collapsed;
                        this.testing_area_for_attachments.Visibility = Visibility.Visible;
                        this.grid_test_area_header_text_field.Visibility = Visibility.Collapsed;
                        this.grid_test_area_header_attachment.Visibility = Visibility.Visible;
                        this.combobox_capture_field_from.Visibility = Visibility.Collapsed;
                        this.textblock_capture_text_from.Visibility = Visibility.Collapsed;
                        this.test_column.Width = new GridLength(3, GridUnitType.Star);
                        this.splitter_main_window.Visibility = Visibility.Visible;
                        this.grid_for_textbox_field_name.SetValue(Grid.ColumnSpanProperty, 3);
                        break;

                    case FieldFilteringAndReplacing _:
                        this.testing_area_for_text_fields.Visibility = Visibility.Visible;
                        this.testing_area_for_attachments.Visibility = Visibility.Collapsed;
                        this.grid_test_area_header_text_field.Visibility = Visibility.Visible;
                        this.grid_test_area_header_attachment.Visibility = Visibility.Collapsed;
                        this.combobox_capture_field_from.Visibility = Visibility.Visible;
                        this.textblock_capture_text_from.Visibility = Visibility.Visible;
                        this.test_column.Width = new GridLength(3, GridUnitType.Star);
                        this.splitter_main_window.Visibility = Visibility.Visible;
                        this.grid_for_textbox_field_name.SetValue(Grid.ColumnSpanProperty, 1);
                        break;

                    case FieldScriptCS _:
                        this.testing_area_for_text_fields.Visibility = Visibility.Visible;
                        this.testing_area_for_attachments.Visibility = Visibility.Collapsed;
                        this.grid_test_area_header_text_field.Visibility = Visibility.Visible;
                        this.grid_test_area_header_attachment.Visibility = Visibility.Collapsed;
                        this.combobox_capture_field_from.Visibility = Visibility.Visible;
                        this.textblock_capture_text_from.Visibility = Visibility.Visible;
                        this.test_column.Width = new GridLength(3, GridUnitType.Star);
                        this.splitter_main_window.Visibility = Visibility.Visible;
                        this.grid_for_textbox_field_name.SetValue(Grid.ColumnSpanProperty, 1);
                        break;

                    case FieldEmpty _:
                        this.testing_area_for_text_fields.Visibility = Visibility.Collapsed;
                        this.testing_area_for_attachments.Visibility = Visibility.Collapsed;
                        this.grid_test_area_header_text_field.Visibility = Visibility.Collapsed;
                        this.grid_test_area_header_attachment.Visibility = Visibility.Collapsed;
                        this.combobox_capture_field_from.Visibility = Visibility.Collapsed;
                        this.textblock_capture_text_from.Visibility = Visibility.Collapsed;
                        this.test_column.Width = GridLength.Auto;
                        this.splitter_main_window.Visibility = Visibility.Collapsed;
                        this.grid_for_textbox_field_name.SetValue(Grid.ColumnSpanProperty, 3);
                        break;
                }

                // Maps each subtype to its configuration editor. FieldEmpty and any other type hit
                // the default branch and return before the combobox is filled, so the editor and
                // hint from the previous state stay on screen.
                switch (this.DataContext)
                {
                    case FieldStartsWithContinuesUntil _:
                        {
                            Type which_panel_should_be_displayed = typeof(ConfigFieldStartsAfterContinuesUntil);
                            CreateAndShowPanelForSelectedType(which_panel_should_be_displayed);
                        }
                        break;

                    case FieldRegExp _:
                        {
                            Type which_panel_should_be_displayed = typeof(ConfigFieldRegularExpressionMatch);
                            CreateAndShowPanelForSelectedType(which_panel_should_be_displayed);
                        }
                        break;

                    case FieldHTMLTag _:
                        {
                            Type which_panel_should_be_displayed = typeof(ConfigFieldHTMLTag);
                            CreateAndShowPanelForSelectedType(which_panel_should_be_displayed);
                        }
                        break;

                    case FieldAttachmentReader _:
                        {
                            Type which_panel_should_be_displayed = typeof(ConfigFieldAttachmentReader);
                            CreateAndShowPanelForSelectedType(which_panel_should_be_displayed);
                        }
                        break;

                    case FieldFilteringAndReplacing _:
                        {
                            Type which_panel_should_be_displayed = typeof(ConfigFieldTextFilteringAndReplacing);
                            CreateAndShowPanelForSelectedType(which_panel_should_be_displayed);
                        }
                        break;

                    case FieldScriptCS _:
                        {
                            Type which_panel_should_be_displayed = typeof(ConfigFieldScriptCS);
                            CreateAndShowPanelForSelectedType(which_panel_should_be_displayed);
                        }
                        break;

                    default:
                        return;
                }

                // Queued on the dispatcher rather than called directly, so the combobox rebuild
                // runs after this handler and the current DataContext change have finished.
                _ = Dispatcher.BeginInvoke(new Action(() =>
                {
                    this.PopulateComboboxGetFieldsFrom();
                }));
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Replaces the editor in field_capture_method_panel_place_holder only when its type
        /// differs from the requested one. For example, going from FieldRegExp to FieldHTMLTag
        /// finds a ScrollViewer holding ConfigFieldRegularExpressionMatch. Because that type
        /// differs from ConfigFieldHTMLTag, the old editor is closed, the placeholder is cleared
        /// and the new editor is added wrapped in a ScrollViewer.
        /// </summary>
        private void CreateAndShowPanelForSelectedType(Type which_panel_should_be_displayed)
        {
            Type currently_displayed_panel = null;
            // An empty placeholder leaves currently_displayed_panel null, which never equals a
            // real type, so the first call always creates an editor.
            if (this.field_capture_method_panel_place_holder.Children.Count > 0)
            {
                if (this.field_capture_method_panel_place_holder.Children[0] is ScrollViewer)
                {
                    // Most editors are added inside a ScrollViewer, so the wrapped content's type
                    // is compared, not the wrapper's.
                    currently_displayed_panel = (this.field_capture_method_panel_place_holder.Children[0] as ScrollViewer).Content.GetType();
                }
                else
                {
                    currently_displayed_panel = this.field_capture_method_panel_place_holder.Children[0].GetType();
                }
            }

            //only replace the editor panel when another type of panel is required.
            if (which_panel_should_be_displayed != currently_displayed_panel)
            {
                // Activator needs a parameterless constructor. The types passed in are the Config
                // editor classes chosen in the DataContext handler.
                var new_panel = Activator.CreateInstance(which_panel_should_be_displayed) as EpItemSubPanel;

                EpItemSubPanel old_panel = this.GetChildOfType<EpItemSubPanel>(this.field_capture_method_panel_place_holder);
                // The outgoing editor gets its Closing call before it is removed, so it can
                // release whatever it holds.
                if (old_panel != null) { old_panel.Closing(); }

                this.field_capture_method_panel_place_holder.Children.Clear();

                // The script editor is added directly, with no ScrollViewer and no margin. Every
                // other editor gets a 3-pixel margin and vertical scrolling when needed.
                if (new_panel is ConfigFieldScriptCS)
                {
                    _ = this.field_capture_method_panel_place_holder.Children.Add(new_panel);
                }
                else
                {
                    new_panel.Margin = new Thickness(3);
                    var scroll_viewer = new ScrollViewer();
                    scroll_viewer.Content = new_panel;
                    scroll_viewer.VerticalScrollBarVisibility = ScrollBarVisibility.Auto;
                    _ = this.field_capture_method_panel_place_holder.Children.Add(scroll_viewer);
                }

                // Once any editor is shown, the hint that asks the user to choose a field type is
                // hidden. Nothing in this class shows it again.
                this.textblock_choose_a_field_type_hint.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only changes to the source field's name matter here. They start the debounce timer
        /// instead of updating at once, so typing a new name letter by letter ends in one update.
        /// </summary>
        private void Get_field_from_field_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName.Equals(nameof(Field.name)))
            {
                this.dispatcher_timer_source_field_name_changed_debouncing.Start();
            }
        }

        /// <summary>
        /// Stops the timer first so the tick fires once per burst. It then writes the source
        /// field's current name into this field's get_field_from, so the reference follows the
        /// rename. For example, a source renamed from "invoice" to "invoice_no" makes this field
        /// read from "invoice_no".
        /// </summary>
        private void Dispatcher_timer_source_field_name_changed_debouncing_Tick(object sender, EventArgs e)
        {
            this.dispatcher_timer_source_field_name_changed_debouncing.Stop();

            if (this.input_field != null)
            {
                (this.DataContext as Field).get_field_from = this.input_field.name;
                // The combobox is rebuilt after get_field_from has been updated, so the selection
                // loop finds the new name among the items.
                this.PopulateComboboxGetFieldsFrom();
            }
        }

        /// <summary>
        /// Runs on any property change of the displayed field, not only get_field_from, and each
        /// time looks up the source field again by name. This handler is attached in the
        /// DataContext handler.
        /// </summary>
        private void PanelField_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            //if the field has been updated and it's a new get_field_from, then register to the new field again for changes to the source field name.

            if (input_field != null)
            {
                // Removing before adding keeps this handler from stacking on the same source field
                // when the lookup finds the same object again.
                input_field.PropertyChanged -= Get_field_from_field_PropertyChanged;
            }
            input_field = ItemsStore.fields.FirstOrDefault(f => f.name.Equals((this.DataContext as Field).get_field_from));
            if (input_field != null)
            {
                input_field.PropertyChanged += Get_field_from_field_PropertyChanged;
            }
        }

        /// <summary>
        /// Reached for every change to the global field list, including changes to other parsers'
        /// fields, since the filtering by parser happens later in PopulateComboboxGetFieldsFrom.
        /// </summary>
        private void Fields_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            //if the source of the notification is that a field was added (or removed), then update the list of possible fields to get data from.
            //The update is done with a delay because the new collection could be one of many modifications in quick succession, and waiting with the update
            //until the changes are stopped for a moment is more performant.

            //Only do the refresh if it's NOT a "Replace" action (has two memebers) that tries to replace this field with itself
            //so do the refresh if it's not a replace or if did not replace the current field.
            if (e.Action != NotifyCollectionChangedAction.Replace || e.NewItems.Count <= 0 || e.OldItems.Count <= 0 || !(e.NewItems[0] is Field)
                || !(this.DataContext is Field) || (e.NewItems[0] as Field).id != (this.DataContext as Field).id)
            {
                // For example, when the type-switch code writes a new object with this field's id
                // into the store, the Replace event carries that object as NewItems[0]. The ids
                // match, so the refresh is skipped. An Add, a Remove or a Replace of some other
                // field starts the timer.
                this.dispatcher_timer_fields_collection_changed_debouncing.Start();
            }
        }

        /// <summary>
        /// Stops first so that one burst of list changes leads to exactly one rebuild.
        /// </summary>
        private void Dispatcher_timer_fields_collection_changed_debouncing_Tick(object sender, EventArgs e)
        {
            this.dispatcher_timer_fields_collection_changed_debouncing.Stop();

            this.PopulateComboboxGetFieldsFrom();
        }

        /// <summary>
        /// Rebuilds the grouped item list of the source combobox from the current store and selects
        /// the entry that matches the field's stored get_field_from. It is called after a
        /// DataContext change, after debounced list changes and after a source rename.
        /// </summary>
        private void PopulateComboboxGetFieldsFrom()
        {
            try
            {
                var field = this.DataContext as Field;
                // If no parser has this id, parent_parser is null. The deferred Where below then
                // throws when the foreach enumerates it, and the outer catch leaves the combobox
                // unchanged.
                Parser parent_parser =
                    ItemsStore.parsers.FirstOrDefault(ep => ep.id == field.belongs_to_the_parser_id);

                var list_of_fields_in_this_parser =
                    ItemsStore.fields.Where(f => f.belongs_to_the_parser_id == parent_parser.id);
                // The current source is captured before ItemsSource is replaced, because replacing
                // the item list can change the combobox selection.
                var old_selected_field_name = field.get_field_from;
                var combobox_items = new List<ComboboxGetFieldsFromItem>();

                // These two strings are the group headers. Each item's category holds one of them,
                // and the view below groups the items by that property.
                var text_to_display = "text -> {email part}";
                var field_category = "text -> {other field}";
                // The value stored in get_field_from is the backend's name of the email's standard
                // field, e.g. "#body_text" for "text -> {Email Body}". Other code compares against
                // the same names, so the strings must change together. For a folder source the uid
                // is the path of the email's file.
                combobox_items.Add(new ComboboxGetFieldsFromItem() { displayed_name = "text -> {Email Header}", actual_field_name = "#raw_header", category = text_to_display });
                combobox_items.Add(new ComboboxGetFieldsFromItem() { displayed_name = "text -> {Email Date}", actual_field_name = "#sent_date_time", category = text_to_display });
                combobox_items.Add(new ComboboxGetFieldsFromItem() { displayed_name = "text -> {Email Body}", actual_field_name = "#body_text", category = text_to_display });
                combobox_items.Add(new ComboboxGetFieldsFromItem() { displayed_name = "text -> {Email Body HTML}", actual_field_name = "#body_html", category = text_to_display });
                combobox_items.Add(new ComboboxGetFieldsFromItem() { displayed_name = "text -> {Email Sender}", actual_field_name = "#from", category = text_to_display });
                combobox_items.Add(new ComboboxGetFieldsFromItem() { displayed_name = "text -> {Email Subject}", actual_field_name = "#subject", category = text_to_display });
                combobox_items.Add(new ComboboxGetFieldsFromItem() { displayed_name = "text -> {Email Recipients To}", actual_field_name = "#to", category = text_to_display });
                combobox_items.Add(new ComboboxGetFieldsFromItem() { displayed_name = "text -> {Email Recipients Cc}", actual_field_name = "#cc", category = text_to_display });
                combobox_items.Add(new ComboboxGetFieldsFromItem() { displayed_name = "text -> {Email Recipients Bcc}", actual_field_name = "#bcc", category = text_to_display });
                combobox_items.Add(new ComboboxGetFieldsFromItem() { displayed_name = "text -> {Email To Address}", actual_field_name = "ReceiverEmailAddress", category = text_to_display });
                combobox_items.Add(new ComboboxGetFieldsFromItem() { displayed_name = "text -> {Start Absolute File Path}", actual_field_name = "#uid", category = text_to_display });
                combobox_items.Add(new ComboboxGetFieldsFromItem() { displayed_name = "text -> {Parent Directory Absolute File Path}", actual_field_name = "#parent_directory", category = text_to_display });

                // Only fields of the same parser are offered. For example, with sibling fields
                // "order", "date" and "" while this field is "order", only "date" is added after
                // the fixed email-part entries. Two siblings with the same name produce two
                // identical entries.
                foreach (var f in list_of_fields_in_this_parser)
                {
                    if (f.name.Length > 0) //if its blank, then don't even show it as it can't be chosen.
                    {
                        //show the names of all other fields as possible sources for this field.
                        //But don't show the name of the field itself, as selecting itself as source for itself is an error.
                        if (!(this.DataContext as Field).name.Equals(f.name))
                        {
                            combobox_items.Add(new ComboboxGetFieldsFromItem() { displayed_name = f.name, actual_field_name = f.name, category = field_category });
                        }
                    }
                }

                try
                {
                    // ListCollectionView with a PropertyGroupDescription on "category" lets the
                    // combobox show email parts and other fields under separate headers.
                    var view = new ListCollectionView(combobox_items);
                    view.GroupDescriptions.Add(new PropertyGroupDescription("category"));
                    this.combobox_capture_field_from.ItemsSource = view;

                    //Select the previously selected field by name. if some new fields were added or removed then the index could not be the previous index used 0 or 1.
                    String field_name_to_look_for_in_combobox_items = old_selected_field_name;
                    // Matching on actual_field_name rather than on an index keeps the right entry
                    // selected when fields before it were added or removed. If no item matches,
                    // this loop selects nothing.
                    foreach (ComboboxGetFieldsFromItem combobox_item in this.combobox_capture_field_from.Items)
                    {
                        if (combobox_item.actual_field_name.Equals(field_name_to_look_for_in_combobox_items))
                        {
                            this.combobox_capture_field_from.SelectedItem = combobox_item;
                            break;
                        }
                    }
                }
                catch (Exception)
                {
                }
            }
            catch (Exception)
            {
            }
        }

        //this only runs when the processing component type is changed.
        private void combobox_text_capture_method_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            //only do this if there was a change in the combobox for selection of email field part,
            //AND was there added a new item to the combobox ? (because it can also be a removal and then no new field part has been added for testing)
            if (e.AddedItems.Count == 0 || this.DataContext == null)
            {
                // A selection change that only removed an item, or one made with no DataContext,
                // carries no new type to switch to.
                return;
            }

            // Each item of the type combobox carries its Field subtype in Tag. The cast assumes
            // the items are ComboBoxItem objects.
            var required_field_type = (e.AddedItems[0] as ComboBoxItem).Tag as Type;

            //it is necessary to test for changing field type first, before checking if this field is already in the list to avoid ending up in an endless
            //loop of changing between the same two types of fields (that means the field class has already been changed before to this type.)

            Field field_from_cache_list = field_cache.FirstOrDefault(e1 => e1.GetType() == required_field_type);

            // Selecting the type the field already has does nothing. That matters because
            // assigning a new DataContext below can lead back into this handler with the same
            // type.
            if (this.DataContext.GetType() != required_field_type)
            {
                // The outgoing object is cached by reference, so switching back to its type later
                // returns exactly this instance with its settings.
                if (!field_cache.Exists(f => f == this.DataContext as Field))
                {
                    field_cache.Add(this.DataContext as Field); //DataContext was the previous type before the change of field type happened.
                }

                if (field_from_cache_list == null) //neither exists in the cache list nor in the NEW editor control to switch to.
                {
                    //then create a new one, the user can always press reset again to retore the values.
                    var new_field_with_appropriate_values =
                    this.CreateEmptyFieldOfType(required_field_type);
                    // The name comes from the textbox, so whatever is currently typed there
                    // carries over to the new type.
                    new_field_with_appropriate_values.name = this.textbox_field_name.Text;

                    // The source differs by target type. An HTML tag field turns a "#body_text"
                    // source into "#body_html" and otherwise keeps the "#body_html" default. For
                    // example, a RegExp field reading "#body_text" becomes an HTML field reading
                    // "#body_html", and one reading "#subject" still gets "#body_html". An
                    // attachment reader keeps its "#raw_header" default and copies no test input.
                    // Every other type takes the combobox selection.
                    if (new_field_with_appropriate_values is FieldHTMLTag)
                    {
                        //testing HTML fields need the HTML text as input, not the HTMLTag get_field_from (text).
                        new_field_with_appropriate_values.test_input_text = (this.DataContext as Field).test_input_text;

                        // SelectedValue is read as a string here. A null SelectedValue throws at
                        // Equals.
                        if ((this.combobox_capture_field_from.SelectedValue as string).Equals("#body_text"))
                        {
                            new_field_with_appropriate_values.get_field_from = "#body_html"; //text from the HTML tag in the email body.
                        }
                    }
                    else if (new_field_with_appropriate_values is FieldAttachmentReader)
                    {
                    }
                    else
                    {
                        new_field_with_appropriate_values.get_field_from = this.combobox_capture_field_from.SelectedValue as string;
                        //copy the test input from the old field test to the new field type if it's not a HTML type field.
                        new_field_with_appropriate_values.test_input_text = (this.DataContext as Field).test_input_text;
                    }

                    if (this.DataContext != null && this.DataContext is Field)
                    {
                        Field field = this.DataContext as Field;
                        new_field_with_appropriate_values.group_number = field.group_number;
                        new_field_with_appropriate_values.remove_empty_lines = field.remove_empty_lines;
                        new_field_with_appropriate_values.remove_line_breaks_from_input = field.remove_line_breaks_from_input;
                        new_field_with_appropriate_values.ignore_case = field.ignore_case;
                        new_field_with_appropriate_values.trim_output = field.trim_output;
                        new_field_with_appropriate_values.has_multiple_values = field.has_multiple_values;
                        new_field_with_appropriate_values.convert_html_to_plain_text = field.convert_html_to_plain_text;
                        // Copying id and belongs_to_the_parser_id makes the new object stand for
                        // the same field of the same parser. The store replacement and the id
                        // check in Fields_CollectionChanged both depend on that.
                        new_field_with_appropriate_values.id = field.id;
                        new_field_with_appropriate_values.belongs_to_the_parser_id = field.belongs_to_the_parser_id;
                        new_field_with_appropriate_values.enabled = field.enabled;
                    }

                    //replace the field type with the new type.
                    //needs that the DataContext to change the alone data is first set to the new type in order for databinding to work and change the propertyname "field_to_display"
                    //in the testing area to indicate to it, that it should show the value of the new type, not the old type.
                    this.DataContext = new_field_with_appropriate_values;

                    //Then the source list of fields also needs to be updated to show this one as type updated, so that it will be reset next time with this type.

                    if (this.DataContext != null)
                    {
                        if (this.DataContext is Field)
                        {
                            // DataContext already holds the new object at this point, so IndexOf
                            // finds it only if it is already in the store, for example because the
                            // DataContext handler swapped it in. Otherwise nothing is written
                            // here.
                            int index = ItemsStore.fields.IndexOf(this.DataContext as Field);
                            if (index != -1)
                            {
                                ItemsStore.fields[index] = new_field_with_appropriate_values;
                            }
                        }
                    }
                }
                else
                {
                    // The cached instance keeps its own settings. Only its name, its source and
                    // its group_number are taken over from the current state.
                    Field field_from_cache = field_from_cache_list;
                    field_from_cache.name = this.textbox_field_name.Text;

                    if (field_from_cache is FieldAttachmentReader)
                    {
                        // A cached attachment reader always gets "#raw_header" back, whatever the
                        // source combobox shows.
                        field_from_cache.get_field_from = "#raw_header";
                    }
                    else
                    {
                        field_from_cache.get_field_from = this.combobox_capture_field_from.SelectedValue as string;
                    }

                    if (this.DataContext != null)
                    {
                        if (this.DataContext is Field)
                        {
                            field_from_cache.group_number = (this.DataContext as Field).group_number;

                            // This lookup runs while DataContext still holds the outgoing object,
                            // so the cached instance takes that object's slot in the store.
                            int index = ItemsStore.fields.IndexOf(this.DataContext as Field);
                            if (index != -1)
                            {
                                ItemsStore.fields[index] = field_from_cache;
                            }
                        }
                    }
                    // Assigned after the store has been updated, so the DataContext handler that
                    // follows finds the old object gone from the store and leaves the store
                    // untouched.
                    this.DataContext = field_from_cache;
                }
            }
        }

        /// <summary>
        /// Builds a new instance of the requested subtype with neutral settings: ignore_case on,
        /// the other text-processing flags off and an empty name. The default source is
        /// "#body_text", except "#body_html" for HTML tags and "#raw_header" for attachment
        /// readers. Any type not listed here yields a FieldEmpty.
        /// </summary>
        private Field CreateEmptyFieldOfType(Type type)
        {
            if (type == typeof(FieldStartsWithContinuesUntil))
            {
                return new FieldStartsWithContinuesUntil()
                {
                    remove_empty_lines = false,
                    remove_line_breaks_from_input = false,
                    ignore_case = true,
                    trim_output = false,

                    has_multiple_values = false,
                    convert_html_to_plain_text = false,
                    enabled = true,
                    name = "",
                    get_field_from = "#body_text",
                    start_delimiter_type = FieldStartsWithContinuesUntil.DelimiterType.text,
                    start_delimiter = "",
                    start_line_pos = 1,
                    start_char_pos = 1,
                    end_delimiter_type = FieldStartsWithContinuesUntil.DelimiterType.end_of_line,
                    end_delimiter = "",
                    end_line_pos = 1,
                    end_char_pos = 1,
                };
            }

            // All replace and case-change options start off with empty texts, so a new filtering
            // field passes its input through unchanged apart from the shared flags.
            if (type == typeof(FieldFilteringAndReplacing))
            {
                var new_field = new FieldFilteringAndReplacing();
                new_field.remove_empty_lines = false;
                new_field.remove_line_breaks_from_input = false;
                new_field.ignore_case = true;
                new_field.trim_output = false;

                new_field.has_multiple_values = false;
                new_field.convert_html_to_plain_text = false;
                new_field.name = "";
                new_field.ignore_case = true;
                new_field.get_field_from = "#body_text";

                new_field.remove_blank_lines = false;
                new_field.remove_all_line_breaks = false;

                new_field.replace_the_following_text = false;
                new_field.replace_the_following_text_text = "";
                new_field.replace_the_following_text_text_is_wildcard_expression = false;
                new_field.replace_the_following_text_with_this_text = "";

                new_field.replace_any_of_the_following_characters = false;
                new_field.replace_any_of_the_following_characters_text = "";
                new_field.replace_any_of_the_following_characters_with_this_text = "";

                new_field.uppercase_the_text = false;
                new_field.lowercase_the_text = false;

                return new_field;
            }

            if (type == typeof(FieldRegExp))
            {
                return new FieldRegExp()
                {
                    remove_empty_lines = false,
                    remove_line_breaks_from_input = false,
                    ignore_case = true,
                    trim_output = false,

                    has_multiple_values = false,
                    convert_html_to_plain_text = false,
                    name = "",
                    expression = "",
                    get_field_from = "#body_text"
                };
            }

            // XPath is the default capture method. The tag filters start empty with an empty CSS
            // property collection, and the tag is included in the output.
            if (type == typeof(FieldHTMLTag))
            {
                return new FieldHTMLTag()
                {
                    html_capture_method = ApiClient.Model.HTMLCaptureMethod.XPath,
                    remove_empty_lines = false,
                    remove_line_breaks_from_input = false,
                    ignore_case = true,
                    trim_output = false,

                    has_multiple_values = false,
                    convert_html_to_plain_text = false,
                    name = "",
                    include_tag_in_output = true,
                    tag_type = "",
                    tag_class = "",
                    tag_id = "",
                    css_property_name_values = new System.Collections.ObjectModel.ObservableCollection<NameValueTuple>(),
                    get_field_from = "#body_html",
                };
            }

            if (type == typeof(FieldAttachmentReader))
            {
                return new FieldAttachmentReader()
                {
                    remove_empty_lines = false,
                    remove_line_breaks_from_input = false,
                    ignore_case = true,
                    trim_output = false,

                    has_multiple_values = false,
                    convert_html_to_plain_text = false,
                    name = "",
                    get_field_from = "#raw_header",
                };
            }

            if (type == typeof(FieldScriptCS))
            {
                // A new script field starts with the sample script from the application resources
                // and no referenced assemblies.
                return new FieldScriptCS()
                {
                    remove_empty_lines = false,
                    remove_line_breaks_from_input = false,
                    ignore_case = true,
                    trim_output = false,

                    has_multiple_values = false,
                    convert_html_to_plain_text = false,
                    referenced_assemblies = new System.Collections.ObjectModel.ObservableCollection<string>(),
                    name = "",
                    get_field_from = "#body_text",
                    script = Properties.Resources.SampleScriptFieldCS,
                };
            }

            return new FieldEmpty()
            {
                remove_empty_lines = false,
                remove_line_breaks_from_input = false,
                ignore_case = true,
                trim_output = false,

                has_multiple_values = false,
                convert_html_to_plain_text = false,
                name = "",
                get_field_from = "#body_text",
            };
        }

        /// <summary>
        /// Passes the help address to Process.Start, which on the .NET Framework opens it with the
        /// shell's default handler, usually the browser.
        /// </summary>
        private void hyperlink_email_parsers_more_information_Click(object sender, RoutedEventArgs e)
        {
            System.Diagnostics.Process.Start(@"https://docs.example/email-parsing");
        }

        private void link_combobox_get_fields_from_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The label is read from a TextBlock inside the hyperlink's first
                // InlineUIContainer. Any other structure makes one of the casts return null, and
                // the catch swallows the resulting exception.
                string uri_link_text = (((sender as Hyperlink).Inlines.FirstOrDefault() as InlineUIContainer).Child as TextBlock).Text;
                // The page is chosen by a substring of the label text. A label containing neither
                // marker opens nothing.
                if (uri_link_text.Contains("FieldScripting.cs:"))
                {
                    _ = System.Diagnostics.Process.Start(@"https://code.example/parsing-scripting/field-scripting");
                }
                else if (uri_link_text.Contains("Field-Types.cs:"))
                {
                    _ = System.Diagnostics.Process.Start(@"https://code.example/parsing-scripting/field-types");
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Enables copying only for a non-empty string parameter. In every other case CanExecute
        /// stays false and the event is left unhandled, so routing goes on.
        /// </summary>
        private void CopyCommand_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(e.Parameter as string))
            {
                e.CanExecute = true;
                e.Handled = true;
            }
        }

        private void CopyCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            // Relies on CanExecute having let through only non-empty strings.
            Clipboard.SetText(e.Parameter as string);
        }

        /// <summary>
        /// Finds the email source that feeds this field's parser and opens its edit tab. It shows a
        /// message box when no source can be found, and it does nothing when the DataContext is not
        /// a Field or the parser is missing.
        /// </summary>
        private void hyperlink_processed_email_hint_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (this.DataContext is Field field)
                {
                    var parent_parser = ItemsStore.parsers.FirstOrDefault(ep => ep.id == field.belongs_to_the_parser_id);
                    if (parent_parser == null) { return; }

                    //The source that this parsers is used for can either be from another parser, or from a Source.

                    //if from another parser then this parser is called from the parser below (as a named filter), the below parser will have the
                    //same id as this parsers "applied_to_emails_from_emailsource_id".

                    //If it's from an email source then the parser id is the same as the email source it applies to.

                    Source correct_source = null;
                    foreach (var es in ItemsStore.sources)
                    {
                        // A direct hit means the parser is applied to this source itself, so the
                        // search stops.
                        if (es.id == parent_parser.applied_to_emails_from_emailsource_or_filter_id)
                        {
                            correct_source = es;
                            break;
                        }
                        else
                        {
                            // Otherwise the filters attached to this source are checked, because
                            // the parser may be applied to the output of one of them.
                            foreach (var filt in ItemsStore.filters.Where(x => x.filters_email_from_the_email_source_id == es.id))
                            {
                                // The parser's stored id is compared as an absolute value. For
                                // example, with a stored id of -7, a source with id -7 would match
                                // directly above, and otherwise a filter with id 7 leads to the
                                // source it filters.
                                if (filt.id == Math.Abs(parent_parser.applied_to_emails_from_emailsource_or_filter_id))
                                {
                                    correct_source = es;
                                    break;
                                }
                            }
                        }
                    }

                    // Window.GetWindow returns the hosting window, which is expected to be a
                    // MainWindow with a tab_manager that opens the edit tab for the found source.
                    if (correct_source != null)
                    {
                        (Window.GetWindow(this) as MainWindow).tab_manager.ShowTabEditSource(correct_source);
                    }
                    else
                    {
                        _ = MessageBox.Show("No matching email source found." + Environment.NewLine 
                            + "This could mean that the source or filter that processes the emails for this parser no longer exists. You will need to delete this parser and make a new one.");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        #endregion event handlers

        #region overrides

        /// <summary>
        /// Releases what the panel attached: the field-list subscription, the active editor and
        /// both test areas. The base class's Closing runs first.
        /// </summary>
        public override void Closing()
        {
            try
            {
                base.Closing();
                // The lookup uses First, so it throws when the DataContext is not a Field or no
                // parser matches. The catch then skips all of the cleanup below.
                Parser parent_parser =
                    ItemsStore.parsers.First(ep => ep.id == (this.DataContext as Field).belongs_to_the_parser_id);

                // A freshly created delegate still removes the earlier subscription, because
                // delegates that point to the same target and method compare equal.
                ItemsStore.fields.CollectionChanged -= new NotifyCollectionChangedEventHandler(Fields_CollectionChanged);

                // The active editor is closed here as well, just as when
                // CreateAndShowPanelForSelectedType replaces it.
                EpItemSubPanel sub_panel = this.GetChildOfType<EpItemSubPanel>(this.field_capture_method_panel_place_holder);
                if (sub_panel != null) { sub_panel.Closing(); }

                // Both test areas are closed, whichever one is visible for the current field type.
                this.testing_area_for_attachments.Closing();
                this.testing_area_for_text_fields.Closing();
            }
            catch (Exception)
            {
            }
        }

        #endregion overrides
    }
}
