using EmailParserFrontendApp.ApiClient;
using EmailParserFrontendApp.ApiClient.Model;
using System;
using System.Diagnostics;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace EmailParserFrontendApp.Tabs.Sources
{
    /// <summary>
    /// Shows whether the backend holds an OAuth authorization for an item (Gmail and Office 365
    /// sources) and runs the authorization: StartOAuthFlow makes the backend open the sign-in,
    /// the state is then polled with BeginTaskCheckOAuthState / GetTaskRestultCheckOAuthState
    /// until it is authorized (then OnAuthorized is called) or the user cancels
    /// (CancelOAuthWaitingForAuthorization).
    /// </summary>
    public partial class OAuthPanel : UserControl
    {
        /// <summary>
        /// Everything the panel needs from the source editor that hosts it.
        /// </summary>
        public class OAuthPanelParameters
        {
            public string service_name;
            public ImageSource image_source_of_service_icon;
            public string url_remove_auth;
            public int item_id;
            public OAuthServiceType service_type;
            /// <summary>
            /// May be called from any thread.
            /// </summary>
            public Func<string> GetAccountEmailAddress;
            public System.Action OnAuthorized;
            public string waiting_for_authorization_extra_info;
        }

        private OAuthPanelParameters parameters;
        /// <summary>
        /// The sign-in address StartOAuthFlow answered with; the backend opens it itself.
        /// </summary>
        private string sign_in_url;
        /// <summary>
        /// Each check or flow gets a new source; replacing it stops the previous one's polling.
        /// </summary>
        private CancellationTokenSource polling_cancellation = new CancellationTokenSource();

        public OAuthPanel()
        {
            InitializeComponent();
        }

        public OAuthPanelParameters control_parameters
        {
            get { return parameters; }
            set
            {
                parameters = value;
                this.image_service_icon.Source = value.image_source_of_service_icon;
                this.textblock_service_name.Text = value.service_name;
                this.textblock_waiting_extra_info.Text = value.waiting_for_authorization_extra_info;
                CheckState();
            }
        }

        /// <summary>
        /// The account is the item's name, so a rename changes which authorization applies.
        /// </summary>
        public void EmailAddressChanged()
        {
            CheckState();
        }

        private void CheckState()
        {
            if (parameters == null) { return; }
            var token = RestartPolling();
            ShowState(null, "Checking the authorization...");
            var p = parameters;
            Task.Run(() => FollowState(p, token, false));
        }

        /// <summary>
        /// Polls the state every 2 s while the backend waits for the browser and shows it. When
        /// an authorization that was being waited for arrives, OnAuthorized is called.
        /// </summary>
        private void FollowState(OAuthPanelParameters p, CancellationToken token, bool was_waiting)
        {
            try
            {
                while (!token.IsCancellationRequested)
                {
                    OAuthState state;
                    try { state = GetOAuthState(p.item_id, token); }
                    catch (TimeoutException) { continue; }

                    Dispatcher.Invoke(() => { if (!token.IsCancellationRequested) { ShowState(state, null); } });
                    if (state != OAuthState.waiting_from_authorization_in_browser)
                    {
                        // The editors read their DataContext in OnAuthorized, so it runs on the UI thread.
                        if (was_waiting && state == OAuthState.authorized && p.OnAuthorized != null)
                        {
                            Dispatcher.Invoke(() => p.OnAuthorized());
                        }
                        return;
                    }
                    was_waiting = true;
                    token.WaitHandle.WaitOne(2000);
                }
            }
            catch (OperationCanceledException) { }
            catch (Exception ex)
            {
                Dispatcher.Invoke(() => { if (!token.IsCancellationRequested) { ShowState(null, "Could not check the authorization: " + ex.Message); } });
            }
        }

        /// <summary>
        /// One BeginTaskCheckOAuthState task, polled every second while it runs (the backend may
        /// take up to 16 s for a freshly issued token).
        /// </summary>
        private static OAuthState GetOAuthState(int item_id, CancellationToken token)
        {
            int task_id = Proxy.client.BeginTaskCheckOAuthState(item_id);
            while (true)
            {
                var task = Proxy.client.GetTaskRestultCheckOAuthState(task_id);
                if (task.status == ApiClient.Model.TaskStatus.Errored)
                {
                    throw new Exception(task.error_message);
                }
                if (task.status != ApiClient.Model.TaskStatus.Running)
                {
                    return task.result;
                }
                if (token.WaitHandle.WaitOne(1000))
                {
                    throw new OperationCanceledException();
                }
            }
        }

        private void button_authorize_Click(object sender, RoutedEventArgs e)
        {
            if (parameters == null) { return; }
            var p = parameters;
            var token = RestartPolling();
            this.textblock_open_sign_in_page.Visibility = Visibility.Collapsed;
            ShowState(OAuthState.waiting_from_authorization_in_browser, null);

            Task.Run(() =>
            {
                try
                {
                    string email_address = p.GetAccountEmailAddress();
                    // The backend may keep this call until the sign-in ends; if it outlasts the
                    // client's timeout the state polling below still follows the flow.
                    string answer = Proxy.client.StartOAuthFlow(email_address, p.service_type);
                    if (!string.IsNullOrEmpty(answer) && (answer.StartsWith("http://") || answer.StartsWith("https://")))
                    {
                        Dispatcher.Invoke(() =>
                        {
                            sign_in_url = answer;
                            this.textblock_open_sign_in_page.Visibility = Visibility.Visible;
                        });
                    }
                }
                catch (TimeoutException) { }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() => { if (!token.IsCancellationRequested) { ShowState(null, "The authorization failed: " + ex.Message); } });
                    return;
                }
                FollowState(p, token, true);
            });
        }

        /// <summary>
        /// For a backend that cannot show a browser to the user (e.g. running as a service).
        /// </summary>
        private void hyperlink_open_sign_in_page_Click(object sender, RoutedEventArgs e)
        {
            if (!string.IsNullOrEmpty(sign_in_url)) { Process.Start(sign_in_url); }
        }

        private void button_cancel_waiting_Click(object sender, RoutedEventArgs e)
        {
            RestartPolling();
            Task.Run(() =>
            {
                try { Proxy.client.CancelOAuthWaitingForAuthorization(); }
                catch { }
                Dispatcher.Invoke(() => CheckState());
            });
        }

        private void hyperlink_remove_authorization_Click(object sender, RoutedEventArgs e)
        {
            if (parameters == null || string.IsNullOrEmpty(parameters.url_remove_auth)) { return; }
            // Authorizations are revoked at the provider; a relative address has no page to open.
            if (Uri.TryCreate(parameters.url_remove_auth, UriKind.Absolute, out Uri uri))
            {
                Process.Start(uri.ToString());
            }
            else
            {
                _ = MessageBox.Show("Remove this application's access in the security settings of your " + parameters.service_name + " account, then check again.");
            }
        }

        private void hyperlink_check_again_Click(object sender, RoutedEventArgs e)
        {
            CheckState();
        }

        /// <summary>
        /// Shows one of the three parts for a state; a null state shows only the message.
        /// </summary>
        private void ShowState(OAuthState? state, string message)
        {
            this.stackpanel_not_authorized.Visibility = Visibility.Collapsed;
            this.textblock_authorized.Visibility = Visibility.Collapsed;
            this.stackpanel_waiting.Visibility = Visibility.Collapsed;

            string account = "";
            try { account = parameters.GetAccountEmailAddress(); } catch { }

            switch (state)
            {
                case OAuthState.authorized:
                    this.textblock_state.Text = "Authorized to access " + account + ".";
                    this.textblock_authorized.Visibility = Visibility.Visible;
                    break;
                case OAuthState.not_authorized:
                case OAuthState.no_refresh_token:
                    this.textblock_state.Text = "Not authorized to access " + account + " yet. Name this item after the account's email address, then authorize.";
                    this.stackpanel_not_authorized.Visibility = Visibility.Visible;
                    break;
                case OAuthState.waiting_from_authorization_in_browser:
                    this.textblock_state.Text = "Authorizing " + account + "...";
                    this.stackpanel_waiting.Visibility = Visibility.Visible;
                    break;
                default:
                    this.textblock_state.Text = message;
                    this.stackpanel_not_authorized.Visibility = Visibility.Visible;
                    break;
            }
        }

        private CancellationToken RestartPolling()
        {
            polling_cancellation.Cancel();
            polling_cancellation = new CancellationTokenSource();
            return polling_cancellation.Token;
        }

        /// <summary>
        /// A tab switch unloads the panel and stops its polling; coming back checks again.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            CheckState();
        }

        private void UserControl_Unloaded(object sender, RoutedEventArgs e)
        {
            polling_cancellation.Cancel();
        }
    }
}
