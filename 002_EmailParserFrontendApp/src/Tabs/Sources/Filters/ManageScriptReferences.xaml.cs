using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Fields;
using EmailParserFrontendApp.ApiClient.Model.Filters;
using EmailParserFrontendApp.InternalServices;
using Microsoft.Win32;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EmailParserFrontendApp.Tabs.Sources.Filters
{
    /// <summary>
    /// Edits the list of assemblies a C# script references: a Filter's
    /// script_cs_referenced_assemblies or a FieldScriptCS's referenced_assemblies, whichever item
    /// is the DataContext. The list is edited in place and the item is sent to the backend on close.
    /// </summary>
    public partial class ManageScriptReferences : Window
    {
        private ObservableCollection<string> references;
        private bool changed;

        public ManageScriptReferences()
        {
            InitializeComponent();
        }

        private void Window_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is Filter filter)
            {
                if (filter.script_cs_referenced_assemblies == null) { filter.script_cs_referenced_assemblies = new ObservableCollection<string>(); }
                references = filter.script_cs_referenced_assemblies;
            }
            else if (e.NewValue is FieldScriptCS field)
            {
                if (field.referenced_assemblies == null) { field.referenced_assemblies = new ObservableCollection<string>(); }
                references = field.referenced_assemblies;
            }
            this.listbox_references.ItemsSource = references;
        }

        private void button_add_Click(object sender, RoutedEventArgs e)
        {
            AddReference(this.textbox_new_reference.Text.Trim());
            this.textbox_new_reference.Text = "";
        }

        private void textbox_new_reference_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                button_add_Click(sender, e);
                e.Handled = true;
            }
        }

        private void button_browse_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog() { Filter = "Assemblies (*.dll)|*.dll|All files (*.*)|*.*", Multiselect = true };
            if (dialog.ShowDialog(this) == true)
            {
                foreach (var file_name in dialog.FileNames) { AddReference(file_name); }
            }
        }

        private void AddReference(string reference)
        {
            if (references == null || reference.Length == 0 || references.Contains(reference)) { return; }
            references.Add(reference);
            changed = true;
        }

        private void button_remove_Click(object sender, RoutedEventArgs e)
        {
            foreach (var reference in this.listbox_references.SelectedItems.Cast<string>().ToList())
            {
                references.Remove(reference);
                changed = true;
            }
        }

        private void listbox_references_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.button_remove.IsEnabled = this.listbox_references.SelectedItems.Count > 0;
        }

        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void Window_Closed(object sender, System.EventArgs e)
        {
            // Editing the list raises no property change on the item, so the backend is told here.
            if (changed && this.DataContext is Item item)
            {
                ItemsStore.ManuallyTriggerItemUpdateInTheBackend(item);
            }
        }
    }
}
