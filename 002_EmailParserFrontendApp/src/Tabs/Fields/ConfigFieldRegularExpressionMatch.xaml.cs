using System.Diagnostics;
using System.Windows;

namespace EmailParserFrontendApp.Tabs.Fields
{
    /// <summary>
    /// Editor of a FieldRegExp, bound to the field PanelField passes down as DataContext.
    /// </summary>
    public partial class ConfigFieldRegularExpressionMatch : EpItemSubPanel
    {
        public ConfigFieldRegularExpressionMatch()
        {
            InitializeComponent();
        }

        private void hyperlink_regular_expression_help_Click(object sender, RoutedEventArgs e)
        {
            Process.Start("https://stackoverflow.com/questions/4736/learning-regular-expressions");
        }
    }
}
