/*
 * Configures a Gmail source: on each DataContext change the embedded OAuth panel gets an icon, the
 * item id and two callbacks. After authorization a worker thread checks the source status and,
 * unless it reports success, resets the source and tells the main window to refresh. The label
 * dialog fills the label box.
 */
using System;
using System.Windows;
using System.Windows.Media.Imaging;

using EmailParserFrontendApp.ApiClient;
using EmailParserFrontendApp.ApiClient.Model.Sources;
using EmailParserFrontendApp.ApiClient.Model;

using System.Threading.Tasks;

namespace EmailParserFrontendApp.Tabs.Sources
{
  public partial class ConfigSourceGmail : EpItemSubPanel
  {
    public ConfigSourceGmail()
    {
      InitializeComponent();
    }

    private void EpItemSubPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
    {
      if (e.NewValue == null)
        return;

      // Any failure, such as a context that is not an Item, is swallowed and leaves the previous
      // OAuth parameters in place.
      try
      {
        var image = new BitmapImage();
        image.BeginInit();
        image.UriSource = new Uri("Gmail/gmail_64x64.png", UriKind.Relative);
        image.EndInit();

        panel_oauth.control_parameters = new OAuthPanel.OAuthPanelParameters()
        {
          service_name = "GMail",
          image_source_of_service_icon = image,
          url_remove_auth = "https://emailparser-helpers.example/redirect_apps/revoke_permissions_page_gmail.htm",
          item_id = (e.NewValue as Item).id,
          service_type = OAuthServiceType.GMail,
          GetAccountEmailAddress = GetAccountEmailAddress,
          OnAuthorized = OnAuthorized,
          waiting_for_authorization_extra_info = "IMPORTANT: While your OAuth application is not reviewed by Google, you will see a notification stating that the app is not certified. Don't worry, just follow the steps to allow access."
        };
      }
      catch { }
    }

    public void OnAuthorized()
    {
      // The id is read before the task starts, because the worker thread cannot read DataContext.
      var id = (this.DataContext as SourceGmail).id;

      Task.Run(() =>
      {
        try
        {
          var status = Proxy.client.GetSourceStatus(id);
          // Any status not starting with SUCCESS triggers a reset; exceptions from either call end
          // the task silently.
          if(!status.StartsWith("SUCCESS"))
          {
            Proxy.client.ResetSource(id);
            // Finding the window needs the UI thread, so signalling the refresh event goes through
            // the dispatcher.
            Dispatcher.Invoke(() =>
            {
              try
              {
                var main_window = Window.GetWindow(this) as MainWindow;
                if (main_window != null)
                  main_window.force_output_and_event_refresh.Set();
              }
              catch { }
            });
          }
        }
        catch { }
      });
    }

    public string GetAccountEmailAddress()
    {
      string returned = "";
      // Invoke blocks until the UI thread has read the item name; on failure the empty string is
      // returned.
      Dispatcher.Invoke( () =>
      {
        try
        {
          var item = this.DataContext as SourceGmail;
          returned = item.name;
        }
        catch { }
      });

      return returned;
    }

    private void button_browse_label_Click(object sender, RoutedEventArgs e)
    {
      var dlg = new BrowseGmailLabelsDialog(this.DataContext as SourceGmail, textbox_gmail_label.Text);
      dlg.Owner = Window.GetWindow(this);
      var res1 = dlg.ShowDialog();

      // The label box changes only when the dialog closed with true.
      if(dlg.DialogResult.HasValue)
      {
        if(dlg.DialogResult.Value)
        {
          textbox_gmail_label.Text = dlg.currently_selected_label;
        }
      }
    }

    public override void Closing()
    {
      base.Closing();
      panel_email_source_status_indicator.Closing();
    }
  }
}
