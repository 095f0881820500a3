namespace EmailParserBackendApi.Model
{
    /// <summary>
    /// How FieldHTMLTag finds its element: an XPath, a CSS selector, or the tag filters.
    /// </summary>
    public enum HTMLCaptureMethod
    {
        XPath,
        CssSelector,
        TagFilters
    }
}
