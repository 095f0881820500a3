using EmailParserFrontendApp.ApiClient;
using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Fields;
using EmailParserFrontendApp.InternalServices;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EmailParserFrontendApp.Tabs.Fields
{
    /// <summary>
    /// Test area of PanelField for the text field types. The test input is the field's
    /// test_input_text; a test pushes the field to the backend, runs TestField there and shows the
    /// values, with the ranges of the selected value coloured by LineColorizer (green: captured
    /// text; light blue: the start delimiter or the whole match; red: the end delimiter).
    /// </summary>
    public partial class TestingAreaForTextFields : UserControl
    {
        private Field field;
        private LineColorizer input_colorizer = new LineColorizer();
        private LineColorizer transformed_colorizer = new LineColorizer();
        /// <summary>
        /// Set while the input editor is filled from the field, so that fill is not taken as an edit.
        /// </summary>
        private bool loading_text;
        private DispatcherTimer dispatcher_timer_test_debouncing = new DispatcherTimer();

        public TestingAreaForTextFields()
        {
            InitializeComponent();

            this.texteditor_test_input.TextArea.TextView.LineTransformers.Add(input_colorizer);
            this.texteditor_transformed_input.TextArea.TextView.LineTransformers.Add(transformed_colorizer);

            // Edits to the input or the field run the test once they pause for a second.
            this.dispatcher_timer_test_debouncing.Interval = TimeSpan.FromMilliseconds(1000);
            this.dispatcher_timer_test_debouncing.Tick += Dispatcher_timer_test_debouncing_Tick;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (this.field != null)
            {
                this.field.PropertyChanged -= Field_PropertyChanged;
            }
            this.field = e.NewValue as Field;
            ClearResults();
            if (this.field == null || this.field is FieldAttachmentReader || this.field is FieldEmpty)
            {
                this.field = null;
                return;
            }

            this.loading_text = true;
            this.texteditor_test_input.Text = this.field.test_input_text ?? "";
            this.loading_text = false;
            this.field.PropertyChanged += Field_PropertyChanged;
        }

        private void Field_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Any change of the field's settings re-runs the test.
            this.dispatcher_timer_test_debouncing.Stop();
            this.dispatcher_timer_test_debouncing.Start();
        }

        private void texteditor_test_input_TextChanged(object sender, EventArgs e)
        {
            if (this.loading_text || this.field == null) { return; }
            this.field.test_input_text = this.texteditor_test_input.Text;
        }

        private void Dispatcher_timer_test_debouncing_Tick(object sender, EventArgs e)
        {
            this.dispatcher_timer_test_debouncing.Stop();
            RunTest();
        }

        private void button_test_Click(object sender, RoutedEventArgs e)
        {
            RunTest();
        }

        /// <summary>
        /// The backend tests its own copy of the field, so the field (with its test input) is
        /// pushed first; TestField runs off the UI thread and the results come back to it.
        /// </summary>
        private void RunTest()
        {
            var tested_field = this.field;
            if (tested_field == null) { return; }

            tested_field.test_input_text = this.texteditor_test_input.Text;
            // Sends the field now (on the UI thread, as the store expects).
            ItemsStore.ManuallyTriggerItemUpdateInTheBackend(tested_field);
            this.button_test.IsEnabled = false;
            this.textblock_result_summary.Text = "Testing...";

            Task.Run(() =>
            {
                FieldParsingResults results = null;
                string error = null;
                try
                {
                    results = Proxy.client.TestField(tested_field.id);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }

                Dispatcher.Invoke(() =>
                {
                    this.button_test.IsEnabled = true;
                    // A test that finishes after the panel moved to another field is dropped.
                    if (tested_field != this.field) { return; }
                    if (results == null)
                    {
                        ClearResults();
                        ShowMessage(this.textblock_error, error);
                        return;
                    }
                    ShowResults(results);
                });
            });
        }

        private void ShowResults(FieldParsingResults results)
        {

            switch (results.result_type)
            {
                case FieldParsingResults.ResultType.NoMatches:
                    this.textblock_result_summary.Text = "No matches.";
                    break;
                case FieldParsingResults.ResultType.SingleMatch:
                    this.textblock_result_summary.Text = "One value found.";
                    break;
                case FieldParsingResults.ResultType.MultipleMatches:
                    this.textblock_result_summary.Text = results.field_values.Count + " values found.";
                    break;
                default:
                    this.textblock_result_summary.Text = "The test failed.";
                    break;
            }
            ShowMessage(this.textblock_error, results.error_message);
            ShowMessage(this.textblock_warning, results.warning_message);

            // Ranges refer to the input after the field's options when the backend changed it.
            bool input_transformed = results.transformed_input != null && results.transformed_input != this.texteditor_test_input.Text;
            this.expander_transformed_input.Visibility = input_transformed ? Visibility.Visible : Visibility.Collapsed;
            this.texteditor_transformed_input.Text = input_transformed ? results.transformed_input : "";

            this.listbox_results.ItemsSource = results.field_values;
            if (results.field_values != null && results.field_values.Count > 0)
            {
                this.listbox_results.SelectedIndex = 0;
            }
            else
            {
                Highlight(results.text_ranges_when_no_result);
            }
        }

        private void listbox_results_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var value = this.listbox_results.SelectedItem as FieldParsingResults.TupleOfCapturedTextAndTextRanges;
            if (value != null)
            {
                Highlight(value.text_ranges);
            }
        }

        /// <summary>
        /// LineColorizer holds one range per colour, so the first range of each kind is shown.
        /// </summary>
        private void Highlight(System.Collections.Generic.IEnumerable<FieldParsingResults.TextRange> ranges)
        {
            FieldParsingResults.TextRange green = null, blue = null, red = null;
            if (ranges != null)
            {
                green = ranges.FirstOrDefault(r => r.type == FieldParsingResults.TextRange.TextRangeType.CapturedText);
                blue = ranges.FirstOrDefault(r => r.type == FieldParsingResults.TextRange.TextRangeType.StartsWithContinuesUntilPre
                                               || r.type == FieldParsingResults.TextRange.TextRangeType.FullRegexpMatch
                                               || r.type == FieldParsingResults.TextRange.TextRangeType.FilteredOrReplacedText);
                red = ranges.FirstOrDefault(r => r.type == FieldParsingResults.TextRange.TextRangeType.StartsWithContinuesUntilPost);
            }

            bool on_transformed = this.expander_transformed_input.Visibility == Visibility.Visible;
            LineColorizer used = on_transformed ? transformed_colorizer : input_colorizer;
            LineColorizer unused = on_transformed ? input_colorizer : transformed_colorizer;
            // A missing colour is an empty range; green must never be negative, or LineColorizer
            // skips the other two colours as well.
            used.UpdateHighlightingRange(Offset(green), Length(green), Offset(blue), Length(blue), Offset(red), Length(red));
            unused.ClearHighlight();
            this.texteditor_test_input.TextArea.TextView.Redraw();
            this.texteditor_transformed_input.TextArea.TextView.Redraw();
        }

        private static int Offset(FieldParsingResults.TextRange range)
        {
            return range == null ? 0 : range.offset_start_position;
        }

        private static int Length(FieldParsingResults.TextRange range)
        {
            return range == null ? 0 : Math.Max(0, range.offset_end_position - range.offset_start_position);
        }

        private static void ShowMessage(TextBlock textblock, string message)
        {
            textblock.Text = message ?? "";
            textblock.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
        }

        private void ClearResults()
        {
            this.listbox_results.ItemsSource = null;
            this.textblock_result_summary.Text = "";
            ShowMessage(this.textblock_error, null);
            ShowMessage(this.textblock_warning, null);
            this.expander_transformed_input.Visibility = Visibility.Collapsed;
            input_colorizer.ClearHighlight();
            transformed_colorizer.ClearHighlight();
            this.texteditor_test_input.TextArea.TextView.Redraw();
        }

        /// <summary>
        /// Called by PanelField when its tab closes.
        /// </summary>
        public void Closing()
        {
            this.dispatcher_timer_test_debouncing.Stop();
            if (this.field != null)
            {
                this.field.PropertyChanged -= Field_PropertyChanged;
                this.field = null;
            }
        }
    }
}
