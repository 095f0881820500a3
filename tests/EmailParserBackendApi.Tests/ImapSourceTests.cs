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
    /// The IMAP source's own jobs on a private Dovecot: over TLS, listing folders through the
    /// service, moving an email to a new folder, deleting and expunging (browsing, idling and the
    /// queue: BrowseAndQueueTests).
    /// </summary>
    public class ImapSourceTests : IClassFixture<MailboxSetup>, IDisposable
    {
        readonly MailboxSetup setup;
        readonly Api.Service service;

        public ImapSourceTests(MailboxSetup setup)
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

        SourceIMAP Source(int port, bool secure)
        {
            SourceIMAP source = new SourceIMAP() { id = MailboxSetup.NewId(), name = "imap", enabled = true, server_address = DovecotServer.HOST, server_port = port, use_default_port = false, secure_connection = secure, user_name = DovecotServer.USER, password = DovecotServer.PASSWORD, inbox_imap_folder = "Tls" };
            service.AddItems(ListType.sources, new List<Item>() { source }, -1);
            return source;
        }

        List<string> Folders(Source source, out string error)
        {
            int task = service.BeginTaskGetImapFolders(source.id);
            TaskResult<List<string>> result = MailboxSetup.WaitForTask(() => service.GetTaskResultGetImapFolders(task));
            error = result.error_message;
            return result.result;
        }

        [Fact]
        public void OverTlsListsFoldersMovesToANewFolderAndDeletes()
        {
            List<uint> uids = setup.dovecot.Append("Tls", MailboxSetup.Eml(1), MailboxSetup.Eml(2), MailboxSetup.Eml(3));
            SourceIMAP source = Source(setup.dovecot.imaps_port, true);
            string error;
            List<string> folders = Folders(source, out error);
            Assert.True(folders != null, error);
            Assert.Contains("INBOX", folders);
            Assert.Contains("Tls", folders);
            Assert.DoesNotContain("Archive", folders);

            // Moving creates the folder when missing and takes the email out of the watched one.
            source.MoveEmailTo(source.GetEmailFromUid(uids[0].ToString()), "Archive");
            source.MoveEmailTo(source.GetEmailFromUid(uids[1].ToString()), "Archive");
            Assert.Contains("Archive", Folders(source, out error));
            Assert.Equal(new[] { "Report 1", "Report 2" }, setup.dovecot.Messages("Archive").Select(m => m.Subject));

            source.DeleteEmail(uids[2].ToString());
            Assert.Empty(setup.dovecot.Messages("Tls"));
            Assert.Contains("Authenticated", MailboxSetup.WaitForStatus(service, source.id, "Authenticated"));
        }

        [Fact]
        public void AnEmptyFolderWatchedAgainQueuesTheEmailThatArrives()
        {
            // The new source finds the recent saved state of the empty folder.
            Source source = setup.AddSource(service, "imap", new int[0]);
            Assert.Contains("Authenticated", MailboxSetup.WaitForStatus(service, source.id, "Authenticated"));
            PairOfHistoryIds before_reset = service.GetOutputAndEventsLastHistoryIds();
            service.ResetSource(source.id);
            Assert.True(MailboxSetup.WaitForNewLogin(service, source.id, before_reset));

            setup.Deliver(source, 1);
            Assert.True(Run.WaitFor(() => service.GetUidsInProcessingQueue(source.id).Count == 1, 20));
        }

        [Fact]
        public void ADeletedSourceLeavesNoConnectionOpen()
        {
            List<string> before = setup.dovecot.ImapConnections();
            Source source = setup.AddSource(service, "imap", new[] { 1 });
            Assert.Contains("Authenticated", MailboxSetup.WaitForStatus(service, source.id, "Authenticated"));
            Assert.NotEmpty(setup.dovecot.ImapConnections().Except(before));

            service.DeleteItems(new List<int>() { source.id });
            Assert.True(Run.WaitFor(() => !setup.dovecot.ImapConnections().Except(before).Any(), 10));
        }

        [Fact]
        public void TlsAskedOfAPlainPortIsReported()
        {
            SourceIMAP source = Source(setup.dovecot.imap_port, true);
            string error;
            Assert.Null(Folders(source, out error));
            Assert.NotEmpty(error);
            Assert.StartsWith("Error while monitoring email account", MailboxSetup.WaitForStatus(service, source.id, "Error"));

            // Folders of a source that is not IMAP are refused.
            SourceFileSystemFolder folder = new SourceFileSystemFolder() { id = MailboxSetup.NewId(), name = "folder", folder_path = TestEnvironment.NewFolder("not_imap") };
            service.AddItems(ListType.sources, new List<Item>() { folder }, -1);
            Assert.Contains("is not an IMAP source", Assert.Throws<System.ServiceModel.FaultException>(() => service.BeginTaskGetImapFolders(folder.id)).Message);
        }
    }
}
