using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Threading;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Sources;
using Newtonsoft.Json.Linq;

namespace EmailParserBackendApi.InternalServices
{
    /// <summary>
    /// Runs the OAuth 2.0 authorization code flow for Gmail, Google Sheets and Microsoft Graph, and
    /// renews the stored access tokens. A single worker waits at a time: it listens on a free
    /// loopback port for the browser's redirect, exchanges the code for tokens and keeps them in
    /// ItemsStore.oauth_credentials, per email address and service type.
    /// </summary>
    public static class OAuthHandler
    {
        // Set by Program, so that new tokens get saved with the settings.
        public static ManualResetEvent settings_not_saved_flag;

        // How long the worker waits for the browser before giving up.
        private static readonly TimeSpan max_wait_for_authorization = TimeSpan.FromMinutes(10);

        private const string google_scope_gmail = "https://mail.google.com/";
        private const string google_scope_sheets = "https://www.googleapis.com/auth/spreadsheets https://www.googleapis.com/auth/drive.file";
        private const string microsoft_scope_graph = "offline_access https://graph.microsoft.com/Mail.ReadWrite";

        private static object mutex_worker = new object();
        private static object mutex_tokens = new object();
        private static Thread worker;
        private static ManualResetEvent cancel_worker_flag;

        public static bool IsWorkerBusy()
        {
            lock (mutex_worker)
            {
                return worker != null && worker.IsAlive;
            }
        }

        public static void CancelWorker()
        {
            lock (mutex_worker)
            {
                if (cancel_worker_flag != null) cancel_worker_flag.Set();
            }
        }

        public static string StartOAuthGmail(string email)
        {
            return StartOAuth(email, OAuthServiceType.GMail);
        }

        public static string StartOAuthGoogleSheets(string email)
        {
            return StartOAuth(email, OAuthServiceType.GoogleSheets);
        }

        public static string StartOAuthOffice365(string email)
        {
            return StartOAuth(email, OAuthServiceType.MicrosoftGraph);
        }

        // A token counts as expired one minute before its expiration time. An address with no
        // stored token counts as expired too.
        public static bool IsAccessTokenExpired(string email, OAuthServiceType service_type)
        {
            var credential = GetStoredCredential(email, service_type);
            if (credential == null || string.IsNullOrEmpty(credential.access_token)) return true;
            return DateTime.UtcNow > credential.access_token_expiration_time.AddMinutes(-1);
        }

        public static void RenewAccessToken(string email, OAuthServiceType service_type)
        {
            lock (mutex_tokens)
            {
                var credential = GetStoredCredential(email, service_type);
                if (credential == null || string.IsNullOrEmpty(credential.refresh_token))
                {
                    throw new Exception("The account " + email + " is not authorized, or has no refresh token: please authorize it again.");
                }

                OutputHandler.SendMessage("[oauth] renewing the access token of " + email + " (" + service_type + ")", OutputHandler.MessageType.debug);
                var form = new Dictionary<string, string>
                {
                    { "grant_type", "refresh_token" },
                    { "refresh_token", credential.refresh_token },
                };
                var token_response = RequestToken(service_type, form);

                // The provider may or may not send a new refresh token; the old one stays otherwise.
                StoreCredential(email, service_type, token_response, credential.refresh_token);
            }
        }

        private static string StartOAuth(string email, OAuthServiceType service_type)
        {
            if (string.IsNullOrWhiteSpace(email))
            {
                throw new Exception("Please enter the email address of the account to authorize.");
            }

            lock (mutex_worker)
            {
                // A new flow replaces one that is still waiting.
                if (worker != null && worker.IsAlive)
                {
                    cancel_worker_flag.Set();
                    worker.Join(5000);
                }

                int port = GetFreeLoopbackPort();
                string redirect_uri = "http://127.0.0.1:" + port + "/";
                string state = Guid.NewGuid().ToString("N");

                var listener = new HttpListener();
                listener.Prefixes.Add(redirect_uri);
                try
                {
                    listener.Start();
                }
                catch (HttpListenerException)
                {
                    // Windows lets a user without administrator rights listen on "localhost" only.
                    listener.Close();
                    redirect_uri = "http://localhost:" + port + "/";
                    listener = new HttpListener();
                    listener.Prefixes.Add(redirect_uri);
                    listener.Start();
                }

                string authorize_url = BuildAuthorizeUrl(email, service_type, redirect_uri, state);
                var cancel_flag = new ManualResetEvent(false);
                cancel_worker_flag = cancel_flag;
                worker = new Thread(() => RunWorker(email, service_type, listener, redirect_uri, state, cancel_flag));
                worker.IsBackground = true;
                worker.Name = "OAuth worker";
                worker.Start();

                try
                {
                    System.Diagnostics.Process.Start(authorize_url);
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage("[oauth] could not open the browser: " + e.Message + ". Open this address to authorize: " + authorize_url, OutputHandler.MessageType.debug);
                }

                return authorize_url;
            }
        }

