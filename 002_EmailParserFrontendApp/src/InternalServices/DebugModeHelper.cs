using EmailParserFrontendApp.Tabs;

namespace EmailParserFrontendApp.InternalServices
{
    public static class DebugModeHelper
    {
        public static OutputPanel output_panel;

        /// <summary>
        /// Messages are dropped silently until output_panel is assigned.
        /// </summary>
        public static void ShowDebugMessage(string message)
        {
            //for example, it can be for auto email parse
            if (output_panel != null)
                output_panel.ShowDebugMessageFromClient(message);
        }
    }
}
