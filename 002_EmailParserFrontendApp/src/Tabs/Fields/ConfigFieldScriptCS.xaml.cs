using EmailParserFrontendApp.ApiClient.Model.Fields;
using EmailParserFrontendApp.Tabs.Sources.Filters;
using System.Windows;

namespace EmailParserFrontendApp.Tabs.Fields
{
    /// <summary>
    /// Editor of a FieldScriptCS. PanelField adds it without a ScrollViewer so the script editor
    /// fills the column; the script is bound two-way to the field's script member.
    /// </summary>
    public partial class ConfigFieldScriptCS : EpItemSubPanel
    {
        public ConfigFieldScriptCS()
        {
            InitializeComponent();
        }

        private void button_manage_script_references_Click(object sender, RoutedEventArgs e)
        {
            var field = this.DataContext as FieldScriptCS;
            if (field == null) { return; }

            // The same dialog as the filter's; with a FieldScriptCS as DataContext it edits
            // referenced_assemblies.
            var manage_script_references_popup = new ManageScriptReferences();
            manage_script_references_popup.Owner = Window.GetWindow(this);
            manage_script_references_popup.DataContext = field;
            manage_script_references_popup.ShowDialog();
        }
    }
}
