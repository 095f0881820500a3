using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Sources;
using Newtonsoft.Json;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// The Exchange source, through Api.Service and the source as the program drives it, against the
    /// cloud stand-in's Exchange Web Services.
    /// </summary>
    public class ExchangeSourceTests : IClassFixture<CloudStandInServer>, IDisposable
    {
        private readonly CloudStandInServer server;
        private readonly Api.Service service;
        private readonly List<int> added_items = new List<int>();

        public ExchangeSourceTests(CloudStandInServer server)
        {
            TestEnvironment.EnsureInitialized();
            this.server = server;
            server.Start();
            service = new Api.Service() { settings_not_saved_flag = new ManualResetEvent(false) };
        }

        public void Dispose()
        {
            service.DeleteItems(added_items);
        }

        /// <summary>A new account with its password, in the stand-in's list of EWS users.</summary>
        private string NewUser(string password)
        {
            string account = Run.NewAccount();
            string users_file = Path.Combine(server.data_folder, "ews_users.json");
            var users = File.Exists(users_file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(users_file)) : new Dictionary<string, string>();
            users[account] = password;
            File.WriteAllText(users_file, JsonConvert.SerializeObject(users));
            Directory.CreateDirectory(AccountFolder(account, "INBOX"));
            return account;
        }

        private SourceExchange AddSource(string user, string password, string inbox_folder = "", string shared_mailbox = null)
        {
            var source = new SourceExchange()
            {
                id = service.GetNewId(), name = "ews_" + Guid.NewGuid().ToString("N").Substring(0, 8), enabled = true, exchange_web_service_url = server.base_address + "/EWS/Exchange.asmx",
                user_name = user, password = password, inbox_folder = inbox_folder,
                access_a_shared_mailbox = shared_mailbox != null, shared_mailbox_email_address = shared_mailbox ?? "",
            };
            service.AddItems(ListType.sources, new List<Item>() { source });
            added_items.Add(source.id);
            return source;
        }

        private string AccountFolder(string account, string folder)
        {
            return Path.Combine(server.data_folder, "mail", account, folder);
        }

        private SourceExchange Current(int id)
        {
            return (SourceExchange)ItemsStore.GetItemFromId(id);
        }

        private bool Succeeds(int source_id)
        {
            return Run.CheckUntil(source_id, () => service.GetSourceStatus(source_id).StartsWith("SUCCESS: Authenticated"));
        }

        [Fact]
        public void NewEmailsFoundThroughTheSyncAreProcessedAndTheSavedStateResumes()
        {
            string account = NewUser("secret");
            Run.DropEmail(AccountFolder(account, "INBOX"), "old", account, "Already there", "old@example.com");
            SourceExchange source = AddSource(account, "secret");
            Assert.True(Succeeds(source.id), service.GetSourceStatus(source.id));

            Run.DropEmail(AccountFolder(account, "INBOX"), "first", account, "First order", "ann@example.com");
            Run.DropEmail(AccountFolder(account, "INBOX"), "second", account, "Second order", "bob@example.com");
            Run.DropEmail(AccountFolder(account, "Archive"), "elsewhere", account, "Not in the inbox", "cy@example.com");
            Assert.True(Run.CheckUntil(source.id, () => service.GetUidsInProcessingQueue(source.id).Count == 2), service.GetSourceStatus(source.id));
            Assert.Equal(new[] { "first", "second" }, service.GetUidsInProcessingQueue(source.id).OrderBy(u => u));
            Assert.Equal(new[] { "First order", "Second order" }, Run.ProcessQueue(Current(source.id)).Select(e => e.fields.GetValue(EmailFields.Subject)).OrderBy(s => s));
            Assert.True(ProcessedEmailsDB.IsEmailProcessed(source.id, "first"));
            Assert.True(ProcessedEmailsDB.IsEmailProcessed(source.id, "second"));
            Assert.ThrowsAny<Exception>(() => Current(source.id).GetEmailFromUid("no_such_message"));

            // A new instance (as after a restart) goes on from the saved sync state: mail that came
            // meanwhile is recovered, mail already processed is not queued again.
            service.ResetSource(source.id);
            Run.DropEmail(AccountFolder(account, "INBOX"), "third", account, "Third order", "dee@example.com");
            Assert.True(Run.CheckUntil(source.id, () => service.GetUidsInProcessingQueue(source.id).Count > 0), service.GetSourceStatus(source.id));
            Assert.Equal(new[] { "third" }, service.GetUidsInProcessingQueue(source.id));
            Assert.StartsWith("SUCCESS", service.GetSourceStatus(source.id));
        }

        [Fact]
        public void AWrongPasswordAndAMissingSharedMailboxAreReportedAndASharedMailboxIsWatched()
        {
            string account = NewUser("secret");
            SourceExchange wrong_password = AddSource(account, "not the password");
            Assert.True(Run.CheckUntil(wrong_password.id, () => service.GetSourceStatus(wrong_password.id).Contains("(401) Unauthorized")), service.GetSourceStatus(wrong_password.id));
            SourceExchange no_mailbox = AddSource(account, "secret", "", "nobody@example.com");
            Assert.True(Run.CheckUntil(no_mailbox.id, () => service.GetSourceStatus(no_mailbox.id).Contains("no mailbox")), service.GetSourceStatus(no_mailbox.id));

            string shared = Run.NewAccount();
            Directory.CreateDirectory(AccountFolder(shared, "INBOX"));
            SourceExchange source = AddSource(account, "secret", "", shared);
            Assert.True(Succeeds(source.id), service.GetSourceStatus(source.id));
            Run.DropEmail(AccountFolder(shared, "INBOX"), "s1", shared, "For the team", "ann@example.com");
            Run.DropEmail(AccountFolder(account, "INBOX"), "own", account, "For me only", "bob@example.com");
            Assert.True(Run.CheckUntil(source.id, () => service.GetUidsInProcessingQueue(source.id).Count > 0), service.GetSourceStatus(source.id));
            Assert.Equal(new[] { "s1" }, service.GetUidsInProcessingQueue(source.id));
            Assert.Equal("For the team", Run.ProcessQueue(Current(source.id)).Single().fields.GetValue(EmailFields.Subject));
        }

        [Fact]
        public void ListsPagesFoldersPublicFolderRulesMovesAndDeletes()
        {
            string account = NewUser("secret");
            Run.DropEmail(AccountFolder(account, "INBOX"), "a1", account, "Invoice one", "ann@example.com", "Mon, 07 Dec 2026 10:00:00 +0000");
            Run.DropEmail(AccountFolder(account, "INBOX"), "a2", account, "Invoice two", "\"Bob\" <bob@example.com>", "Tue, 08 Dec 2026 10:00:00 +0000");
            Run.DropEmail(AccountFolder(account, "INBOX"), "a3", account, "Newsletter", "news@example.com", "Wed, 09 Dec 2026 10:00:00 +0000");
            Directory.CreateDirectory(AccountFolder(account, "Archive"));
            Directory.CreateDirectory(AccountFolder("public", "Orders"));
            SourceExchange source = AddSource(account, "secret");
            Assert.True(Succeeds(source.id), service.GetSourceStatus(source.id));

            // Two a page, newest first; the total is the folder's, or a search's matches.
            EmailUidsSubset page1 = Run.Uids(service, "", EmailSortOrder.by_date_descending, source.id, 1, 2);
            Assert.Equal(new[] { "a3", "a2" }, page1.uids);
            Assert.Equal(3, page1.number);
            Assert.Equal(new[] { "a1" }, Run.Uids(service, "", EmailSortOrder.by_date_descending, source.id, 2, 2).uids);
            Assert.Equal(new[] { "a1", "a2", "a3" }, Run.Uids(service, "", EmailSortOrder.by_sender_address_ascending, source.id, 1, 10).uids);
            EmailUidsSubset found = Run.Uids(service, "invoice", EmailSortOrder.by_sender_address_ascending, source.id, 1, 10);
            Assert.Equal(new[] { "a1", "a2" }, found.uids);
            Assert.Equal(2, found.number);

            int task = service.BeginTaskGetListOfBriefEmails(source.id, new List<string>() { "a1", "a2" });
            List<BriefEmail> briefs = Run.Result(() => service.GetTaskResultGetListOfBriefEmails(task));
            Assert.Equal(new[] { "Invoice one", "Invoice two" }, briefs.Select(b => b.subject));
            Assert.Equal(new[] { "ann@example.com", "Bob" }, briefs.Select(b => b.from));
            Assert.Equal(new DateTime(2026, 12, 8, 10, 0, 0, DateTimeKind.Utc), briefs[1].sent_date_time.ToUniversalTime());

            // The mailbox's folders, then the public folders under the rules prefix; a source on a
            // public folder watches it.
            task = service.BeginTaskGetExchangeFolders(source.id);
            Assert.Equal(new[] { "Archive", "Inbox", Source.COMMON_RULES_PREFIX + "Orders" }, Run.Result(() => service.GetTaskResultGetExchangeFolders(task)));
            SourceExchange rules = AddSource(account, "secret", Source.COMMON_RULES_PREFIX + "Orders");
            Assert.True(Succeeds(rules.id), service.GetSourceStatus(rules.id));
            Run.DropEmail(AccountFolder("public", "Orders"), "p1", "orders@example.com", "Order 5", "eve@example.com");
            Assert.True(Run.CheckUntil(rules.id, () => service.GetUidsInProcessingQueue(rules.id).Contains("p1")), service.GetSourceStatus(rules.id));
            SourceExchange missing = AddSource(account, "secret", "No such folder");
            Assert.True(Run.CheckUntil(missing.id, () => service.GetSourceStatus(missing.id).Contains("No such folder could not be found")), service.GetSourceStatus(missing.id));

            // A move to a missing folder creates it; the next move finds it; the inbox name moves back.
            Current(source.id).MoveEmailTo(Current(source.id).GetEmailFromUid("a1"), "Invoices");
            Current(source.id).MoveEmailTo(Current(source.id).GetEmailFromUid("a2"), "Invoices");
            Assert.Equal(new[] { "a1.eml", "a2.eml" }, Directory.GetFiles(AccountFolder(account, "Invoices")).Select(Path.GetFileName).OrderBy(f => f));
            Current(source.id).MoveEmailTo(Current(source.id).GetEmailFromUid("a2"), Source.INBOX_NAME);
            Assert.True(File.Exists(Path.Combine(AccountFolder(account, "INBOX"), "a2.eml")));

            // Deleted mail goes to Deleted Items; an unknown uid is an error.
            Current(source.id).DeleteEmail("a3");
            Assert.True(File.Exists(Path.Combine(AccountFolder(account, "Deleted Items"), "a3.eml")));
            Assert.Equal(new[] { "a2" }, Run.Uids(service, "", EmailSortOrder.none, source.id, 1, 10).uids);
            Assert.ThrowsAny<Exception>(() => Current(source.id).DeleteEmail("a3x"));
        }
    }
}
