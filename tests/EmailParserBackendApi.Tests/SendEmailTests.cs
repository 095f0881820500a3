using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Actions;
using MimeKit;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// The send-email and forward-email actions over SMTP to a receiver on 127.0.0.1, run on emails
    /// of a folder source as the program runs them behind its licence gate; the test reads what
    /// the receiver got.
    /// </summary>
    public class SendEmailTests : IClassFixture<SmtpSink>
    {
        readonly SmtpSink sink;

        public SendEmailTests(SmtpSink sink)
        {
            TestEnvironment.EnsureInitialized();
            this.sink = sink;
            sink.Clear();
        }

        static Email Load(EmailFolder folder, int sample)
        {
            string path = MailboxSetup.DropFile(folder.source.folder_path, sample);
            return folder.Load(path);
        }

        [Fact]
        public void SendEmailFillsAddressesSubjectAndBodiesFromFieldsAndAttachesFiles()
        {
            using (EmailFolder folder = new EmailFolder("send_email"))
            {
                string files = TestEnvironment.NewFolder("send_attachments");
                File.WriteAllText(Path.Combine(files, "a.txt"), "first file");
                File.WriteAllBytes(Path.Combine(files, "b.bin"), new byte[] { 0, 1, 2, 255 });
                folder.Add(new ActionSendEmail
                {
                    name = "send",
                    apply_to_output_from_id = folder.source.id,
                    SMTP_server = "127.0.0.1",
                    SMTP_server_port = sink.port,
                    SMTP_use_default_port = false,
                    SMTP_security = ActionSendEmail.SMTPSecurityProtocolSendEmail.None,
                    SMTP_user_name = "mailer",
                    SMTP_password = "pw",
                    from = "Parser <parser@example.com>",
                    to = "[[SenderEmailAddress]], boss@example.com",
                    cc = "cc@example.com",
                    bcc = "hidden@example.com",
                    subject = "Re: [[#subject]] ([[$total]])",
                    body_plain_text = "Total [[$total]] from [[SenderName]]",
                    body_html = "<p>Total <b>[[$total]]</b></p>",
                    attach_files_at = files
                });

                for (int sample = 1; sample <= 2; sample++)
                {
                    Email email = Load(folder, sample);
                    email.fields.SetValue("$total", (sample * 10).ToString());
                    folder.Process(email);
                }

                List<SmtpSink.Received> received = sink.WaitFor(2);
                Assert.Equal(2, received.Count);
                Assert.Equal("mailer", received[0].user);
                Assert.Equal("parser@example.com", received[0].mail_from);
                Assert.Equal(new[] { "ann@example.com", "boss@example.com", "cc@example.com", "hidden@example.com" }, received[0].rcpt_to);
                Assert.Equal("zed@example.com", received[1].rcpt_to[0]);

                MimeMessage first = MimeMessage.Load(new MemoryStream(received[0].data));
                Assert.Equal("Re: Report 1 (10)", first.Subject);
                Assert.Equal("cc@example.com", first.Cc.Mailboxes.Single().Address);
                Assert.Empty(first.Bcc);
                Assert.Equal("Total 10 from Ann Example", first.TextBody.Trim());
                Assert.Contains("<b>10</b>", first.HtmlBody);
                Dictionary<string, byte[]> attachments = first.Attachments.OfType<MimePart>().ToDictionary(a => a.FileName, a => Content(a));
                Assert.Equal(Encoding.ASCII.GetBytes("first file"), attachments["a.txt"]);
                Assert.Equal(new byte[] { 0, 1, 2, 255 }, attachments["b.bin"]);
                Assert.Equal("Re: Report 2 (20)", MimeMessage.Load(new MemoryStream(received[1].data)).Subject);
            }
        }

        [Fact]
        public void ForwardSendsTheEmailWithItsBodiesAndAttachmentsAndAnUnreachableServerIsReported()
        {
            using (EmailFolder folder = new EmailFolder("forward_email"))
            {
                ActionEmailForward forward = folder.Add(new ActionEmailForward
                {
                    name = "forward",
                    apply_to_output_from_id = folder.source.id,
                    SMTP_server = "127.0.0.1",
                    SMTP_server_port = sink.port,
                    SMTP_use_default_port = false,
                    SMTP_security = ActionEmailForward.SMTPSecurityProtocolForward.None,
                    email_From = "forwarder@example.com",
                    email_To = "archive@example.com",
                    email_CC = "[[SenderEmailAddress]]",
                    email_Subject = "Fwd: [[#subject]]"
                });

                folder.Process(Load(folder, 3));
                SmtpSink.Received received = sink.WaitFor(1).Single();
                Assert.Null(received.user);
                Assert.Equal(new[] { "archive@example.com", "mia@example.com" }, received.rcpt_to);
                MimeMessage message = MimeMessage.Load(new MemoryStream(received.data));
                Assert.Equal("Fwd: Report 3", message.Subject);
                Assert.Contains("Hello 3", message.TextBody);
                Assert.Contains("<b>attached</b>", message.HtmlBody);
                Assert.Equal(new[] { "report.pdf", "data.csv" }, message.Attachments.OfType<MimePart>().Select(a => a.FileName));
                Assert.Equal(MailboxSetup.pdf, Content(message.Attachments.OfType<MimePart>().First()));

                // Nothing listens on the port: the action fails and says so; nothing is sent.
                forward.SMTP_server_port = DovecotServer.FreePort();
                string output = folder.Process(Load(folder, 1));
                Assert.Contains("Connection refused", output);
                Assert.Single(sink.Messages);
            }
        }

        static byte[] Content(MimePart part)
        {
            MemoryStream stream = new MemoryStream();
            part.Content.DecodeTo(stream);
            return stream.ToArray();
        }
    }
}
