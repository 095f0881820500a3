using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Sources;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// The POP3 source's own jobs on a private Dovecot over TLS: UIDL, whole messages and deleting
    /// (browsing, polling and the queue: BrowseAndQueueTests).
    /// </summary>
    public class Pop3SourceTests : IClassFixture<MailboxSetup>, IDisposable
    {
        readonly MailboxSetup setup;
        readonly Api.Service service;

        public Pop3SourceTests(MailboxSetup setup)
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

        [Fact]
        public void OverTlsReadsUidlAndMessagesAndDeletes()
        {
            setup.dovecot.Empty("INBOX");
            setup.dovecot.Append("INBOX", MailboxSetup.Eml(1), MailboxSetup.Eml(2), MailboxSetup.Eml(3));
            SourcePOP source = new SourcePOP() { id = MailboxSetup.NewId(), name = "pop3s", enabled = true, server_address = DovecotServer.HOST, server_port = setup.dovecot.pop3s_port, use_default_port = false, secure_connection = true, user_name = DovecotServer.USER, password = DovecotServer.PASSWORD };
            service.AddItems(ListType.sources, new List<Item>() { source }, -1);
            Assert.Contains("Authenticated", MailboxSetup.WaitForStatus(service, source.id, "Authenticated"));

            // UIDL as Dovecot forms it (uid then uidvalidity, 8 hex digits each), newest first.
            int task = service.BeginTaskGetEmailUids("", EmailSortOrder.by_date_descending, source.id, 1, 10);
            TaskResult<EmailUidsSubset> listed = MailboxSetup.WaitForTask(() => service.GetTaskResultGetEmailUids(task));
            Assert.Equal(3, listed.result.number);
            Assert.All(listed.result.uids, uid => Assert.Matches("^[0-9a-fA-F]{16}$", uid));
            Assert.Equal(new[] { "00000003", "00000002", "00000001" }, listed.result.uids.Select(uid => uid.Substring(0, 8)));

            Email email = source.GetEmailFromUid(listed.result.uids[0]);
            Assert.Equal("Report 3", email.fields.GetValue(InternalServices.EmailFields.Subject));
            Assert.Equal(2, email.mailbee_email.Attachments.Count);

            // Deleting leaves the server on QUIT; an unknown uid is refused.
            source.DeleteEmail(listed.result.uids[2]);
            Assert.Equal(new[] { "Report 2", "Report 3" }, setup.dovecot.Messages("INBOX").Select(m => m.Subject));
            // The others keep their uids though the server renumbers them.
            Assert.Equal("Report 2", source.GetEmailFromUid(listed.result.uids[1]).fields.GetValue(InternalServices.EmailFields.Subject));
            source.DeleteEmail(listed.result.uids[1]);
            Assert.Equal(new[] { "Report 3" }, setup.dovecot.Messages("INBOX").Select(m => m.Subject));
            Assert.Contains("can't get the index", Assert.ThrowsAny<Exception>(() => source.DeleteEmail("0000000900000009")).Message);
        }
    }
}
