namespace EmailParserFrontendApp.Tabs.Parsers.ParserOverviewGraph
{
    /// <summary>
    /// Tooltip texts of the links in the parser overview.
    /// </summary>
    public static class VariousStrings
    {
        public const string NO_ICON_TOOLTIP = "This field has no type yet, so it produces no value.";

        public static string PRODUCES_ATTACHMENTS(string destination, string origin)
        {
            return "'" + destination + "' reads the text of the attachments of '" + origin + "'.";
        }

        public static string PRODUCES_MODIFICATIONS(string destination, string origin)
        {
            return "'" + destination + "' is '" + origin + "' with its text filtered and replaced.";
        }

        public static string PRODUCES_MATCHES(string destination, string origin)
        {
            return "'" + destination + "' holds the regular expression matches found in '" + origin + "'.";
        }

        public static string PRODUCES_TAG_CONTENT(string destination, string origin)
        {
            return "'" + destination + "' holds the content of an HTML tag of '" + origin + "'.";
        }

        public static string PRODUCES_VALUE_FOR(string destination, string origin)
        {
            return "'" + destination + "' holds the text of '" + origin + "' between its start and end delimiters.";
        }

        public static string USES_FIELD_NAME_STRING(string origin)
        {
            return "Uses '" + origin + "' as input";
        }

        public static string WITH_SCRIPT_CODE(string destination)
        {
            return " for the C# script of '" + destination + "'.";
        }
    }
}
