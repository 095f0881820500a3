namespace EmailParserFrontendApp.Tabs.Fields
{
    /// <summary>
    /// Editor of a FieldStartsWithContinuesUntil. PanelField creates it and the field comes in as
    /// the inherited DataContext; every control binds one member of the field.
    /// </summary>
    public partial class ConfigFieldStartsAfterContinuesUntil : EpItemSubPanel
    {
        public ConfigFieldStartsAfterContinuesUntil()
        {
            InitializeComponent();
        }
    }
}
