/*
 * Edits the SourceExchange item held in DataContext and fills the gaps bindings leave: the
 * password box is loaded from the item when the context changes and written back on edits after
 * load. A folder dialog and two menu shortcuts write chosen values to both the controls and the
 * item. Help links open pages in the default browser, and closing also closes the embedded status
 * indicator.
 */
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

using EmailParserFrontendApp.ApiClient.Model.Sources;

namespace EmailParserFrontendApp.Tabs.Sources
{
  public partial class ConfigSourceExchange : EpItemSubPanel
  {

    public ConfigSourceExchange()
    {
      InitializeComponent();
    }

    private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      // The exact-type check skips null and every other type, subclasses of SourceExchange
      // included.
      if (e.NewValue == null || e.NewValue.GetType() != typeof(SourceExchange))
        return;

      var exchange = e.NewValue as SourceExchange;
      // PasswordBox.Password is not a dependency property, so it is copied from the item by hand.
      passwordbox_password.Password = exchange.password;
    }

    private void passwordbox_password_PasswordChanged(object sender, RoutedEventArgs e)
    {
      // Changes raised before the control has loaded are not written back; later edits go to the
      // item, and a missing or non-Exchange DataContext is absorbed by the empty catch.
      if (!IsLoaded)
        return;
      try
      {
        (DataContext as SourceExchange).password = passwordbox_password.Password;
      }
      catch
      {

      }
    }

    private void button_browse_folders_Click(object sender, RoutedEventArgs e)
    {
      var dlg = new BrowseExchangeFoldersDialog(DataContext as SourceExchange, textblock_inbox_folder.Text);
      dlg.Owner = Window.GetWindow(this);
      var res = dlg.ShowDialog();

      // A non-empty selection is copied to the text block and the item only when the dialog
      // closed with true.
      if (res == true && dlg.currently_selected_folder.Length > 0)
      {
        textblock_inbox_folder.Text = dlg.currently_selected_folder;
        (DataContext as SourceExchange).inbox_folder = dlg.currently_selected_folder;
      }
    }

    private void Hyperlink_help_finding_ews_url_Click(object sender, RoutedEventArgs e)
    {
      Process.Start("https://blog.codetwo.com/admin-blog/find-outlook-web-access-url-microsoft-exchange-autodiscovery/");
    }

    private void Menu_item_i_am_using_outlook_com_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        // Sets the EWS URL on both control and item; the user name is prefilled from the item name
        // only when the box is blank and the name is not, which also turns off default credentials
        // and moves focus to the password box.
        var item = DataContext as SourceExchange;
        textbox_ews_url.Text = "https://outlook.office365.com/EWS/Exchange.asmx";
        item.exchange_web_service_url = textbox_ews_url.Text;
        if (string.IsNullOrWhiteSpace(textbox_user_name.Text))
        {
          if (!string.IsNullOrWhiteSpace(item.name))
          {
            textbox_user_name.Text = item.name;
            item.user_name = item.name;
            item.use_default_credentials = false;
            passwordbox_password.Focus();
          }
        }
      }
      catch
      {
        // A null DataContext makes the item assignment throw after the URL box has already
        // changed, and the handler leaves quietly.
        return;
      }
    }

    private void hyperlink_help_email_filter_Click(object sender, RoutedEventArgs e)
    {
      Process.Start("https://emailparser-wiki.example/Exchange-email-source#helpful-links");
    }

    private void Menu_item_i_am_using_office_365_Click(object sender, RoutedEventArgs e)
    {
      try
      {
        var item = DataContext as SourceExchange;
        textbox_ews_url.Text = "https://outlook.office365.com/EWS/Exchange.asmx";
        item.exchange_web_service_url = textbox_ews_url.Text;
        if (string.IsNullOrWhiteSpace(textbox_user_name.Text))
        {
          if (!string.IsNullOrWhiteSpace(item.name))
          {
            textbox_user_name.Text = item.name;
            item.user_name = item.name;
            item.use_default_credentials = false;
            passwordbox_password.Focus();
          }
        }
      }
      catch
      {
        return;
      }
    }

    public override void Closing()
    {
      // The base panel closes before the embedded status indicator does.
      base.Closing();
      panel_email_source_status_indicator.Closing();
    }

    private void hyperlink_help_go_to_ms_connectivity_website_Click(object sender, RoutedEventArgs e)
    {
      var proc = Process.Start("https://testconnectivity.microsoft.com/tests/O365Connectivity");
    }
  }
}
