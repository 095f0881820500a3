namespace EmailParserFrontendApp.Tabs.Parsers.ParserOverviewDialog
{
    /// <summary>
    /// What a node of the parser overview stands for: one of the parser's fields, or a part of
    /// the email (e.g. the body) that fields read from.
    /// </summary>
    public enum NodeType
    {
        NormalField,
        DefaultEmailField
    }
}
