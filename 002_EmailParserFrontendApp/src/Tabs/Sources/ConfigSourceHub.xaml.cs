/*
 * A sub-panel holding only its markup; its DataContextChanged handler is empty and changes
 * nothing.
 */
using System.Windows;

namespace EmailParserFrontendApp.Tabs.Sources
{
  public partial class ConfigSourceHub : EpItemSubPanel
  {
    public ConfigSourceHub()
    {
      InitializeComponent();
    }

    private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
    }
  }
}
