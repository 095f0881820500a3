using System.Linq;
using System.Text;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Sources;
using MailBee.Mime;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// An email parsed into its standard fields by the Email constructor, as every source builds it
    /// from the downloaded message.
    /// </summary>
    public class EmailParsingTests
    {
        readonly SourceFileSystemFolder source = new SourceFileSystemFolder() { id = 4242, name = "parsing" };

        public EmailParsingTests()
        {
            TestEnvironment.EnsureInitialized();
        }

        Email Parse(byte[] eml, string uid)
        {
            MailMessage message = new MailMessage();
            message.LoadMessage(eml);
            return new Email(message, uid, source);
        }

        [Fact]
        public void FieldsComeFromTheHeadersAndBodies()
        {
            Email email = Parse(MailboxSetup.Eml(1), "uid-1");
            Assert.Equal("uid-1", email.fields.GetValue(Email.UID_FIELD));
            Assert.Equal(source.id, email.associated_email_source_id);
            Assert.Equal("Report 1", email.fields.GetValue(EmailFields.Subject));
            Assert.Contains("ann@example.com", email.fields.GetValue(EmailFields.From));
            Assert.Equal("ann@example.com", email.fields.GetValue("SenderEmailAddress"));
            Assert.Equal("Ann Example", email.fields.GetValue("SenderName"));
            Assert.Equal(new[] { "test@localhost" }, email.fields.GetValues("ReceiverEmailAddress"));
            Assert.Contains("test@localhost", email.fields.GetValue(EmailFields.To));
            Assert.Contains("carl@example.com", email.fields.GetValue(EmailFields.Cc));
            Assert.Equal("", email.fields.GetValue("#bcc"));
            // Sent 13:30 UTC: the 24-hour clock, in local time and in UTC.
            Assert.Equal(MailboxSetup.SentDate(1).LocalDateTime.ToString("yyyy-MM-dd HH:mm:ss"), email.fields.GetValue(EmailFields.Date));
            Assert.Equal("2026-03-02 13:30:00", email.fields.GetValue("EmailDateTime_UTC"));
            Assert.Equal(MailboxSetup.SentDate(1).ToUnixTimeSeconds().ToString(), email.fields.GetValue("EmailDateTimeUnixEpoch_123"));
            Assert.Contains("Message-Id: <sample1@example.com>", email.fields.GetValue("#raw_header"));
            Assert.DoesNotContain("Hello 1", email.fields.GetValue("#raw_header"));
            Assert.Equal("Hello 1\r\nTotal: 10", email.fields.GetValue(EmailFields.Body).TrimEnd());
            // The HTML body made from the plain one keeps its lines.
            Assert.StartsWith("Hello 1<br>Total: 10", email.fields.GetValue("#body_html"));
            Assert.Empty(email.fields.GetValues("#attached_file").Where(v => v != ""));

            // A non-ASCII subject comes decoded.
            Assert.Equal("Report 5 Grüße", Parse(MailboxSetup.Eml(5), "uid-5").fields.GetValue(EmailFields.Subject));
        }

        [Fact]
        public void PlainTextIsMadeFromHtmlAndAttachmentsKeepNamesSizesAndData()
        {
            // HTML only: the plain body is the HTML's text, without tags, one line per block.
            string text = Parse(MailboxSetup.Eml(2), "uid-2").fields.GetValue(EmailFields.Body);
            Assert.DoesNotContain("<", text);
            Assert.Contains("Title", text);
            Assert.Contains("Total & more", text);
            Assert.Matches("Row1\\s*\\r?\\n\\s*Row2", text);

            Email email = Parse(MailboxSetup.Eml(3), "uid-3");
            Assert.Equal(new[] { "report.pdf", "data.csv" }, email.fields.GetValues("#attached_file"));
            Assert.Contains("Hello 3", email.fields.GetValue(EmailFields.Body));
            Assert.Equal("<p>see <b>attached</b></p>", email.fields.GetValue("#body_html").Trim());
            Assert.Equal(new[] { MailboxSetup.pdf.Length, MailboxSetup.csv.Length }, email.mailbee_email.Attachments.Select(a => a.Size));
            Assert.Equal(MailboxSetup.pdf, email.mailbee_email.Attachments[0].GetData());
            Assert.Equal(MailboxSetup.csv, email.mailbee_email.Attachments[1].GetData());

            // A bare message without sender, date or body still gives every field.
            Email bare = Parse(Encoding.ASCII.GetBytes("Subject: bare\r\n\r\n"), "uid-bare");
            Assert.Equal("bare", bare.fields.GetValue(EmailFields.Subject));
            Assert.Equal("", bare.fields.GetValue("SenderEmailAddress"));
            Assert.Equal("", bare.fields.GetValue(EmailFields.Body));
            Assert.True(bare.fields.ContainsFieldName(EmailFields.Date));
        }
    }
}
