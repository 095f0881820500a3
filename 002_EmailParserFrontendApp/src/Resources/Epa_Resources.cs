namespace EmailParserFrontendApp.Resources
{
    /// <summary>
    /// Addresses the settings dialogs open. Both lead to the product's help, at the address the rest of
    /// the frontend uses for it (e.g. the filter panel's help links).
    /// </summary>
    internal static class Epa_Resources
    {
        /// <summary>
        /// Opened by DialogEpOnlineHasBeenMoved's link.
        /// </summary>
        internal static string Uri_GotoEpOnline_2
        {
            get { return "https://docs.example/EmailParser"; }
        }

        /// <summary>
        /// Opened by DialogRunningServiceDetectedConectOrNot's "what is this" link.
        /// </summary>
        internal static string DCC_url_1001
        {
            get { return "https://docs.example/EmailParser"; }
        }
    }
}
