/*
 * Passes an XPath string from a COM caller into a PanelEmailViewer by storing it on the panel and
 * then signalling the panel's event; any exception is shown in a message box.
 */
using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;

namespace EmailParserFrontendApp.Tabs.Sources
{
    [ComVisible(true)]
    public class ScriptManager
    {
        private PanelEmailViewer the_panel;

        public ScriptManager(PanelEmailViewer the_panel)
        {
            this.the_panel = the_panel;

        }
        public void SelectedHTMLElement(string html_tag_xpath)
        {
            try
            {
                // The value is stored before Set so whatever responds to the signal reads the new
                // XPath.
                the_panel.selected_html_xpath = html_tag_xpath;
                the_panel.event_selected_html.Set();
            } catch (Exception e)
            {
                MessageBoxResult result = MessageBox.Show(e.Message);
            }
        }
    }
}
