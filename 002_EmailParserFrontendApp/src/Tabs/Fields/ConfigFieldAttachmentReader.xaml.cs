namespace EmailParserFrontendApp.Tabs.Fields
{
    /// <summary>
    /// Editor of a FieldAttachmentReader, bound to the field PanelField passes down as
    /// DataContext. The test file is chosen in TestingAreaForAttachments.
    /// </summary>
    public partial class ConfigFieldAttachmentReader : EpItemSubPanel
    {
        public ConfigFieldAttachmentReader()
        {
            InitializeComponent();
        }
    }
}