        private static void RunWorker(string email, OAuthServiceType service_type, HttpListener listener, string redirect_uri, string state, ManualResetEvent cancel_flag)
        {
            try
            {
                OutputHandler.SendMessage("[oauth] waiting for the authorization of " + email + " (" + service_type + ") at " + redirect_uri, OutputHandler.MessageType.debug);
                DateTime deadline = DateTime.UtcNow + max_wait_for_authorization;
                while (true)
                {
                    var pending_context = listener.BeginGetContext(null, null);
                    TimeSpan time_left = deadline - DateTime.UtcNow;
                    if (time_left < TimeSpan.Zero) time_left = TimeSpan.Zero;
                    int signaled = WaitHandle.WaitAny(new WaitHandle[] { cancel_flag, pending_context.AsyncWaitHandle }, time_left);
                    if (signaled != 1)
                    {
                        OutputHandler.SendMessage(signaled == 0 ? "[oauth] authorization cancelled" : "[oauth] authorization timed out", OutputHandler.MessageType.debug);
                        return;
                    }

                    var context = listener.EndGetContext(pending_context);
                    string code = context.Request.QueryString["code"];
                    string error = context.Request.QueryString["error"];
                    string returned_state = context.Request.QueryString["state"];

                    // Requests without a code or an error (a favicon, for example) are not the redirect.
                    if (code == null && error == null)
                    {
                        Reply(context, 404, "Not found.");
                        continue;
                    }

                    if (error != null || returned_state != state)
                    {
                        string reason = error ?? "the answer does not match the request";
                        Reply(context, 400, "The authorization failed: " + reason + ". You can close this window.");
                        OutputHandler.SendMessage("[oauth] authorization failed: " + reason, OutputHandler.MessageType.debug);
                        return;
                    }

                    try
                    {
                        var form = new Dictionary<string, string>
                        {
                            { "grant_type", "authorization_code" },
                            { "code", code },
                            { "redirect_uri", redirect_uri },
                        };
                        JObject token_response;
                        lock (mutex_tokens)
                        {
                            token_response = RequestToken(service_type, form);
                            StoreCredential(email, service_type, token_response, null);
                        }
                        Reply(context, 200, "The authorization is complete. You can close this window.");
                        OutputHandler.SendMessage("[oauth] " + email + " authorized (" + service_type + ")", OutputHandler.MessageType.debug);
                    }
                    catch (Exception e)
                    {
                        Reply(context, 500, "The authorization failed: " + e.Message + ". You can close this window.");
                        OutputHandler.SendMessage("[oauth] token exchange failed: " + e.Message, OutputHandler.MessageType.debug);
                    }
                    return;
                }
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage("[oauth] " + e.Message, OutputHandler.MessageType.debug);
            }
            finally
            {
                try { listener.Close(); } catch { }
            }
        }

        private static void Reply(HttpListenerContext context, int status_code, string text)
        {
            try
            {
                byte[] body = System.Text.Encoding.UTF8.GetBytes("<html><body><p>" + WebUtility.HtmlEncode(text) + "</p></body></html>");
                context.Response.StatusCode = status_code;
                context.Response.ContentType = "text/html; charset=utf-8";
                context.Response.ContentLength64 = body.Length;
                context.Response.OutputStream.Write(body, 0, body.Length);
                context.Response.OutputStream.Close();
            }
            catch { }
        }

        private static int GetFreeLoopbackPort()
        {
            var tcp_listener = new TcpListener(IPAddress.Loopback, 0);
            tcp_listener.Start();
            int port = ((IPEndPoint)tcp_listener.LocalEndpoint).Port;
            tcp_listener.Stop();
            return port;
        }

        private static bool IsGoogle(OAuthServiceType service_type)
        {
            return service_type == OAuthServiceType.GMail || service_type == OAuthServiceType.GoogleSheets;
        }

