using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Fields;
using EmailParserFrontendApp.ApiClient.Model.Sources;
using EmailParserFrontendApp.InternalServices;
using EmailParserFrontendApp.Tabs.Sources;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace EmailParserFrontendApp.Tabs.Fields
{
    /// <summary>
    /// Editor of a FieldHTMLTag, bound to the field PanelField passes down as DataContext. The
    /// XPath can be typed or picked by clicking an element of an email in PanelEmailViewer.
    /// </summary>
    public partial class ConfigFieldHTMLTag : EpItemSubPanel
    {
        private Window email_viewer_window;

        public ConfigFieldHTMLTag()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The table's ItemsSource is registered under a hidden name, so it is set here rather
        /// than bound in XAML.
        /// </summary>
        private void EpItemSubPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            var field = e.NewValue as FieldHTMLTag;
            if (field == null) { return; }
            if (field.css_property_name_values == null)
            {
                field.css_property_name_values = new System.Collections.ObjectModel.ObservableCollection<NameValueTuple>();
            }
            this.table_css_property_name_values.ItemsSource = field.css_property_name_values;
        }

        /// <summary>
        /// Opens the emails of the parser's source in a viewer in pick mode. ScriptManager, called by
        /// the script in the shown email, stores the clicked element's XPath in the viewer and sets
        /// its event; a background wait then copies the XPath into the field.
        /// </summary>
        private void button_pick_html_element_Click(object sender, RoutedEventArgs e)
        {
            var field = this.DataContext as FieldHTMLTag;
            if (field == null) { return; }

            Source source = FindSourceOfField(field);
            if (source == null)
            {
                _ = MessageBox.Show("No email source found for the parser of this field.");
                return;
            }

            if (email_viewer_window != null) { email_viewer_window.Close(); }

            var viewer = new PanelEmailViewer() { pick_html_element_mode = true };
            viewer.DataContext = source;
            email_viewer_window = new Window()
            {
                Title = "Click the HTML element for the field " + field.name,
                Content = viewer,
                Owner = Window.GetWindow(this),
                Width = 900,
                Height = 650,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            };
            email_viewer_window.Closed += (s, args) =>
            {
                viewer.Closing();
                // Wakes the waiting task with nothing selected.
                viewer.selected_html_xpath = null;
                viewer.event_selected_html.Set();
            };
            this.textblock_pick_hint.Visibility = Visibility.Visible;
            email_viewer_window.Show();

            Task.Run(() =>
            {
                viewer.event_selected_html.WaitOne();
                Dispatcher.Invoke(() =>
                {
                    this.textblock_pick_hint.Visibility = Visibility.Collapsed;
                    if (string.IsNullOrEmpty(viewer.selected_html_xpath)) { return; }

                    field.xpath = viewer.selected_html_xpath;
                    field.is_enabled_tag_xpath = true;
                    field.html_capture_method = HTMLCaptureMethod.XPath;
                    // The email the element was picked in becomes the test input.
                    if (!string.IsNullOrEmpty(viewer.current_email_html))
                    {
                        field.test_input_text = viewer.current_email_html;
                    }
                    // The field raises its change notifications under hidden names, so the
                    // bound controls are refreshed from the field here.
                    this.textbox_xpath.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
                    this.checkbox_xpath.GetBindingExpression(CheckBox.IsCheckedProperty).UpdateTarget();
                    this.combobox_html_capture_method.GetBindingExpression(ComboBox.SelectedItemProperty).UpdateTarget();
                    ItemsStore.ManuallyTriggerItemUpdateInTheBackend(field);
                    if (email_viewer_window != null) { email_viewer_window.Close(); email_viewer_window = null; }
                });
            });
        }

        /// <summary>
        /// The source whose emails reach the field's parser, directly or through one of its
        /// filters (the same lookup as PanelField's processed-emails link).
        /// </summary>
        private Source FindSourceOfField(Field field)
        {
            var parser = ItemsStore.parsers.FirstOrDefault(p => p.id == field.belongs_to_the_parser_id);
            if (parser == null) { return null; }
            int applied_id = parser.applied_to_emails_from_emailsource_or_filter_id;
            foreach (var source in ItemsStore.sources)
            {
                if (source.id == applied_id) { return source; }
                if (ItemsStore.filters.Any(f => f.filters_email_from_the_email_source_id == source.id && f.id == Math.Abs(applied_id)))
                {
                    return source;
                }
            }
            return null;
        }

        public override void Closing()
        {
            base.Closing();
            if (email_viewer_window != null) { email_viewer_window.Close(); email_viewer_window = null; }
        }
    }
}
