namespace EmailParserFrontendApp.Tabs.Fields
{
    /// <summary>
    /// Editor of a FieldFilteringAndReplacing, bound to the field PanelField passes down as
    /// DataContext.
    /// </summary>
    public partial class ConfigFieldTextFilteringAndReplacing : EpItemSubPanel
    {
        public ConfigFieldTextFilteringAndReplacing()
        {
            InitializeComponent();
        }
    }
}
