using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.ServiceModel;
using System.Threading;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Actions;
using EmailParserBackendApi.Model.Sources;
using Newtonsoft.Json.Linq;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// Google sign-in, the Gmail source and the Google Sheets action, through Api.Service and the
    /// items as the program drives them, against the cloud stand-in.
    /// </summary>
    public class GoogleTests : IClassFixture<CloudStandInServer>, IDisposable
    {
        private readonly CloudStandInServer server;
        private readonly Api.Service service;
        private readonly List<int> added_items = new List<int>();

        public GoogleTests(CloudStandInServer server)
        {
            TestEnvironment.EnsureInitialized();
            this.server = server;
            string base_address = server.Start();
            TestEnvironment.SetAppSetting("GoogleAuthorizeUri", base_address + "/o/oauth2/v2/auth");
            TestEnvironment.SetAppSetting("GoogleTokenUri", base_address + "/token");
            TestEnvironment.SetAppSetting("GmailApiBaseUri", base_address + "/");
            TestEnvironment.SetAppSetting("GmailApiBatchUri", base_address + "/batch/gmail/v1");
            TestEnvironment.SetAppSetting("DriveApiBaseUri", base_address + "/drive/v3/");
            TestEnvironment.SetAppSetting("SheetsApiBaseUri", base_address + "/");
            service = new Api.Service() { settings_not_saved_flag = new ManualResetEvent(false) };
            OAuthHandler.settings_not_saved_flag = service.settings_not_saved_flag;
        }

        public void Dispose()
        {
            OAuthHandler.CancelWorker();
            service.DeleteItems(added_items);
        }

        // ---- helpers ----

        private static string NewAccount()
        {
            return "u" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        }

        private SourceGmail AddGmailSource(string account, string label = "")
        {
            var source = new SourceGmail() { id = service.GetNewId(), name = account, label = label, enabled = true };
            service.AddItems(ListType.sources, new List<Item>() { source });
            added_items.Add(source.id);
            return source;
        }

        private ActionInsertToGoogleSheet AddSheetsAction(string account, int fed_by = 0)
        {
            var action = new ActionInsertToGoogleSheet() { id = service.GetNewId(), email_address = account, enabled = true, apply_to_output_from_id = fed_by };
            service.AddItems(ListType.actions, new List<Item>() { action });
            added_items.Add(action.id);
            return action;
        }

        /// <summary>Plays the browser: opens the sign-in address and follows its redirect to the backend's listener.</summary>
        private static string FollowSignIn(string authorize_url)
        {
            using (var browser = new HttpClient(new HttpClientHandler() { AllowAutoRedirect = false }))
            {
                var sign_in = browser.GetAsync(authorize_url).Result;
                Assert.Equal(HttpStatusCode.Found, sign_in.StatusCode);
                return browser.GetStringAsync(sign_in.Headers.Location).Result;
            }
        }

        private void SignIn(string account, OAuthServiceType service_type)
        {
            string page = FollowSignIn(service.StartOAuthFlow(account, service_type));
            Assert.Contains("authorization is complete", page);
            Assert.True(WaitFor(() => !OAuthHandler.IsWorkerBusy(), 10));
        }

        private static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline) return false;
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>Polls a task as the frontend does; an errored task throws its message.</summary>
        private static T Result<T>(Func<TaskResult<T>> get_result)
        {
            TaskResult<T> result = null;
            Assert.True(WaitFor(() => (result = get_result()).status != TaskStatus.Running, 60));
            if (result.status == TaskStatus.Errored) throw new Exception(result.error_message);
            return result.result;
        }

        private OAuthState CheckOAuthState(int item_id)
        {
            int task = service.BeginTaskCheckOAuthState(item_id);
            return Result(() => service.GetTaskRestultCheckOAuthState(task));
        }

        private List<GoogleDriveItemInfo> GetDriveItems(int action_id)
        {
            int task = service.BeginTaskGetDriveItems(action_id);
            return Result(() => service.GetTaskResultGetDriveItems(task));
        }

        private string AccountFolder(string account, string folder)
        {
            return Path.Combine(server.data_folder, "mail", account, folder);
        }

        private void DropEmail(string account, string file_name, string subject, string from)
        {
            Directory.CreateDirectory(AccountFolder(account, "INBOX"));
            File.WriteAllText(Path.Combine(AccountFolder(account, "INBOX"), file_name + ".eml"),
                "From: " + from + "\r\nTo: " + account + "\r\nSubject: " + subject + "\r\nDate: " + DateTime.UtcNow.ToString("r") +
                "\r\nMessage-ID: <" + file_name + "@example.com>\r\n\r\nHello from " + from + ".\r\n");
        }

        private SourceGmail SignedInSource(int id)
        {
            return (SourceGmail)ItemsStore.GetItemFromId(id);
        }

        /// <summary>The rows of a spreadsheet's sheet, read back from the stand-in's file.</summary>
        private List<List<string>> SheetRows(string spreadsheet_id, string sheet_title)
        {
            var file = JObject.Parse(File.ReadAllText(Path.Combine(server.data_folder, "files", "sheets", spreadsheet_id + ".json")));
            var sheet = file["sheets"].First(s => (string)s["title"] == sheet_title);
            return sheet["rows"].Select(row => row.Select(cell => (string)cell).ToList()).ToList();
        }

        // ---- sign-in ----

        [Fact]
        public void SignInForGmailAndSheetsAnswersAuthorized()
        {
            string account = NewAccount();
            SourceGmail source = AddGmailSource(account);
            ActionInsertToGoogleSheet action = AddSheetsAction(account);
            Assert.Equal(OAuthState.not_authorized, CheckOAuthState(source.id));

            // While the backend waits for the browser, the state says so.
            string authorize_url = service.StartOAuthFlow(account, OAuthServiceType.GMail);
            Assert.StartsWith(server.base_address + "/o/oauth2/v2/auth?", authorize_url);
            Assert.Equal(OAuthState.waiting_from_authorization_in_browser, CheckOAuthState(source.id));
            Assert.Contains("authorization is complete", FollowSignIn(authorize_url));
            Assert.True(WaitFor(() => !OAuthHandler.IsWorkerBusy(), 10));
            Assert.Equal(OAuthState.authorized, CheckOAuthState(source.id));

            // The Gmail token is not the Sheets token: each service type signs in on its own.
            Assert.Equal(OAuthState.not_authorized, CheckOAuthState(action.id));
            SignIn(account, OAuthServiceType.GoogleSheets);
            Assert.Equal(OAuthState.authorized, CheckOAuthState(action.id));

            // A credential without a refresh token cannot be kept alive (issued long enough ago for
            // the check to answer at once).
            OAuthStoreElement credential = ItemsStore.oauth_credentials.First(c => c.email_address == account && c.service_type == OAuthServiceType.GoogleSheets);
            credential.refresh_token = null;
            credential.access_token_issue_time = DateTime.UtcNow.AddMinutes(-3);
            Assert.Equal(OAuthState.no_refresh_token, CheckOAuthState(action.id));
        }

        [Fact]
        public void CancelStopsTheWaitAndExpiredTokensAreRenewed()
        {
            string account = NewAccount();
            ActionInsertToGoogleSheet action = AddSheetsAction(account);

            // Cancelled: the listener is gone, so the browser's redirect finds nobody and nothing is stored.
            string authorize_url = service.StartOAuthFlow(account, OAuthServiceType.GoogleSheets);
            Assert.True(OAuthHandler.IsWorkerBusy());
            service.CancelOAuthWaitingForAuthorization();
            Assert.True(WaitFor(() => !OAuthHandler.IsWorkerBusy(), 10));
            Assert.ThrowsAny<Exception>(() => FollowSignIn(authorize_url));
            Assert.Equal(OAuthState.not_authorized, CheckOAuthState(action.id));
            Assert.Throws<FaultException>(() => service.StartOAuthFlow(" ", OAuthServiceType.GoogleSheets));

            // An expired access token is renewed with the refresh token before the call.
            SignIn(account, OAuthServiceType.GoogleSheets);
            OAuthStoreElement credential = ItemsStore.oauth_credentials.First(c => c.email_address == account && c.service_type == OAuthServiceType.GoogleSheets);
            string old_token = credential.access_token;
            credential.access_token_expiration_time = DateTime.UtcNow.AddMinutes(-5);
            Assert.NotNull(GetDriveItems(action.id));
            credential = ItemsStore.oauth_credentials.First(c => c.email_address == account && c.service_type == OAuthServiceType.GoogleSheets);
            Assert.NotEqual(old_token, credential.access_token);
            Assert.True(credential.access_token_expiration_time > DateTime.UtcNow.AddMinutes(30));

            // A refresh token the server does not know fails with the server's reason.
            credential.access_token_expiration_time = DateTime.UtcNow.AddMinutes(-5);
            credential.refresh_token = "rt_unknown";
            var error = Assert.ThrowsAny<Exception>(() => GetDriveItems(action.id));
            Assert.Contains("Unknown code or refresh token", error.Message);
        }

        // ---- Gmail source ----

        [Fact]
        public void GmailSourceQueuesNewEmailsAndTheSheetsActionAppendsARowPerEmail()
        {
            string account = NewAccount();
            DropEmail(account, "old", "Already there", "old@example.com");
            SourceGmail source = AddGmailSource(account);
            Assert.True(WaitFor(() => service.GetSourceStatus(source.id).Contains(Strings.PLEASE_AUTHORIZE_THE_APPLICATION_TO_ACCESS), 15), service.GetSourceStatus(source.id));

            SignIn(account, OAuthServiceType.GMail);
            service.ResetSource(source.id);
            Assert.True(WaitFor(() => service.GetSourceStatus(source.id).StartsWith("SUCCESS"), 15), service.GetSourceStatus(source.id));

            // Mail that arrives after the first look is found through the history and queued.
            DropEmail(account, "first", "First order", "ann@example.com");
            DropEmail(account, "second", "Second order", "bob@example.com");
            Assert.True(WaitFor(() => service.GetUidsInProcessingQueue(source.id).Count == 2, 30), service.GetSourceStatus(source.id));
            Assert.Equal(new[] { "first", "second" }, service.GetUidsInProcessingQueue(source.id).OrderBy(u => u));

            // The Sheets action fed by the source appends a row per email to a sheet it adds.
            SignIn(account, OAuthServiceType.GoogleSheets);
            ActionInsertToGoogleSheet action = AddSheetsAction(account, source.id);
            service.CreateNewSpreadSheet(action);
            action.google_drive_file_id = GetDriveItems(action.id).Single().file_id;
            action.sheet_name = "Orders";
            action.columns = new List<string>() { "[[" + EmailFields.Subject + "]]", "[[" + EmailFields.From + "]]" };

            // Behind the licence gate, as ProcessEmail goes on after it.
            foreach (string uid in service.GetUidsInProcessingQueue(source.id).OrderBy(u => u))
            {
                Email email = SignedInSource(source.id).GetEmailFromUid(uid);
                Assert.Equal(uid, email.fields.GetValue(Email.UID_FIELD));
                EmailProcessor.email_being_processed = email;
                EmailProcessor.RunActionsFeededByEmailSourcesFiltersOrParsers();
            }
            EmailProcessor.email_being_processed = null;
            var rows = SheetRows(action.google_drive_file_id, "Orders");
            Assert.Equal(2, rows.Count);
            Assert.Equal("First order", rows[0][0]);
            Assert.Contains("ann@example.com", rows[0][1]);
            Assert.Equal("Second order", rows[1][0]);

            // A message that is gone cannot be downloaded.
            Assert.ThrowsAny<Exception>(() => SignedInSource(source.id).GetEmailFromUid("no_such_message"));
        }

        [Fact]
        public void GmailSourceListsPagesLabelsMovesAndDeletes()
        {
            string account = NewAccount();
            DropEmail(account, "a1", "Invoice one", "ann@example.com");
            DropEmail(account, "a2", "Invoice two", "bob@example.com");
            DropEmail(account, "a3", "Newsletter", "news@example.com");
            SignIn(account, OAuthServiceType.GMail);
            SourceGmail source = AddGmailSource(account);
            Assert.True(WaitFor(() => service.GetSourceStatus(source.id).StartsWith("SUCCESS"), 15), service.GetSourceStatus(source.id));

            // Newest first, two a page; page 2 follows page 1's token.
            int task = service.BeginTaskGetEmailUids("", EmailSortOrder.none, source.id, 1, 2);
            EmailUidsSubset page1 = Result(() => service.GetTaskResultGetEmailUids(task));
            Assert.Equal(new[] { "a3", "a2" }, page1.uids);
            Assert.Equal(3, page1.number);
            task = service.BeginTaskGetEmailUids("", EmailSortOrder.none, source.id, 2, 2);
            Assert.Equal(new[] { "a1" }, Result(() => service.GetTaskResultGetEmailUids(task)).uids);
            task = service.BeginTaskGetEmailUids("subject:invoice", EmailSortOrder.none, source.id, 1, 10);
            Assert.Equal(2, Result(() => service.GetTaskResultGetEmailUids(task)).number);

            // The brief list comes in one batch call.
            task = service.BeginTaskGetListOfBriefEmails(source.id, new List<string>() { "a1", "a3" });
            var briefs = Result(() => service.GetTaskResultGetListOfBriefEmails(task));
            Assert.Equal(new[] { "Invoice one", "Newsletter" }, briefs.OrderBy(b => b.uid).Select(b => b.subject));
            Assert.Contains("ann@example.com", briefs.First(b => b.uid == "a1").from);

            // Moving to a missing label creates it; the message then lives there only.
            Email email = SignedInSource(source.id).GetEmailFromUid("a1");
            SignedInSource(source.id).MoveEmailTo(email, "Invoices");
            Assert.True(File.Exists(Path.Combine(AccountFolder(account, "Invoices"), "a1.eml")));
            Assert.False(File.Exists(Path.Combine(AccountFolder(account, "INBOX"), "a1.eml")));
            task = service.BeginTaskGetGmailLabels(source.id);
            Assert.Equal(new[] { "INBOX", "Invoices" }, Result(() => service.GetTaskResultGetGmailLabels(task)).OrderBy(l => l));
            email.fields.SetValue(Email.UID_FIELD, "no_such_message");
            var error = Assert.ThrowsAny<Exception>(() => SignedInSource(source.id).MoveEmailTo(email, "Invoices"));
            Assert.Equal(Strings.MESSAGE_NOT_FOUND, error.Message);

            SignedInSource(source.id).DeleteEmail("a2");
            Assert.False(File.Exists(Path.Combine(AccountFolder(account, "INBOX"), "a2.eml")));
            task = service.BeginTaskGetEmailUids("", EmailSortOrder.none, source.id, 1, 10);
            Assert.Equal(new[] { "a3" }, Result(() => service.GetTaskResultGetEmailUids(task)).uids);
        }

        // ---- Google Sheets ----

        [Fact]
        public void SpreadsheetsAreCreatedRenamedAndDeletedThroughDrive()
        {
            string account = NewAccount();
            ActionInsertToGoogleSheet action = AddSheetsAction(account);
            var not_signed_in = Assert.ThrowsAny<Exception>(() => GetDriveItems(action.id));
            Assert.Contains("not authorized", not_signed_in.Message);

            SignIn(account, OAuthServiceType.GoogleSheets);
            Assert.Empty(GetDriveItems(action.id));
            service.CreateNewSpreadSheet(action);
            service.CreateNewSpreadSheet(action);
            var items = GetDriveItems(action.id);
            Assert.Equal(2, items.Count);
            Assert.All(items, item => Assert.Equal("New spreadsheet", item.file_name));

            service.RenameSpreadSheet(action, items[0].file_id, "Orders 2026");
            Assert.Equal("Orders 2026", GetDriveItems(action.id).Single(i => i.file_id == items[0].file_id).file_name);
            Assert.Throws<FaultException>(() => service.RenameSpreadSheet(action, items[0].file_id, " "));

            service.DeleteSpreadSheet(action, items[1].file_id);
            Assert.Equal(new[] { items[0].file_id }, GetDriveItems(action.id).Select(i => i.file_id));
            Assert.Throws<FaultException>(() => service.DeleteSpreadSheet(action, items[1].file_id));

            // Another account sees none of them.
            string other = NewAccount();
            ActionInsertToGoogleSheet other_action = AddSheetsAction(other);
            SignIn(other, OAuthServiceType.GoogleSheets);
            Assert.Empty(GetDriveItems(other_action.id));
        }
    }
}