        private static string GetSetting(string key, string default_value)
        {
            string value = ConfigurationManager.AppSettings[key];
            return string.IsNullOrWhiteSpace(value) ? default_value : value;
        }

        private static string BuildAuthorizeUrl(string email, OAuthServiceType service_type, string redirect_uri, string state)
        {
            var query = new Dictionary<string, string>();
            string authorize_uri;
            if (IsGoogle(service_type))
            {
                authorize_uri = GetSetting("GoogleAuthorizeUri", "https://accounts.google.com/o/oauth2/v2/auth");
                query["client_id"] = Strings.Pq;
                query["scope"] = service_type == OAuthServiceType.GMail ? google_scope_gmail : google_scope_sheets;
                // offline access and the consent prompt make Google send a refresh token every time.
                query["access_type"] = "offline";
                query["prompt"] = "consent";
            }
            else
            {
                authorize_uri = GetSetting("MicrosoftAuthorizeUri", "https://login.microsoftonline.com/common/oauth2/v2.0/authorize");
                query["client_id"] = GetSetting("MicrosoftClientId", "");
                query["scope"] = microsoft_scope_graph;
                query["response_mode"] = "query";
            }
            query["response_type"] = "code";
            query["redirect_uri"] = redirect_uri;
            query["state"] = state;
            query["login_hint"] = email;

            return authorize_uri + (authorize_uri.Contains("?") ? "&" : "?")
                + string.Join("&", query.Select(p => p.Key + "=" + Uri.EscapeDataString(p.Value)));
        }

        // Posts the form (plus the client id and, for Google, the client secret) to the token
        // address and returns the JSON answer; an error answer throws.
        private static JObject RequestToken(OAuthServiceType service_type, Dictionary<string, string> form)
        {
            string token_uri;
            if (IsGoogle(service_type))
            {
                token_uri = GetSetting("GoogleTokenUri", "https://oauth2.googleapis.com/token");
                form["client_id"] = Strings.Pq;
                form["client_secret"] = Strings.Po;
            }
            else
            {
                token_uri = GetSetting("MicrosoftTokenUri", "https://login.microsoftonline.com/common/oauth2/v2.0/token");
                form["client_id"] = GetSetting("MicrosoftClientId", "");
                form["scope"] = microsoft_scope_graph;
            }

            using (var http_client = new HttpClient())
            using (var response = http_client.PostAsync(token_uri, new FormUrlEncodedContent(form)).Result)
            {
                string response_text = response.Content.ReadAsStringAsync().Result;
                JObject answer;
                try
                {
                    answer = JObject.Parse(response_text);
                }
                catch
                {
                    throw new Exception("The token address answered HTTP " + (int)response.StatusCode + " without a token.");
                }
                if (!response.IsSuccessStatusCode || answer["access_token"] == null)
                {
                    string error = (string)answer["error_description"] ?? (string)answer["error"] ?? ("HTTP " + (int)response.StatusCode);
                    throw new Exception("The token request failed: " + error);
                }
                return answer;
            }
        }

        private static void StoreCredential(string email, OAuthServiceType service_type, JObject token_response, string previous_refresh_token)
        {
            DateTime now = DateTime.UtcNow;
            int expires_in = token_response["expires_in"] != null ? (int)token_response["expires_in"] : 3600;
            var credential = new OAuthStoreElement
            {
                service_type = service_type,
                email_address = email,
                access_token = (string)token_response["access_token"],
                refresh_token = (string)token_response["refresh_token"] ?? previous_refresh_token,
                access_token_issue_time = now,
                access_token_expiration_time = now.AddSeconds(expires_in),
            };

            // Replace whatever is stored for this address and service.
            foreach (var old_credential in ItemsStore.oauth_credentials.Where(c => c.email_address != null && c.email_address.Equals(email) && c.service_type == service_type).ToList())
            {
                ItemsStore.oauth_credentials.Remove(old_credential);
            }
            ItemsStore.oauth_credentials.Add(credential);

            if (settings_not_saved_flag != null) settings_not_saved_flag.Set();
        }

        private static OAuthStoreElement GetStoredCredential(string email, OAuthServiceType service_type)
        {
            return ItemsStore.oauth_credentials.FirstOrDefault(c => c.email_address != null && c.email_address.Equals(email) && c.service_type == service_type);
        }
    }
}
