using EmailParserFrontendApp.ApiClient.Model.Sources;
using EmailParserFrontendApp.ApiClient;
using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.InternalServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;

namespace EmailParserFrontendApp.Tabs.Sources
{
    /// <summary>
    /// Interaction logic for ConfigSourceOffice365.xaml
    /// </summary>
    public partial class ConfigSourceOffice365 : EpItemSubPanel
    {
        public ConfigSourceOffice365()
        {
            InitializeComponent();
        }

        private void EpItemSubPanel_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // We're forced to do this here because we can't actually call the GetAccountEmailAddress, OnAuthorized until we have the data context being set properly (which it is not immediately)
            if (e.NewValue == null) return;
            try
            {
                BitmapImage bitmap = new BitmapImage();
                bitmap.BeginInit();
                bitmap.UriSource = new Uri("/ImageResources/Icon_Email/Sources/office365.png", UriKind.Relative);
                bitmap.EndInit();

                // If the new DataContext isn't an Item, the cast yields null and the exception is
                // swallowed, leaving the OAuth panel unconfigured.
                panel_oauth.control_parameters = new OAuthPanel.OAuthPanelParameters
                {
                    service_name = "Microsoft Office 365",
                    image_source_of_service_icon = bitmap,
                    url_remove_auth = "users/~me/delete_source_auth",
                    item_id = (e.NewValue as Item).id, // this way of passing an Item instead of an SourceImap object is questionable, but eh
                    service_type = OAuthServiceType.MicrosoftGraph,
                    GetAccountEmailAddress = GetAccountEmailAddress,
                    OnAuthorized = OnAuthorized,
                    waiting_for_authorization_extra_info = @"You will be asked to sign in to your Microsoft account.
If you have enabled two-factor-authentication with Microsoft (it's a good idea) then you'll be asked for a code that's generated from the mobile authenticator app.
Finally, you'll likely be asked to confirm that you trust the application to look at your emails.
These authorization questions will only happen once to allow EmailParser to have permission to access your inbox folders."
                };

                // this is required so that oauth control is refreshed when source gets renamed
                ItemsStore.SourcesFiltersParsersFieldsOrActionsListHaveChanged += UpdateOAuthControlIfItemChanged;
            }
            catch { }
        }

        private void UpdateOAuthControlIfItemChanged(object sender, List<(object, EventArgs)> accumulated_list_change_events)
        {
            try
            {
                // Matches by id, so changes to other sources don't refresh this panel.
                if (accumulated_list_change_events.Any(obj => obj.Item1 is SourceOffice365 && (obj.Item1 as SourceOffice365).id == (this.DataContext as SourceOffice365).id))
                {
                    panel_oauth.EmailAddressChanged(); // this forces the text status of the current oauth status to be refreshed because we just renamed this item. This is required because the /get_source_status endpoint - using the imap_sender_email_address rather than the Item's name - completely relies on the EmailParser client user editing all Office 365 inboxes names in order to keep this relationship healthy
                }
            }
            catch { }
        }

        // Passed in to generic OAuth control
        public string GetAccountEmailAddress()
        {
            // Stays empty when DataContext isn't a SourceOffice365, since that exception is
            // swallowed.
            string returned = "";
            // Invoke blocks until the delegate has run, so returned is already set by the time it
            // is returned.
            this.Dispatcher.Invoke(() => // we do this because we need to run this in STA thread because we're dealing with bound data here
            {
                try
                {
                    SourceOffice365 ls = this.DataContext as SourceOffice365;
                    returned = ls.name; // we want to use the Item's name to serve as the account email address, because other sources don't have access to actual email addresses at all (mostly because they're unnecessary in the UI)
                }
                catch { }
            });
            return returned;
        }

        // Passed in to generic OAuth control
        public void OnAuthorized()
        {
            // The id is read here on the UI thread, because DataContext can't be read from the
            // background task below.
            int id = (this.DataContext as SourceOffice365).id;

            Task.Run(() =>
            {
                try
                {
                    // Only reset once the status no longer starts with the waiting marker; while
                    // sign-in is still pending, the source is left as it is.
                    if (!Proxy.client.GetSourceStatus(id).StartsWith("<WaitingForAuthorizationToComplete_ApiException>"))
                    {
                        Proxy.client.ResetSource(id);

                        this.Dispatcher.Invoke(() =>
                        {
                            try
                            {
                                MainWindow mw = Window.GetWindow(this) as MainWindow;
                                // GetWindow gives null, or a window of another type, when the
                                // panel isn't hosted in the main window; the refresh is then
                                // skipped.
                                if (mw != null)
                                    mw.force_output_and_event_refresh.Set();
                            }
                            catch { }
                        });
                    }
                }
                catch { }
            });
        }

        private void button_browse_folders_Click(object sender, RoutedEventArgs e)
        {
            SourceOffice365 o = (this.DataContext as SourceOffice365);
            BrowseOffice365FoldersDialog bof = new BrowseOffice365FoldersDialog(o, new Office365FolderInfo { display_name = o.inbox_folder_display_name, entity_id = o.inbox_folder_entity_id })
            {
                Owner = Window.GetWindow(this)
            };
            bool? result = bof.ShowDialog();
            // DialogResult is null when the dialog was closed without a choice; only true applies
            // the selection.
            if (bof.DialogResult != null && bof.DialogResult == true) // otherwise the dialog was closed
            {
                // Entity id and display name are stored together so the two always describe the
                // same folder.
                o.inbox_folder_entity_id = bof.currently_selected_folder.entity_id;
                o.inbox_folder_display_name = bof.currently_selected_folder.display_name;
                // The binding is OneWay, so the textbox is re-read from the source here to show
                // the new name.
                textbox_office365_folder.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            }
        }

        public override void Closing()
        {
            // Unsubscribe so the store no longer calls into this panel after it closes.
            ItemsStore.SourcesFiltersParsersFieldsOrActionsListHaveChanged -= UpdateOAuthControlIfItemChanged;

            base.Closing();
            panel_email_source_status_indicator.Closing();
        }
    }
}
