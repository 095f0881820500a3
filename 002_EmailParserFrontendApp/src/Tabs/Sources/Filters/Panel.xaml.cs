/*
 * Builds the code-behind for a WPF panel that edits one email Filter and shows two read-only
 * summaries of it: a general sentence about which checks the filter applies, and a list of the
 * other filters it is combined with. The constructor subscribes to the item store's change event
 * and Closing unsubscribes it. In between, store changes, a new DataContext and the combination
 * check boxes and combo box all feed the same two builders, BuildGeneralFilterSummary and
 * BuildCombinationFilterSummary. The results are written into private dependency properties that
 * the XAML binds to. Ticking or unticking a sibling filter edits the Filter's
 * ids_of_additional_filters list in place and pushes the change to the backend by hand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;


using EmailParserFrontendApp.ApiClient.Model.Filters;
using System.Collections.ObjectModel;
using System.Collections.Specialized;


namespace EmailParserFrontendApp.Tabs.Sources.Filters
{
    /// <summary>
    /// Interaction logic for Panel.xaml
    /// </summary>
    public partial class PanelFilter : Tabs.EpItemPanel
    {
        /// <summary>
        /// Subscribes to the store's change event, so the store holds a reference to this panel
        /// until Closing removes the handler.
        /// </summary>
        public PanelFilter()
        {
            InitializeComponent();

            InternalServices.ItemsStore.SourcesFiltersParsersFieldsOrActionsListHaveChanged += Handle_CollectionChanged;
        }


        /// <summary>
        /// XAML bindings must use the registered name, which includes the "Property" suffix. This
        /// property holds the text from BuildCombinationFilterSummary and is rewritten every time
        /// the combination settings change.
        /// </summary>
        private static readonly DependencyProperty FilterCombinationSummaryProperty = DependencyProperty.Register(
            "FilterCombinationSummaryProperty", typeof(string), typeof(PanelFilter), new UIPropertyMetadata(""));



        /*
         Below is only used for DataTemplate to bind against.
         Because DataTemplate DataConversions fire before there, is a valid DataContext set,
         we must force a filtered reassignment via DataContextChanged.
        */
        private static readonly DependencyProperty FilterGeneralSummaryProperty = DependencyProperty.Register(
            "FilterGeneralSummaryProperty", typeof(string), typeof(PanelFilter), new UIPropertyMetadata(""));

        /// <summary>
        /// Holds the filters that share the current filter's email source, including the current
        /// filter itself, for the list of combination check boxes.
        /// </summary>
        private static readonly DependencyProperty FilterCombinationListProperty = DependencyProperty.Register(
            "FilterCombinationListProperty", typeof(List<Filter>), typeof(PanelFilter), new UIPropertyMetadata(new List<Filter>()));






        /// <summary>
        /// Refreshes the panel once a Filter is assigned. Anything other than a Filter, including
        /// null, is ignored, because both update methods cast DataContext to Filter.
        /// </summary>
        private void EpItemPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            /*
             Below is only used for DataTemplate to bind against.
             Because DataTemplate DataConversions fire before there, is a valid DataContext set,
             we must force a filtered reassignment via DataContextChanged.
            */
            if (!(DataContext is Filter)) return;

            // Shows a saved combination as switched on.
            var filter = DataContext as Filter;
            // The combination is shown as on when a rule is saved or any ids are saved, so a
            // filter with ids but rule None still appears switched on. Setting IsChecked can raise
            // the Checked or Unchecked handler, and Unchecked resets the rule to None.
            checkbox_filter_combination_enable.IsChecked = filter.additional_filters_condition != Filter.AdditionalFilterCondition.None || (filter.ids_of_additional_filters != null && filter.ids_of_additional_filters.Count > 0);

            // The general summary does not depend on the sibling list, so these two calls could
            // run in either order.
            UpdateGeneralFilterSummaryText();
            UpdateFiltersCombinationListAndSummaryText();
        }

        /// <summary>
        /// Receives a batch of (source, args) pairs gathered by the store and decides which
        /// summaries to rebuild. Any exception, for example from a DataContext that is not a
        /// Filter, is swallowed, so that panel's text stays as it was.
        /// </summary>
        private void Handle_CollectionChanged(object sender, List<(object source, EventArgs args)> accumulated_list_change_events)
        {
            try
            {
                if (DataContext == null) return;

                // filter_list_changes holds changes to filter collections. filter_renames_and_moves
                // holds renames of a filter or moves to another source, which change the combination
                // checkbox labels and membership. filter_property_changes holds any filter property
                // change, which can alter the general summary.
                var filter_list_changes = accumulated_list_change_events.Where(e => e.source is ObservableCollection<Filter> && e.args is NotifyCollectionChangedEventArgs);
                // Only the "name" and "filters_email_from_the_email_source_id" properties affect
                // the sibling list and its labels. Other property changes are left to the broader
                // query on the next line.
                var filter_renames_and_moves = accumulated_list_change_events.Where(e => e.source is Filter && e.args is PropertyChangedEventArgs && (((PropertyChangedEventArgs)e.args).PropertyName.Equals("name") || ((PropertyChangedEventArgs)e.args).PropertyName.Equals("filters_email_from_the_email_source_id")));
                // This is a superset of the renames and moves query, so a rename rebuilds both
                // summaries.
                var filter_property_changes = accumulated_list_change_events.Where(e => e.source is Filter && e.args is PropertyChangedEventArgs);


                if (filter_list_changes.Count() > 0 || filter_renames_and_moves.Count() > 0)
                {
                    UpdateFiltersCombinationListAndSummaryText();
                }
                if (filter_property_changes.Count() > 0)
                {
                    UpdateGeneralFilterSummaryText();
                }
            }
            catch { }
        }


        /// <summary>
        /// Requires DataContext to be a Filter, or the cast yields null and the next line throws.
        /// The sibling list is rebuilt before the summary is recalculated.
        /// </summary>
        void UpdateFiltersCombinationListAndSummaryText()
        {
            int parent_email_source_id = (DataContext as Filter).filters_email_from_the_email_source_id;

            // Filters are matched only by source id. A filter that was moved to another source
            // drops out of this list on the next rebuild.
            SetValue(FilterCombinationListProperty, InternalServices.ItemsStore.filters.Where(f => f.filters_email_from_the_email_source_id == parent_email_source_id).ToList());
            SetValue(FilterCombinationSummaryProperty, BuildCombinationFilterSummary());
        }

        void UpdateGeneralFilterSummaryText()
        {
            SetValue(FilterGeneralSummaryProperty, BuildGeneralFilterSummary());
        }


        /// <summary>
        /// Each hyperlink handler hands a fixed address string to Process.Start and ignores the
        /// process it returns.
        /// </summary>
        private void link_what_is_regular_exp_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://stackoverflow.com/questions/4736/learning-regular-expressions");
        }

        private void link_more_information_script_filter_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://docs.example/EmailParser");
        }

        private void hyperlink_email_filter_help_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://docs.example/EmailParser/index.html?page=FilterHelp");
        }

        private void hyperlink_filter_combination_more_info_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://docs.example/EmailParser/index.html?page=FilterCombination");
        }

        /// <summary>
        /// Only refreshes the summary. The rule itself comes from the combo box binding, so while
        /// it is still None the summary stays empty.
        /// </summary>
        private void checkbox_filter_combination_enable_Checked(object sender, RoutedEventArgs e)
        {
            SetValue(FilterCombinationSummaryProperty, BuildCombinationFilterSummary());
        }
        /// <summary>
        /// Clears only the rule. The saved ids stay in ids_of_additional_filters, so ticking the
        /// box again shows the same filters.
        /// </summary>
        private void checkbox_filter_combination_enable_Unchecked(object sender, RoutedEventArgs e)
        {
            // Switching the combination off leaves no rule for the backend to apply.
            if (DataContext is Filter)
            {
                (DataContext as Filter).additional_filters_condition = Filter.AdditionalFilterCondition.None;
            }
            SetValue(FilterCombinationSummaryProperty, BuildCombinationFilterSummary());
        }

        /// <summary>
        /// The rule decides whether the summary says "pass" or "block" and whether it joins with
        /// "or" or "and", so every selection change rebuilds the text.
        /// </summary>
        private void combobox_filter_combination_rule_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            SetValue(FilterCombinationSummaryProperty, BuildCombinationFilterSummary());
        }


        /// <summary>
        /// Ticks the check boxes of the filters the saved combination already holds.
        /// </summary>
        private void checkbox_other_filter_Loaded(object sender, RoutedEventArgs e)
        {
            // Runs once for each sibling check box as it loads. Any null along the way, such as an
            // empty ids list or a missing item DataContext, is swallowed and the box keeps its
            // default state.
            try
            {
                var checkbox = sender as CheckBox;
                checkbox.IsChecked = (DataContext as Filter).ids_of_additional_filters.Contains((checkbox.DataContext as Filter).id);
            }
            catch { }
        }

        /// <summary>
        /// Adds the sibling's id to the current filter's combination list when the box is ticked.
        /// </summary>
        private void checkbox_other_filter_Checked(object sender, RoutedEventArgs e)
        {
            try
            {
                int associated_checkbox_filter_id = ((sender as CheckBox).DataContext as Filter).id;

                Filter email_filter = DataContext as Filter;
                // Ticking a box from Loaded raises this handler too. The duplicate check stops
                // that from adding the id a second time or sending a needless backend update.
                if (email_filter.ids_of_additional_filters.Where(i => i == associated_checkbox_filter_id).Count() == 0)
                {
                    email_filter.ids_of_additional_filters.Add(associated_checkbox_filter_id);
                    // Adding to the list raises no property change, so the backend is told here.
                    InternalServices.ItemsStore.ManuallyTriggerItemUpdateInTheBackend(email_filter);
                }

                SetValue(FilterCombinationSummaryProperty, BuildCombinationFilterSummary());
            }
            catch { }
        }

        /// <summary>
        /// Remove returns false when the id was not in the list, and in that case no backend update
        /// is sent.
        /// </summary>
        private void checkbox_other_filter_Unchecked(object sender, RoutedEventArgs e)
        {
            try
            {
                int associated_checkbox_filter_id = ((sender as CheckBox).DataContext as Filter).id;

                bool success = (DataContext as Filter).ids_of_additional_filters.Remove(associated_checkbox_filter_id);
                if (success)
                {
                    InternalServices.ItemsStore.ManuallyTriggerItemUpdateInTheBackend(DataContext as Filter);
                }

                SetValue(FilterCombinationSummaryProperty, BuildCombinationFilterSummary());
            }
            catch { }
        }



        /// <summary>
        /// Builds one sentence from the filter's apply_* flags and its combination rule, joining
        /// each active condition with a separator that depends on how many conditions are still to
        /// come. It returns an empty string when there is no Filter, when its source is not in the
        /// store, or when any step throws.
        /// </summary>
        public string BuildGeneralFilterSummary()
        {
            try
            {
                if (DataContext == null || (!(DataContext is Filter)))
                    return "";

                var email_filter = DataContext as Filter;


                if (InternalServices.ItemsStore.sources.FirstOrDefault(es => es.id == email_filter.filters_email_from_the_email_source_id) == null)
                    return "";


                // When no field, body or script check is on, the filter can only act through its
                // combination. This returns an empty string if the combination is also off or has
                // no ids.
                if (email_filter.apply_from == false &&
                    email_filter.apply_to == false &&
                    email_filter.apply_cc == false &&
                    email_filter.apply_subject == false &&
                    email_filter.apply_body == false &&
                    email_filter.apply_script_filter_cs == false)
                {
                    if (email_filter.additional_filters_condition == Filter.AdditionalFilterCondition.None ||
                        email_filter.ids_of_additional_filters.Count == 0)
                    {
                        return "";
                    }

                    return "This filter passes emails only through its combination of filters (refer to the 'Combination' tab).";
                }

                string summary_output = "This filter passes emails where- ";

                // Counts the active conditions, from 0 to 7. The combination counts whenever its
                // rule is not None, even if no ids are saved.
                int number_of_possible_references = new bool[] { email_filter.apply_to, email_filter.apply_from, email_filter.apply_cc, email_filter.apply_subject, email_filter.apply_body, email_filter.apply_script_filter_cs, email_filter.additional_filters_condition != Filter.AdditionalFilterCondition.None }.Where(b => b == true).Count();
                string number_of_possible_references_output = " and  ";
                // count_down is the number of active conditions not yet written. It reaches 0 on
                // the last one, so no separator follows it. For example, with only TO and Subject
                // on, the count is 2. TO leaves count_down at 1 and appends "  and  ", and Subject
                // leaves it at 0 and appends nothing, so the result is "This filter passes emails
                // where- the 'TO:' field abc is present  and  the text xyz is present in the
                // Subject."
                int count_down = number_of_possible_references;

                if (email_filter.apply_to == true)
                {
                    count_down--;

                    if (count_down == 0)
                    {
                        number_of_possible_references_output = "";
                    }
                    else if (count_down == 1)
                    {
                        number_of_possible_references_output = "  and  ";
                    }
                    else
                    {
                        number_of_possible_references_output = " and  ";
                    }

                    // TrimLongStrings throws on a null field value. The outer catch then turns the
                    // whole summary into an empty string.
                    summary_output += "the 'TO:' field " + TrimLongStrings(email_filter.to) + " is present" + number_of_possible_references_output;
                }


                if (email_filter.apply_from == true)
                {
                    count_down--;

                    if (count_down == 0)
                    {
                        number_of_possible_references_output = "";
                    }
                    else if (count_down == 1)
                    {
                        number_of_possible_references_output = "  and  ";
                    }
                    else
                    {
                        number_of_possible_references_output = " and  ";
                    }

                    summary_output += "the 'FROM:' field " + TrimLongStrings(email_filter.from) + " is present" + number_of_possible_references_output;
                }


                if (email_filter.apply_cc == true)
                {
                    count_down--;

                    if (count_down == 0)
                    {
                        number_of_possible_references_output = "";
                    }
                    else if (count_down == 1)
                    {
                        number_of_possible_references_output = "  and  ";
                    }
                    else
                    {
                        number_of_possible_references_output = " and  ";
                    }

                    summary_output += "the 'CC:' field " + TrimLongStrings(email_filter.cc) + " is present" + number_of_possible_references_output;
                }


                if (email_filter.apply_subject == true)
                {
                    count_down--;

                    if (count_down == 0)
                    {
                        number_of_possible_references_output = "";
                    }
                    else if (count_down == 1)
                    {
                        number_of_possible_references_output = "  and  ";
                    }
                    else
                    {
                        number_of_possible_references_output = " and  ";
                    }

                    summary_output += "the text " + TrimLongStrings(email_filter.subject) + " is present in the Subject" + number_of_possible_references_output;
                }


                if (email_filter.apply_body == true)
                {
                    count_down--;

                    if (count_down == 0)
                    {
                        number_of_possible_references_output = "";
                    }
                    else if (count_down == 1)
                    {
                        number_of_possible_references_output = "  and  ";
                    }
                    else
                    {
                        number_of_possible_references_output = " and  ";
                    }

                    summary_output += "the text " + TrimLongStrings(email_filter.body) + " is present in the Body" + number_of_possible_references_output;
                }


                if (email_filter.apply_script_filter_cs == true)
                {
                    count_down--;

                    if (count_down == 0)
                    {
                        number_of_possible_references_output = "";
                    }
                    else if (count_down == 1)
                    {
                        number_of_possible_references_output = "  and  ";
                    }
                    else
                    {
                        number_of_possible_references_output = " and  ";
                    }

                    summary_output += "the C# script passes (refer to each script's 'Source > Filter' script tab)" + number_of_possible_references_output;
                }


                // The combination clause is always written last, so the separator chosen here is
                // never followed by more text. With a count of 1 it is empty.
                if (email_filter.additional_filters_condition != Filter.AdditionalFilterCondition.None)
                {
                    count_down--;

                    if (count_down == 0)
                    {
                        number_of_possible_references_output = "";
                    }
                    else if (count_down == 1)
                    {
                        number_of_possible_references_output = "and";
                    }
                    else
                    {
                        number_of_possible_references_output = " and  ";
                    }

                    summary_output += "a combination of filters passes (refer to each script's 'Filter > Combination' tab)" + number_of_possible_references_output;
                }


                // The final period follows directly, because the last clause always gets an empty
                // separator.
                return summary_output + ".";
            }
            catch { return ""; }
        }






        /// <summary>
        /// Lists the other filters this filter depends on, one line each with a "pass" or "block"
        /// verb. It returns an empty string when there is no Filter, when the rule is None, when
        /// the source is missing, when the id list is empty, or when anything throws.
        /// </summary>
        public string BuildCombinationFilterSummary()
        {
            try
            {
                if (DataContext == null || (!(DataContext is Filter)))
                    return "";

                var email_filter = DataContext as Filter;


                string join = "";
                string pass_block = "";
                var email_source = InternalServices.ItemsStore.sources.FirstOrDefault(es => es.id == email_filter.filters_email_from_the_email_source_id);

                if (email_filter.additional_filters_condition == Filter.AdditionalFilterCondition.None || email_source == null)
                    return "";


                // The header switches between singular and plural. With zero ids it stays empty,
                // and the block below adds nothing.
                if (email_filter.ids_of_additional_filters.Count == 0)
                {
                    join = "";
                }
                else if (email_filter.ids_of_additional_filters.Count == 1)
                {
                    join = "This filter also depends on the following filter:\r\n\r\n";
                }
                else
                {
                    join = "This filter also depends on the following filters:\r\n\r\n";
                }


                if (email_filter.additional_filters_condition != Filter.AdditionalFilterCondition.None)
                {
                    if (email_filter.ids_of_additional_filters.Count > 0)
                    {
                        string connection_word;
                        switch (email_filter.additional_filters_condition)
                        {
                            case Filter.AdditionalFilterCondition.Must_pass_any_of_the_following_filters:
                                pass_block = "pass";
                                connection_word = "or";
                                break;
                            case Filter.AdditionalFilterCondition.Must_pass_all_of_the_following_filters:
                                pass_block = "pass";
                                connection_word = "and";
                                break;
                            case Filter.AdditionalFilterCondition.Must_be_blocked_by_any_of_the_following_filters:
                                pass_block = "block";
                                connection_word = "or";
                                break;
                            case Filter.AdditionalFilterCondition.Must_be_blocked_by_all_of_the_following_filters:
                                pass_block = "block";
                                connection_word = "and";
                                break;
                            default:
                                pass_block = "";
                                connection_word = "";
                                break;
                        }

                        // Ids whose filter is no longer in the store are skipped silently, but
                        // they still count toward the singular or plural choice above.
                        foreach (int id_of_additional_filter in email_filter.ids_of_additional_filters)
                        {
                            var additional_filter_details = InternalServices.ItemsStore.filters.FirstOrDefault(f => f.id == id_of_additional_filter);

                            if (additional_filter_details != null)
                            {
                                if (email_filter.ids_of_additional_filters.Count == 1)
                                {
                                    join = join + "\t" + pass_block + "  '" + InternalServices.ItemsStore.GetItemName(additional_filter_details) + "'.\r\n";
                                }
                                else
                                {
                                    // With two or more ids, each line ends with the connection
                                    // word so it reads as a chain. For example, rule "all pass"
                                    // with filters A and B gives the header, then "\t- pass
                                    // 'A'.\r\nand", then "\t- pass  'B'.\r\nand". The trailing
                                    // "and" is removed afterwards.
                                    join = join + "\t- " + pass_block + "  '" + InternalServices.ItemsStore.GetItemName(additional_filter_details) + "'.\r\n" + connection_word;
                                }
                            }
                        }
                        // Removes only the one connection word left after the last line. When the
                        // rule hits the default case, the word is empty and the text is left
                        // unchanged.
                        join = TrimEnd(join, connection_word, StringComparison.OrdinalIgnoreCase);
                    }
                }
                return join;
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// Removes the suffix only once, and only if it is at the very end. A null input is
        /// returned as null.
        /// </summary>
        public string TrimEnd(string input, string suffixToRemove, StringComparison comparisonType)
        {
            if (input != null && suffixToRemove != null && input.EndsWith(suffixToRemove, comparisonType))
            {
                return input.Substring(0, input.Length - suffixToRemove.Length);
            }
            else return input;
        }



        /// <summary>
        /// Clicking the area around each text box ticks the matching "must contain" check box, so
        /// typing a value also switches its check on.
        /// </summary>
        private void canvas_textbox_from_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            checkbox_from_must_contain.IsChecked = true;
        }
        private void canvas_textbox_to_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            checkbox_to_must_contain.IsChecked = true;
        }
        private void canvas_textbox_cc_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            checkbox_cc_must_contain.IsChecked = true;
        }
        private void canvas_textbox_subject_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            checkbox_subject_must_contain.IsChecked = true;
        }
        private void canvas_textbox_body_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            checkbox_body_must_contain.IsChecked = true;
        }


        /// <summary>
        /// Opens a modal dialog owned by this panel's window. The dialog shares the same Filter
        /// object as its DataContext, so its edits act on this filter directly.
        /// </summary>
        private void button_manage_script_references_Click(object sender, RoutedEventArgs e)
        {
            var manage_script_references_popup = new ManageScriptReferences();
            manage_script_references_popup.Owner = Window.GetWindow(this);
            manage_script_references_popup.DataContext = DataContext;

            var result = manage_script_references_popup.ShowDialog();
        }



        private void hyperlink_more_info_Click(object sender, RoutedEventArgs e)
        {
            var process = Process.Start("https://docs.example/EmailParser");
        }

        private void hyperlink_sdk_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://www.nuget.org/packages/emailparserlibrary");
        }


        /// <summary>
        /// Seeds the sample script only when the current one is null, empty or whitespace, so an
        /// existing script is never overwritten.
        /// </summary>
        private void checkbox_use_script_Checked(object sender, RoutedEventArgs e)
        {
            if (!(DataContext is Filter)) return;

            Filter email_filter = DataContext as Filter;

            if (String.IsNullOrWhiteSpace(email_filter.script_filter_cs))
            {
                email_filter.script_filter_cs = Properties.Resources.SampleScriptFilter;
            }
        }




        /// <summary>
        /// Shortens values longer than 25 characters to their first 24 characters plus "...". A
        /// 30-character value becomes 27 characters, and a 25-character value is kept whole.
        /// </summary>
        private string TrimLongStrings(string s)
        {
            if (s.Length > 25)
            {
                return s.Substring(0, 24) + "...";
            }
            return s;
        }

        /// <summary>
        /// Removes the store subscription made in the constructor after the base class has done its
        /// own closing work.
        /// </summary>
        public override void Closing()
        {
            base.Closing();

            InternalServices.ItemsStore.SourcesFiltersParsersFieldsOrActionsListHaveChanged -= Handle_CollectionChanged;
        }
    }
}
