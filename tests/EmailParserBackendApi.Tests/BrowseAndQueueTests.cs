using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Sources;
using MimeKit;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// Five sample emails and sources of each kind that runs here (IMAP and POP3 on a private
    /// Dovecot, a folder of .eml files), added through the service as the frontend adds them.
    /// </summary>
    public class MailboxSetup : IDisposable
    {
        public readonly DovecotServer dovecot = new DovecotServer();
        static int next_id = 7000;

        // Senders in this order: ann, zed, mia, bob, dan; "Notice 4" is the one without "Report".
        static readonly string[] senders = { "Ann Example <ann@example.com>", "zed@example.com", "\"Mia M\" <mia@example.com>", "bob@example.com", "Dan <dan@example.com>" };
        public static readonly string[] file_names = { "ann_Report_1.eml", "zed_Report_2.eml", "mia_Report_3.eml", "bob_Notice_4.eml", "dan_Report_5.eml" };
        public static readonly byte[] pdf = Encoding.ASCII.GetBytes(string.Concat(Enumerable.Repeat("%PDF-1.4 sample ", 40)));
        public static readonly byte[] csv = Encoding.UTF8.GetBytes("name,total\r\nann,12\r\n");

        /// <summary>Email n (1..5), sent n hours after a fixed afternoon; number 3 carries report.pdf and data.csv.</summary>
        public static DateTimeOffset SentDate(int n)
        {
            return new DateTimeOffset(2026, 3, 2, 12 + n, 30, 0, TimeSpan.Zero);
        }

        static readonly Dictionary<int, byte[]> emls = new Dictionary<int, byte[]>();

        // Built once each: MimeKit picks new part boundaries every time.
        public static byte[] Eml(int n)
        {
            lock (emls)
                if (!emls.ContainsKey(n))
                    emls[n] = BuildEml(n);
            return emls[n];
        }

        static byte[] BuildEml(int n)
        {
            MimeMessage message = new MimeMessage();
            message.From.Add(InternetAddress.Parse(senders[n - 1]));
            message.To.Add(MailboxAddress.Parse("test@localhost"));
            if (n == 1)
                message.Cc.Add(MailboxAddress.Parse("carl@example.com"));
            message.Subject = n == 4 ? "Notice 4" : "Report " + n + (n == 5 ? " Grüße" : "");
            message.Date = SentDate(n);
            message.MessageId = "sample" + n + "@example.com";
            BodyBuilder body = new BodyBuilder();
            if (n == 2)
                body.HtmlBody = "<html><body><h1>Title</h1><p>Total &amp; more</p><div>Row1<br>Row2</div></body></html>";
            else
                body.TextBody = "Hello " + n + "\r\nTotal: " + (n * 10) + "\r\n";
            if (n == 3)
            {
                body.HtmlBody = "<p>see <b>attached</b></p>";
                body.Attachments.Add("report.pdf", pdf, new ContentType("application", "pdf"));
                body.Attachments.Add("data.csv", csv, new ContentType("text", "csv"));
            }
            message.Body = body.ToMessageBody();
            MemoryStream stream = new MemoryStream();
            message.WriteTo(new FormatOptions { NewLineFormat = NewLineFormat.Dos }, stream);
            return stream.ToArray();
        }

        public static int NewId()
        {
            return Interlocked.Increment(ref next_id);
        }

        /// <summary>
        /// A running source of the kind ("imap", "pop3", "folder") holding the given sample emails,
        /// added through the service. IMAP sources each get a folder of their own; POP3 reads the
        /// inbox, which is emptied first.
        /// </summary>
        public Source AddSource(Api.Service service, string kind, IEnumerable<int> emails, string password = DovecotServer.PASSWORD)
        {
            int id = NewId();
            Source source;
            if (kind == "imap")
            {
                string folder = "Box" + id;
                dovecot.Append(folder, emails.Select(Eml).ToArray());
                source = new SourceIMAP() { server_address = DovecotServer.HOST, server_port = dovecot.imap_port, use_default_port = false, secure_connection = false, user_name = DovecotServer.USER, password = password, inbox_imap_folder = folder };
            }
            else if (kind == "pop3")
            {
                dovecot.Empty("INBOX");
                dovecot.Append("INBOX", emails.Select(Eml).ToArray());
                source = new SourcePOP() { server_address = DovecotServer.HOST, server_port = dovecot.pop3_port, use_default_port = false, secure_connection = false, user_name = DovecotServer.USER, password = password };
            }
            else
            {
                string folder = TestEnvironment.NewFolder("folder_source");
                foreach (int n in emails)
                    DropFile(folder, n);
                source = new SourceFileSystemFolder() { folder_path = folder };
            }
            source.id = id;
            source.name = kind + id;
            source.enabled = true;
            service.AddItems(ListType.sources, new List<Item>() { source }, -1);
            return source;
        }

        /// <summary>Writes sample email n into a folder, dated as it was sent.</summary>
        public static string DropFile(string folder, int n)
        {
            string path = Path.Combine(folder, file_names[n - 1]);
            File.WriteAllBytes(path, Eml(n));
            File.SetLastWriteTime(path, SentDate(n).LocalDateTime);
            return path;
        }

        /// <summary>Adds sample email n to where a running source reads.</summary>
        public void Deliver(Source source, int n)
        {
            if (source is SourceIMAP)
                dovecot.Append(((SourceIMAP)source).inbox_imap_folder, Eml(n));
            else if (source is SourcePOP)
                dovecot.Append("INBOX", Eml(n));
            else
                DropFile(((SourceFileSystemFolder)source).folder_path, n);
        }

        /// <summary>
        /// Waits for a source that took the place of another, and so its status, to log in on its
        /// own first check: its status changes to "Authenticated…" after the given history ids.
        /// </summary>
        public static bool WaitForNewLogin(Api.Service service, int source_id, PairOfHistoryIds since)
        {
            return Run.WaitFor(() => service.GetOutputAndEvents(since.events_history_id, since.output_history_id).event_list
                .Any(e => e.ev.event_type == EventType.item_status_changed && e.ev.ep_item_id == source_id && e.ev.event_extra_info.StartsWith("Authenticated")), 30);
        }

        /// <summary>Waits for the source's first check (3 s after it starts) to log in and report.</summary>
        public static string WaitForStatus(Api.Service service, int source_id, string part)
        {
            string status = "";
            DateTime give_up = DateTime.Now.AddSeconds(30);
            while (DateTime.Now < give_up)
            {
                status = service.GetSourceStatus(source_id);
                if (status.Contains(part))
                    break;
                Thread.Sleep(200);
            }
            return status;
        }

        public static TaskResult<T> WaitForTask<T>(Func<TaskResult<T>> get_result)
        {
            TaskResult<T> result = get_result();
            DateTime give_up = DateTime.Now.AddSeconds(30);
            while (result.status == Model.TaskStatus.Running && DateTime.Now < give_up)
            {
                Thread.Sleep(100);
                result = get_result();
            }
            return result;
        }

        /// <summary>Processes a source's queue as Program.WaitForNewEmailInTheQueue does.</summary>
        public static List<string> ProcessQueue(Api.Service service, Source source)
        {
            List<string> processed = new List<string>();
            while (source.IsThereAnyEmailsInTheQueue())
            {
                string uid = source.DequeueEmail();
                Email email = source.GetEmailFromUid(uid);
                EmailProcessor.ProcessEmail(source, email, uid);
                processed.Add(uid);
            }
            return processed;
        }

        public static void RemoveSources()
        {
            foreach (Source source in ItemsStore.sources.ToList())
                source.Dispose();
            ItemsStore.sources.Clear();
            ItemsStore.filters.Clear();
            ItemsStore.parsers.Clear();
            ItemsStore.fields.Clear();
            ItemsStore.actions.Clear();
        }

        public void Dispose()
        {
            RemoveSources();
            dovecot.Dispose();
        }
    }

    /// <summary>
    /// Browsing a source's emails, opening and downloading them, and the processing queue, through
    /// the service operations as the WCF dispatcher calls them, on every source kind that runs here.
    /// </summary>
    public class BrowseAndQueueTests : IClassFixture<MailboxSetup>, IDisposable
    {
        readonly MailboxSetup setup;
        readonly Api.Service service;

        public BrowseAndQueueTests(MailboxSetup setup)
        {
            TestEnvironment.EnsureInitialized();
            this.setup = setup;
            MailboxSetup.RemoveSources();
            service = new Api.Service() { settings_not_saved_flag = new ManualResetEvent(false) };
        }

        public void Dispose()
        {
            MailboxSetup.RemoveSources();
        }

        List<string> Uids(Source source, string query, EmailSortOrder order, int page, int per_page, out int total)
        {
            int task = service.BeginTaskGetEmailUids(query, order, source.id, page, per_page);
            TaskResult<EmailUidsSubset> result = MailboxSetup.WaitForTask(() => service.GetTaskResultGetEmailUids(task));
            Assert.True(result.status == Model.TaskStatus.Finished, result.error_message);
            total = result.result.number;
            return result.result.uids;
        }

        List<BriefEmail> Brief(Source source, List<string> uids)
        {
            int task = service.BeginTaskGetListOfBriefEmails(source.id, uids);
            TaskResult<List<BriefEmail>> result = MailboxSetup.WaitForTask(() => service.GetTaskResultGetListOfBriefEmails(task));
            Assert.True(result.status == Model.TaskStatus.Finished, result.error_message);
            return result.result;
        }

        // The sample number of each uid, read from the subjects of the brief list.
        List<int> Numbers(Source source, List<string> uids)
        {
            Dictionary<string, BriefEmail> brief = Brief(source, uids).ToDictionary(b => b.uid);
            return uids.Select(uid => int.Parse(brief[uid].subject.Split(' ')[1])).ToList();
        }

        [Theory]
        [InlineData("imap")]
        [InlineData("pop3")]
        [InlineData("folder")]
        public void ListsPagesSearchesAndSortsEmails(string kind)
        {
            Source source = setup.AddSource(service, kind, new[] { 1, 2, 3, 4, 5 });
            Assert.Contains("Authenticated", MailboxSetup.WaitForStatus(service, source.id, "Authenticated"));
            SourceFeatureSet features = service.GetSourceSupportedFeatures(source.id);
            Assert.True(features.listing && features.deleting);
            Assert.Equal(kind != "pop3", features.searching);
            Assert.Equal(kind != "pop3", features.sorting);

            // Newest first, two a page: 5 4 | 3 2 | 1.
            int total;
            List<int> pages = new List<int>();
            for (int page = 1; page <= 3; page++)
            {
                List<string> uids = Uids(source, "", EmailSortOrder.by_date_descending, page, 2, out total);
                Assert.Equal(5, total);
                Assert.Equal(page < 3 ? 2 : 1, uids.Count);
                pages.AddRange(Numbers(source, uids));
            }
            Assert.Equal(new[] { 5, 4, 3, 2, 1 }, pages);
            Assert.Empty(Uids(source, "", EmailSortOrder.by_date_descending, 4, 2, out total));

            if (features.searching)
            {
                Assert.Equal(new[] { 1, 2, 3, 5 }, Numbers(source, Uids(source, "Report", EmailSortOrder.by_date_ascending, 1, 10, out total)));
                Assert.Equal(4, total);
                Assert.Equal(new[] { 1, 4, 5, 3, 2 }, Numbers(source, Uids(source, "", EmailSortOrder.by_sender_address_ascending, 1, 10, out total)));
                Assert.Equal(new[] { 2, 3, 5, 4, 1 }, Numbers(source, Uids(source, "", EmailSortOrder.by_sender_address_descending, 1, 10, out total)));
            }

            // The page number of an email, as each source answers it (POP3 counts from 1).
            Assert.Equal(kind == "pop3" ? 1 : 0, service.GetEmailPageNumber(source.id, Uids(source, "", EmailSortOrder.by_date_descending, 1, 1, out total)[0], EmailSortOrder.by_date_descending));

            // Progress while it runs (IMAP waits on its download in half-second steps).
            int watched = service.BeginTaskGetEmailUids("", EmailSortOrder.by_date_descending, source.id, 1, 2);
            List<string> progress = new List<string>();
            TaskResult<EmailUidsSubset> state;
            while ((state = service.GetTaskResultGetEmailUids(watched)).status == Model.TaskStatus.Running)
            {
                progress.Add(state.progress_message);
                Thread.Sleep(50);
            }
            if (kind == "imap")
                Assert.Contains("Getting the whole list of email UIDs...", progress);

            // A cancelled listing ends (finished or errored) and the source lists again afterwards.
            int cancelled = service.BeginTaskGetEmailUids("", EmailSortOrder.by_date_descending, source.id, 1, 2);
            service.CancelTaskGetEmailUids(cancelled);
            Assert.NotEqual(Model.TaskStatus.Running, MailboxSetup.WaitForTask(() => service.GetTaskResultGetEmailUids(cancelled)).status);
            int brief_task = service.BeginTaskGetListOfBriefEmails(source.id, Uids(source, "", EmailSortOrder.by_date_descending, 1, 5, out total));
            service.CancelTaskGetListOfBriefEmails(brief_task);
            Assert.NotEqual(Model.TaskStatus.Running, MailboxSetup.WaitForTask(() => service.GetTaskResultGetListOfBriefEmails(brief_task)).status);
            Assert.Equal(2, Uids(source, "", EmailSortOrder.by_date_descending, 1, 2, out total).Count);

            // Page numbers and sizes out of range are refused.
            Assert.ThrowsAny<Exception>(() => service.BeginTaskGetEmailUids("", EmailSortOrder.by_date_descending, source.id, 0, 2));
            Assert.ThrowsAny<Exception>(() => service.BeginTaskGetEmailUids("", EmailSortOrder.by_date_descending, source.id, 1, 1001));
        }

        [Theory]
        [InlineData("imap")]
        [InlineData("pop3")]
        [InlineData("folder")]
        public void OpensAndDownloadsAnEmailAndItsAttachments(string kind)
        {
            Source source = setup.AddSource(service, kind, new[] { 1, 2, 3 });
            Assert.Contains("Authenticated", MailboxSetup.WaitForStatus(service, source.id, "Authenticated"));
            int total;
            List<string> uids = Uids(source, "", EmailSortOrder.by_date_descending, 1, 10, out total);
            string uid = uids[0];
            Assert.Equal(3, Numbers(source, uids)[0]);

            int task = service.BeginTaskGetEmail(source.id, uid);
            TaskResult<Email> opened = MailboxSetup.WaitForTask(() => service.GetTaskResultGetEmail(task));
            Assert.True(opened.status == Model.TaskStatus.Finished, opened.error_message);
            Assert.Equal("Report 3", opened.result.fields.GetValue(EmailFields.Subject));
            Assert.Equal(uid, opened.result.fields.GetValue(Email.UID_FIELD));
            Assert.Equal(new[] { "report.pdf", "data.csv" }, opened.result.fields.GetValues("#attached_file"));
            Assert.False(service.IsEmailProcessed(source.id, uid));

            // The .eml in chunks of 100 bytes is the message as stored.
            MemoryStream eml = new MemoryStream();
            FileChunk chunk;
            do
            {
                chunk = service.DownloadEmailFile(uid, source.id, (int)eml.Length, 100);
                eml.Write(chunk.chunk_byte_array, 0, chunk.chunk_byte_array.Length);
            } while (eml.Length < chunk.total_file_size && chunk.chunk_byte_array.Length > 0);
            Assert.Equal(MailboxSetup.Eml(3), eml.ToArray());

            Assert.Equal(new long[] { MailboxSetup.pdf.Length, MailboxSetup.csv.Length }, service.GetAttachmentsSize(source.id, uid));
            Assert.Equal(MailboxSetup.csv.Length, service.GetAttachmentSize(source.id, uid, 1));
            MemoryStream attachment = new MemoryStream();
            do
            {
                chunk = service.DownloadEmailAttachment(source.id, uid, 0, (int)attachment.Length, 64);
                attachment.Write(chunk.chunk_byte_array, 0, chunk.chunk_byte_array.Length);
            } while (attachment.Length < chunk.total_file_size);
            Assert.Equal(MailboxSetup.pdf, attachment.ToArray());

            // Asking for an attachment the email lacks is an error; an unknown email gives no file.
            Assert.ThrowsAny<Exception>(() => service.GetAttachmentSize(source.id, uid, 2));
            Assert.Null(service.DownloadEmailAttachment(source.id, uid, 2, 0, 64));
            Assert.Empty(service.GetAttachmentsSize(source.id, uids[1]));
        }

        [Theory]
        [InlineData("imap")]
        [InlineData("pop3")]
        [InlineData("folder")]
        public void QueuesChosenEmailsAndReportsTheEmailInWork(string kind)
        {
            Source source = setup.AddSource(service, kind, new[] { 1, 2, 3, 4 });
            Assert.Contains("Authenticated", MailboxSetup.WaitForStatus(service, source.id, "Authenticated"));
            int total;
            List<string> uids = Uids(source, "", EmailSortOrder.by_date_ascending, 1, 10, out total);

            // One email processed, then it and another chosen again: both are queued and processed.
            service.AddEmailUidsToTheProcessingQueue(new List<string>() { uids[0] }, source.id);
            Assert.Equal(new[] { uids[0] }, MailboxSetup.ProcessQueue(service, source));
            Assert.True(service.IsEmailProcessed(source.id, uids[0]));

            service.AddEmailUidsToTheProcessingQueue(new List<string>() { uids[0], uids[1], uids[0] }, source.id);
            Assert.Equal(new[] { uids[0], uids[1], uids[0] }, service.GetUidsInProcessingQueue(source.id));
            service.AddEmailUidsToTheProcessingQueue(new List<string>() { uids[1] }, source.id);
            Assert.Equal(3, service.GetUidsInProcessingQueue(source.id).Count);

            // The email in work, as ProcessEmail holds it, is reported by source and uid.
            Assert.Equal(-1, service.GetSourceIdAndEmailIdOfEmailBeingProcessed().source_id);
            EmailProcessor.email_being_processed = source.GetEmailFromUid(uids[1]);
            SourceIdEmailUidPair in_work = service.GetSourceIdAndEmailIdOfEmailBeingProcessed();
            EmailProcessor.email_being_processed = null;
            Assert.Equal(source.id, in_work.source_id);
            Assert.Equal(uids[1], in_work.email_uid);

            Assert.Equal(new[] { uids[0], uids[1], uids[0] }, MailboxSetup.ProcessQueue(service, source));
            Assert.Empty(service.GetUidsInProcessingQueue(source.id));
            Assert.True(service.IsEmailProcessed(source.id, uids[1]));
            Assert.False(service.IsEmailProcessed(source.id, uids[2]));
            // The stored log is what was shown while it was processed, fields included.
            Assert.Contains("<td class=\"field_value\">" + uids[1] + "</td>", service.GetEmailLog(source.id, uids[1]));

            // The brief list marks the processed ones.
            List<BriefEmail> brief = Brief(source, uids);
            Assert.Equal(new[] { true, true, false, false }, uids.Select(uid => brief.Single(b => b.uid == uid).is_processed));

            // ResetSource puts a fresh source in its place that keeps its id and lists again, also
            // before its first check, which then logs in and queues none of the emails listed.
            PairOfHistoryIds before_reset = service.GetOutputAndEventsLastHistoryIds();
            service.ResetSource(source.id);
            Source reset = ItemsStore.sources.Single(s => s.id == source.id);
            Assert.NotSame(source, reset);
            Assert.Equal(uids, Uids(reset, "", EmailSortOrder.by_date_ascending, 1, 10, out total));
            Assert.Equal(4, total);
            Assert.True(MailboxSetup.WaitForNewLogin(service, source.id, before_reset));
            Thread.Sleep(1000);
            Assert.Empty(service.GetUidsInProcessingQueue(source.id));
            Assert.Equal(source.id, service.GetItemsStatus(new List<int>() { source.id, -5 }).Single().id);
        }

        [Theory]
        [InlineData("imap")]
        [InlineData("pop3")]
        [InlineData("folder")]
        public void ASourceThatCannotLogInReportsItAndRefusesToList(string kind)
        {
            Source source = setup.AddSource(service, kind, new[] { 1 }, "wrong password");
            if (kind == "folder")
                ((SourceFileSystemFolder)source).folder_path = Path.Combine(TestEnvironment.app_data_folder, "missing_folder");
            string status = MailboxSetup.WaitForStatus(service, source.id, "Error");
            Assert.StartsWith("Error", status);
            Assert.DoesNotContain("Authenticated", status);
            Assert.Equal(status, service.GetItemsStatus(new List<int>() { source.id }).Single().status);

            int task = service.BeginTaskGetEmailUids("", EmailSortOrder.by_date_descending, source.id, 1, 10);
            TaskResult<EmailUidsSubset> result = MailboxSetup.WaitForTask(() => service.GetTaskResultGetEmailUids(task));
            Assert.Equal(Model.TaskStatus.Errored, result.status);
            Assert.Contains("authentification is not yet completed", result.error_message);
            Assert.ThrowsAny<Exception>(() => service.GetEmailPageNumber(source.id, "1", EmailSortOrder.by_date_descending));
        }

        [Theory]
        [InlineData("imap")]
        [InlineData("pop3")]
        [InlineData("folder")]
        public void NoticesAnEmailThatArrivesWhileItRunsAndProcessesItOnce(string kind)
        {
            Source source = setup.AddSource(service, kind, new[] { 1, 2 });
            Assert.Contains("Authenticated", MailboxSetup.WaitForStatus(service, source.id, "Authenticated"));
            Thread.Sleep(1000);
            Assert.Empty(service.GetUidsInProcessingQueue(source.id));

            PairOfHistoryIds history = service.GetOutputAndEventsLastHistoryIds();
            setup.Deliver(source, 3);
            // IMAP hears it while idling, a folder sees the file once it stops growing, POP3 on the
            // first check after its connection is renewed (every 30 s).
            List<string> queued = new List<string>();
            DateTime give_up = DateTime.Now.AddSeconds(kind == "pop3" ? 60 : 20);
            while (queued.Count == 0 && DateTime.Now < give_up)
            {
                Thread.Sleep(250);
                queued = service.GetUidsInProcessingQueue(source.id);
            }
            Assert.Single(queued);
            // The list-changed event comes with the new email; a folder also sends it once the
            // files stop arriving (its one-second timer).
            Thread.Sleep(1500);
            Assert.Equal(kind == "folder" ? 2 : 1, service.GetOutputAndEvents(history.events_history_id, history.output_history_id).event_list
                .Count(e => e.ev.event_type == EventType.inbox_email_list_changed && e.ev.ep_item_id == source.id));
            Assert.Equal(queued, MailboxSetup.ProcessQueue(service, source));
            Assert.True(service.IsEmailProcessed(source.id, queued[0]));
            Assert.Equal(3, Numbers(source, queued).Single());
            if (kind == "pop3")
                return;

            // A second arrival queues only itself.
            setup.Deliver(source, 4);
            give_up = DateTime.Now.AddSeconds(20);
            List<string> second = new List<string>();
            while (second.Count == 0 && DateTime.Now < give_up)
            {
                Thread.Sleep(250);
                second = service.GetUidsInProcessingQueue(source.id);
            }
            Thread.Sleep(1500);
            Assert.Equal(new[] { 4 }, Numbers(source, service.GetUidsInProcessingQueue(source.id)));
        }
    }
}
