using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Threading;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Sources;
using EmailParserBackendApi.Support;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// Microsoft sign-in and the Office 365 source, through Api.Service and the source as the program
    /// drives it, against the cloud stand-in's Graph.
    /// </summary>
    public class Office365SourceTests : IClassFixture<CloudStandInServer>, IDisposable
    {
        private readonly CloudStandInServer server;
        private readonly Api.Service service;
        private readonly List<int> added_items = new List<int>();

        public Office365SourceTests(CloudStandInServer server)
        {
            TestEnvironment.EnsureInitialized();
            this.server = server;
            string base_address = server.Start();
            TestEnvironment.SetAppSetting("MicrosoftAuthorizeUri", base_address + "/common/oauth2/v2.0/authorize");
            TestEnvironment.SetAppSetting("MicrosoftTokenUri", base_address + "/common/oauth2/v2.0/token");
            TestEnvironment.SetAppSetting("MicrosoftClientId", "test-client");
            TestEnvironment.SetAppSetting("GraphApiBaseUri", base_address + "/v1.0");
            service = new Api.Service() { settings_not_saved_flag = new ManualResetEvent(false) };
            OAuthHandler.settings_not_saved_flag = service.settings_not_saved_flag;
        }

        public void Dispose()
        {
            OAuthHandler.CancelWorker();
            service.DeleteItems(added_items);
        }

        private SourceOffice365 AddSource(string account)
        {
            var source = new SourceOffice365() { id = service.GetNewId(), name = account, enabled = true };
            service.AddItems(ListType.sources, new List<Item>() { source });
            added_items.Add(source.id);
            return source;
        }

        private static string FollowSignIn(string authorize_url)
        {
            using (var browser = new HttpClient(new HttpClientHandler() { AllowAutoRedirect = false }))
            {
                var sign_in = browser.GetAsync(authorize_url).Result;
                Assert.Equal(HttpStatusCode.Found, sign_in.StatusCode);
                return browser.GetStringAsync(sign_in.Headers.Location).Result;
            }
        }

        private void SignIn(string account)
        {
            Assert.Contains("authorization is complete", FollowSignIn(service.StartOAuthFlow(account, OAuthServiceType.MicrosoftGraph)));
            Assert.True(Run.WaitFor(() => !OAuthHandler.IsWorkerBusy(), 10));
        }

        private OAuthState CheckOAuthState(int item_id)
        {
            int task = service.BeginTaskCheckOAuthState(item_id);
            return Run.Result(() => service.GetTaskRestultCheckOAuthState(task));
        }

        private List<Office365FolderInfo> GetFolders(int source_id)
        {
            int task = service.BeginTaskGetOffice365Folders(source_id);
            return Run.Result(() => service.GetTaskResultGetOffice365Folders(task));
        }

        private string AccountFolder(string account, string folder)
        {
            return Path.Combine(server.data_folder, "mail", account, folder);
        }

        private SourceOffice365 Current(int id)
        {
            return (SourceOffice365)ItemsStore.GetItemFromId(id);
        }


        [Fact]
        public void SignInChecksTheStateAndRenewsAnExpiredToken()
        {
            string account = Run.NewAccount();
            SourceOffice365 source = AddSource(account);
            Assert.Equal(OAuthState.not_authorized, CheckOAuthState(source.id));

            string authorize_url = service.StartOAuthFlow(account, OAuthServiceType.MicrosoftGraph);
            Assert.StartsWith(server.base_address + "/common/oauth2/v2.0/authorize?", authorize_url);
            Assert.Contains("client_id=test-client", authorize_url);
            Assert.Equal(OAuthState.waiting_from_authorization_in_browser, CheckOAuthState(source.id));
            Assert.Contains("authorization is complete", FollowSignIn(authorize_url));
            Assert.True(Run.WaitFor(() => !OAuthHandler.IsWorkerBusy(), 10));
            Assert.Equal(OAuthState.authorized, CheckOAuthState(source.id));

            // An expired access token is renewed before the next call; the old one is no longer accepted.
            OAuthStoreElement credential = ItemsStore.oauth_credentials.First(c => c.email_address == account && c.service_type == OAuthServiceType.MicrosoftGraph);
            string old_token = credential.access_token;
            credential.access_token_expiration_time = DateTime.UtcNow.AddMinutes(-5);
            Assert.Contains(GetFolders(source.id), f => f.display_name == "Inbox" && f.entity_id == "INBOX");
            credential = ItemsStore.oauth_credentials.First(c => c.email_address == account && c.service_type == OAuthServiceType.MicrosoftGraph);
            Assert.NotEqual(old_token, credential.access_token);
            Assert.True(credential.access_token_expiration_time > DateTime.UtcNow.AddMinutes(30));
            using (var client = new HttpClient())
            {
                client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", old_token);
                Assert.Equal(HttpStatusCode.Unauthorized, client.GetAsync(server.base_address + "/v1.0/me/mailFolders").Result.StatusCode);
            }

            // A refresh token the server does not know fails with the server's reason; a source without
            // credentials says so in its status.
            credential.access_token_expiration_time = DateTime.UtcNow.AddMinutes(-5);
            credential.refresh_token = "rt_unknown";
            Assert.Contains("Unknown code or refresh token", Assert.ThrowsAny<Exception>(() => GetFolders(source.id)).Message);
            SourceOffice365 other = AddSource(Run.NewAccount());
            Assert.True(Run.CheckUntil(other.id, () => service.GetSourceStatus(other.id).Contains("C_12")), service.GetSourceStatus(other.id));
        }

        [Fact]
        public void NewEmailsFoundThroughTheDeltaAreProcessedAndTheSavedTokenResumes()
        {
            string account = Run.NewAccount();
            Run.DropEmail(AccountFolder(account, "INBOX"), "old", account, "Already there", "old@example.com");
            SignIn(account);
            SourceOffice365 source = AddSource(account);
            Assert.True(Run.CheckUntil(source.id, () => service.GetSourceStatus(source.id).StartsWith("SUCCESS: Authenticated")), service.GetSourceStatus(source.id));

            // Mail that arrives after the first look is found through the delta, queued and processed.
            Run.DropEmail(AccountFolder(account, "INBOX"), "first", account, "First order", "ann@example.com");
            Run.DropEmail(AccountFolder(account, "INBOX"), "second", account, "Second order", "bob@example.com");
            Assert.True(Run.CheckUntil(source.id, () => service.GetUidsInProcessingQueue(source.id).Count == 2), service.GetSourceStatus(source.id));
            Assert.Equal(new[] { "first", "second" }, service.GetUidsInProcessingQueue(source.id).OrderBy(u => u));
            Assert.Equal(new[] { "First order", "Second order" }, Run.ProcessQueue(Current(source.id)).Select(e => e.fields.GetValue(EmailFields.Subject)).OrderBy(s => s));
            Assert.True(ProcessedEmailsDB.IsEmailProcessed(source.id, "first"));
            Assert.True(ProcessedEmailsDB.IsEmailProcessed(source.id, "second"));
            Assert.False(ProcessedEmailsDB.IsEmailProcessed(source.id, "old"));
            Assert.ThrowsAny<Exception>(() => Current(source.id).GetEmailFromUid("no_such_message"));

            // A new instance (as after a restart) takes up the saved token: mail that came meanwhile is found.
            service.ResetSource(source.id);
            Run.DropEmail(AccountFolder(account, "INBOX"), "third", account, "Third order", "cy@example.com");
            Assert.True(Run.CheckUntil(source.id, () => service.GetUidsInProcessingQueue(source.id).Count == 1), service.GetSourceStatus(source.id));
            Assert.Equal("third", service.GetUidsInProcessingQueue(source.id).Single());

            // A saved token the server rejects is replaced by a new one; the source goes on.
            EmailSourcesStateKeeper.Report(Current(source.id), "not-a-token");
            service.ResetSource(source.id);
            Assert.True(Run.CheckUntil(source.id, () => service.GetSourceStatus(source.id).StartsWith("SUCCESS")), service.GetSourceStatus(source.id));
            Run.DropEmail(AccountFolder(account, "INBOX"), "fourth", account, "Fourth order", "dee@example.com");
            Assert.True(Run.CheckUntil(source.id, () => service.GetUidsInProcessingQueue(source.id).Contains("fourth")), service.GetSourceStatus(source.id));
        }

        [Fact]
        public void ListsPagesFoldersMovesAndDeletes()
        {
            string account = Run.NewAccount();
            Run.DropEmail(AccountFolder(account, "INBOX"), "a1", account, "Invoice one", "ann@example.com", "Mon, 07 Dec 2026 10:00:00 +0000");
            Run.DropEmail(AccountFolder(account, "INBOX"), "a2", account, "Invoice two", "\"Bob\" <bob@example.com>", "Tue, 08 Dec 2026 10:00:00 +0000");
            Run.DropEmail(AccountFolder(account, "INBOX"), "a3", account, "Newsletter", "news@example.com", "Wed, 09 Dec 2026 10:00:00 +0000");
            Directory.CreateDirectory(AccountFolder(account, "Archive"));
            SignIn(account);
            SourceOffice365 source = AddSource(account);
            Assert.True(Run.CheckUntil(source.id, () => service.GetSourceStatus(source.id).StartsWith("SUCCESS")), service.GetSourceStatus(source.id));

            // Two a page, newest sent first; the total is the folder's.
            EmailUidsSubset page1 = Run.Uids(service, "", EmailSortOrder.by_date_descending, source.id, 1, 2);
            Assert.Equal(new[] { "a3", "a2" }, page1.uids);
            Assert.Equal(3, page1.number);
            Assert.Equal(new[] { "a1" }, Run.Uids(service, "", EmailSortOrder.by_date_descending, source.id, 2, 2).uids);
            Assert.Equal(new[] { "a1", "a2", "a3" }, Run.Uids(service, "", EmailSortOrder.by_sender_address_ascending, source.id, 1, 10).uids);
            EmailUidsSubset found = Run.Uids(service, "invoice", EmailSortOrder.by_date_descending, source.id, 1, 1);
            Assert.Single(found.uids);
            Assert.Equal(2, found.number);

            int task = service.BeginTaskGetListOfBriefEmails(source.id, new List<string>() { "a2", "a3" });
            List<BriefEmail> briefs = Run.Result(() => service.GetTaskResultGetListOfBriefEmails(task));
            Assert.Equal(new[] { "Invoice two", "Newsletter" }, briefs.Select(b => b.subject));
            Assert.Equal("\"Bob\" <bob@example.com>", briefs[0].from);
            Assert.Equal(account + L.Get("SRC_24"), briefs[0].to);
            Assert.Equal(new DateTime(2026, 12, 8, 10, 0, 0, DateTimeKind.Utc), briefs[0].sent_date_time.ToUniversalTime());

            Assert.Equal(new[] { "Archive", "Inbox" }, GetFolders(source.id).Select(f => f.display_name).OrderBy(n => n));

            // Moves go to a folder found by its name; a missing folder is an error.
            Email email = Current(source.id).GetEmailFromUid("a1");
            Current(source.id).MoveEmailTo(email, "archive");
            Assert.True(File.Exists(Path.Combine(AccountFolder(account, "Archive"), "a1.eml")));
            Assert.False(File.Exists(Path.Combine(AccountFolder(account, "INBOX"), "a1.eml")));
            Assert.Equal("SRC_29NowhereSRC_30", Assert.ThrowsAny<Exception>(() => Current(source.id).MoveEmailTo(Current(source.id).GetEmailFromUid("a2"), "Nowhere")).Message);

            Current(source.id).DeleteEmail("a2");
            Assert.False(File.Exists(Path.Combine(AccountFolder(account, "INBOX"), "a2.eml")));
            Assert.Equal(new[] { "a3" }, Run.Uids(service, "", EmailSortOrder.none, source.id, 1, 10).uids);
            Assert.Equal("NotFound", Assert.ThrowsAny<Exception>(() => Current(source.id).DeleteEmail("a2")).Message);
        }
    }

    /// <summary>Helpers shared by the mailbox source tests.</summary>
    internal static class Run
    {
        private static readonly MethodInfo check_for_new_emails = typeof(Source).GetMethod("CheckForNewEmailsAndUpdateStatusIfRequired", BindingFlags.NonPublic | BindingFlags.Instance);

        public static string NewAccount()
        {
            return "u" + Guid.NewGuid().ToString("N").Substring(0, 8) + "@example.com";
        }

        public static bool WaitFor(Func<bool> condition, int seconds)
        {
            DateTime deadline = DateTime.UtcNow.AddSeconds(seconds);
            while (!condition())
            {
                if (DateTime.UtcNow > deadline) return false;
                Thread.Sleep(200);
            }
            return true;
        }

        /// <summary>
        /// Runs the source's check for new mail (what its timer runs every 15 s; a tick that finds it
        /// busy is skipped) until the condition holds.
        /// </summary>
        public static bool CheckUntil(int source_id, Func<bool> condition)
        {
            return WaitFor(() =>
            {
                check_for_new_emails.Invoke(ItemsStore.GetItemFromId(source_id), null);
                return condition();
            }, 30);
        }

        /// <summary>Polls a task as the frontend does; an errored task throws its message.</summary>
        public static T Result<T>(Func<TaskResult<T>> get_result)
        {
            TaskResult<T> result = null;
            Assert.True(WaitFor(() => (result = get_result()).status != TaskStatus.Running, 60));
            if (result.status == TaskStatus.Errored) throw new Exception(result.error_message);
            return result.result;
        }

        public static EmailUidsSubset Uids(Api.Service service, string search, EmailSortOrder order, int source_id, int page, int per_page)
        {
            int task = service.BeginTaskGetEmailUids(search, order, source_id, page, per_page);
            return Result(() => service.GetTaskResultGetEmailUids(task));
        }

        public static void DropEmail(string folder, string file_name, string to, string subject, string from, string date = null)
        {
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, file_name + ".eml"),
                "From: " + from + "\r\nTo: " + to + "\r\nSubject: " + subject + "\r\nDate: " + (date ?? DateTime.UtcNow.ToString("r")) +
                "\r\nMessage-ID: <" + file_name + "@example.com>\r\n\r\nHello from " + from + ".\r\n");
        }

        /// <summary>
        /// What the program's queue thread does with each queued uid: download the email and hand it
        /// to EmailProcessor.ProcessEmail, which records it before the licence gate.
        /// </summary>
        public static List<Email> ProcessQueue(Source source)
        {
            var emails = new List<Email>();
            string uid;
            while ((uid = source.DequeueEmail()) != null)
            {
                Email email = source.GetEmailFromUid(uid);
                EmailProcessor.ProcessEmail(source, email, uid);
                emails.Add(email);
            }
            return emails;
        }
    }
}
