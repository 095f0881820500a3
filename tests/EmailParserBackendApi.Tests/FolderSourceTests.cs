using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Actions;
using EmailParserBackendApi.Model.Items;
using EmailParserBackendApi.Model.Sources;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// The save-email action writing .eml and .msg files, and a folder source reading them back
    /// (with any other file wrapped as an attachment) through the service's brief list.
    /// </summary>
    public class FolderSourceTests
    {
        public FolderSourceTests()
        {
            TestEnvironment.EnsureInitialized();
        }

        [Fact]
        public void SavedEmlAndMsgFilesAreReadBackByAFolderSource()
        {
            string saved = TestEnvironment.NewFolder("saved_emails");
            using (EmailFolder folder = new EmailFolder("save_email"))
            {
                folder.Add(new ActionEmailSaver { name = "eml", apply_to_output_from_id = folder.source.id, save_emails_to = saved, save_as_format = ActionEmailSaver.EmailFormat.EML });
                folder.Add(new ActionEmailSaver { name = "msg", apply_to_output_from_id = folder.source.id, save_emails_to = Path.Combine(saved, "[[$kind]]"), save_as_format = ActionEmailSaver.EmailFormat.MSG });
                Directory.CreateDirectory(Path.Combine(saved, "outlook"));
                foreach (int sample in new[] { 3, 2 })
                {
                    Email email = folder.Load(MailboxSetup.DropFile(folder.source.folder_path, sample));
                    email.fields.SetValue("$kind", "outlook");
                    folder.Process(email);
                    // The action names the file it wrote in the email's fields.
                    Assert.Equal(Path.Combine(saved, "outlook", email.fields.GetValue(FieldNames.EMAIL_SUBJECT) + ".msg"), email.fields.GetValue(FieldNames.EMAIL_EXTRACTED_FILES_FULLPATH));
                }
            }
            // The .eml is the message as it came; the subject names the files.
            Assert.Equal(MailboxSetup.Eml(3), File.ReadAllBytes(Path.Combine(saved, "Report 3.eml")));
            Assert.True(File.Exists(Path.Combine(saved, "outlook", "Report 2.msg")));
            foreach (string msg in Directory.GetFiles(Path.Combine(saved, "outlook")))
                File.Move(msg, Path.Combine(saved, Path.GetFileName(msg)));
            Directory.Delete(Path.Combine(saved, "outlook"));
            File.WriteAllText(Path.Combine(saved, "notes.txt"), "plain file");

            MailboxSetup.RemoveSources();
            Api.Service service = new Api.Service() { settings_not_saved_flag = new ManualResetEvent(false) };
            SourceFileSystemFolder source = new SourceFileSystemFolder() { id = MailboxSetup.NewId(), name = "saved", enabled = true, folder_path = saved };
            service.AddItems(ListType.sources, new List<Item>() { source }, -1);
            try
            {
                Assert.Contains("Authenticated", MailboxSetup.WaitForStatus(service, source.id, "Authenticated"));
                List<string> uids = Directory.GetFiles(saved).OrderBy(f => f, System.StringComparer.Ordinal).ToList();
                int task = service.BeginTaskGetListOfBriefEmails(source.id, uids);
                TaskResult<List<BriefEmail>> brief = MailboxSetup.WaitForTask(() => service.GetTaskResultGetListOfBriefEmails(task));
                Assert.Equal(new[] { "Report 2", "Report 2", "Report 3", "Report 3", "notes.txt" }, brief.result.Select(b => b.subject));
                Assert.Equal(new[] { "zed@example.com", "zed@example.com", "Mia M", "Mia M", "" }, brief.result.Select(b => b.from));

                // The .msg keeps the bodies and the attachments; another file comes as an attachment.
                Email from_msg = source.GetEmailFromUid(Path.Combine(saved, "Report 3.msg"));
                Assert.Equal("mia@example.com", from_msg.fields.GetValue("SenderEmailAddress"));
                Assert.Equal(saved, from_msg.fields.GetValue("#parent_directory"));
                Assert.Contains("Hello 3", from_msg.fields.GetValue(EmailFields.Body));
                Assert.Equal(new[] { "report.pdf", "data.csv" }, from_msg.fields.GetValues("#attached_file"));
                Assert.Equal(MailboxSetup.pdf, from_msg.mailbee_email.Attachments[0].GetData());
                Assert.Contains("Total &amp; more", source.GetEmailFromUid(Path.Combine(saved, "Report 2.msg")).fields.GetValue("#body_html"));
                Email other = source.GetEmailFromUid(Path.Combine(saved, "notes.txt"));
                Assert.Equal(new[] { "notes.txt" }, other.fields.GetValues("#attached_file"));

                // Deleting takes the file away; a second delete is refused.
                source.DeleteEmail(Path.Combine(saved, "notes.txt"));
                Assert.False(File.Exists(Path.Combine(saved, "notes.txt")));
                Assert.ThrowsAny<System.Exception>(() => source.DeleteEmail(Path.Combine(saved, "notes.txt")));
            }
            finally
            {
                MailboxSetup.RemoveSources();
            }
        }
    }
}
