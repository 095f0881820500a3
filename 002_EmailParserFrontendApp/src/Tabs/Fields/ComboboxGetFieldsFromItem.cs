namespace EmailParserFrontendApp.Tabs.Fields
{
    /// <summary>
    /// One entry of PanelField's "capture text from" combobox. Properties, not fields, because the
    /// combobox binds displayed_name, selects by actual_field_name and groups by category.
    /// </summary>
    public class ComboboxGetFieldsFromItem
    {
        public string displayed_name { get; set; } = "";
        public string actual_field_name { get; set; } = "";
        public string category { get; set; } = "";
    }
}
