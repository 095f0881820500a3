using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Actions;
using EmailParserBackendApi.Model.Fields;
using EmailParserBackendApi.Model.Filters;
using EmailParserBackendApi.Model.Parsers;
using EmailParserBackendApi.Model.Sources;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// A whole email from a folder source through a filter, a parser and its fields to a TXT and
    /// a CSV action, behind the licence gate.
    /// </summary>
    public class PipelineTests
    {
        public PipelineTests()
        {
            TestEnvironment.EnsureInitialized();
        }

        [Fact]
        public void AnEmailThatPassesTheFilterIsParsedIntoTheTxtAndCsvFilesAndTheOtherIsNot()
        {
            using (EmailFolder folder = new EmailFolder("pipeline"))
            {
                string invoice = folder.Write("invoice.eml", EmailFolder.Invoice);
                string newsletter = folder.Write("newsletter.eml", EmailFolder.Newsletter);
                string txt_path = Path.Combine(folder.source.folder_path, "orders.txt");
                string csv_path = Path.Combine(folder.source.folder_path, "orders.csv");

                Filter filter = folder.Add(new Filter { name = "invoices only", filters_email_from_the_email_source_id = folder.source.id, apply_subject = true, subject = "invoice" });
                Parser parser = folder.Add(new Parser { name = "invoice parser", applied_to_emails_from_emailsource_or_filter_id = filter.id });
                folder.Add(new FieldStartsWithContinuesUntil { name = "$order", belongs_to_the_parser_id = parser.id, get_field_from = EmailFields.Body, start_delimiter = "Order number: ", end_delimiter_type = FieldStartsWithContinuesUntil.DelimiterType.end_of_line });
                folder.Add(new FieldRegExp { name = "$total", belongs_to_the_parser_id = parser.id, get_field_from = EmailFields.Body, expression = @"[0-9]+\.[0-9]{2}" });
                folder.Add(new FieldStartsWithContinuesUntil { name = "$items", belongs_to_the_parser_id = parser.id, get_field_from = EmailFields.Body, start_delimiter = "Item: ", end_delimiter_type = FieldStartsWithContinuesUntil.DelimiterType.end_of_line, has_multiple_values = true });
                folder.Add(new ActionTXT { name = "txt", apply_to_output_from_id = parser.id, TXT_file_path = txt_path, text_template = "Order [[$order]] total [[$total]] from [[SenderEmailAddress]]", insert_line_break = true });
                folder.Add(new ActionCSV { name = "csv", apply_to_output_from_id = parser.id, csv_file_path = csv_path, columns = new List<string> { "$order", "$items", EmailFields.Subject }, separator = ';' });
                // A CSV action without columns is a mistake the action reports; the others still run.
                folder.Add(new ActionCSV { name = "csv without columns", apply_to_output_from_id = parser.id, csv_file_path = Path.Combine(folder.source.folder_path, "none.csv"), separator = ';' });

                string first_output = folder.Process(folder.Load(invoice));
                string second_output = folder.Process(folder.Load(newsletter));

                Assert.Equal("Order 77 total 120.50 from alice@shop.example\n", File.ReadAllText(txt_path));
                string[] rows = File.ReadAllLines(csv_path);
                Assert.Equal(new[] { "77;pen;Invoice 1001 for order 77", ";ink;" }, rows);
                Assert.Contains("There should be at least one column configured in the action.", first_output);
                Assert.False(File.Exists(Path.Combine(folder.source.folder_path, "none.csv")));
                Assert.Contains(Labels.MessageIdType.MSG_ID_P_200065, second_output);
                Assert.DoesNotContain("Extracted fields:", second_output);
            }
        }
    }

    /// <summary>
    /// A folder source over .eml files the test writes, with the filters, parsers, fields and
    /// actions of a test joined into ItemsStore as the program joins them, and taken out again.
    /// </summary>
    internal sealed class EmailFolder : IDisposable
    {
        public const string Invoice =
            "From: \"Alice Buyer\" <alice@shop.example>\n" +
            "To: \"Orders\" <orders@example.com>\n" +
            "Cc: accounts@example.com\n" +
            "Subject: Invoice 1001 for order 77\n" +
            "Date: Mon, 07 Dec 2026 10:15:00 +0000\n" +
            "Message-ID: <inv1001@shop.example>\n" +
            "MIME-Version: 1.0\n" +
            "Content-Type: text/plain; charset=utf-8\n" +
            "\n" +
            "Dear customer,\n" +
            "Order number: 77\n" +
            "Total: 120.50 EUR\n" +
            "Item: pen\n" +
            "Item: ink\n" +
            "\n" +
            "Regards\n";

        public const string Newsletter =
            "From: news@spam.example\n" +
            "To: everyone@example.com\n" +
            "Subject: Weekly newsletter\n" +
            "Date: Tue, 08 Dec 2026 08:00:00 +0000\n" +
            "Message-ID: <news42@spam.example>\n" +
            "MIME-Version: 1.0\n" +
            "Content-Type: text/plain; charset=utf-8\n" +
            "\n" +
            "Great offers this week.\n" +
            "Unsubscribe here.\n";

        /// <summary>A multipart email with the given attachments (name, content type, bytes), base64-encoded.</summary>
        public static string WithAttachments(params Tuple<string, string, byte[]>[] attachments)
        {
            StringBuilder eml = new StringBuilder(
                "From: \"Alice Buyer\" <alice@shop.example>\nTo: orders@example.com\nSubject: Documents for order 77\n" +
                "Date: Mon, 07 Dec 2026 11:00:00 +0000\nMessage-ID: <docs77@shop.example>\nMIME-Version: 1.0\n" +
                "Content-Type: multipart/mixed; boundary=\"part\"\n\n--part\nContent-Type: text/plain; charset=utf-8\n\nThe documents are attached.\n");
            foreach (Tuple<string, string, byte[]> attachment in attachments)
            {
                eml.Append("--part\nContent-Type: " + attachment.Item2 + "; name=\"" + attachment.Item1 + "\"\n");
                eml.Append("Content-Disposition: attachment; filename=\"" + attachment.Item1 + "\"\nContent-Transfer-Encoding: base64\n\n");
                eml.Append(Convert.ToBase64String(attachment.Item3, Base64FormattingOptions.InsertLineBreaks).Replace("\r\n", "\n") + "\n");
            }
            return eml.Append("--part--\n").ToString();
        }

        /// <summary>A small valid PDF, one page per text (Helvetica), written by hand.</summary>
        public static byte[] Pdf(params string[] pages)
        {
            List<string> objects = new List<string>
            {
                "<< /Type /Catalog /Pages 2 0 R >>",
                "<< /Type /Pages /Kids [" + string.Join(" ", pages.Select((p, i) => (4 + 2 * i) + " 0 R")) + "] /Count " + pages.Length + " >>",
                "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"
            };
            for (int i = 0; i < pages.Length; i++)
            {
                string content = "BT /F1 12 Tf 72 720 Td (" + pages[i] + ") Tj ET";
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources << /Font << /F1 3 0 R >> >> /Contents " + (5 + 2 * i) + " 0 R >>");
                objects.Add("<< /Length " + content.Length + " >>\nstream\n" + content + "\nendstream");
            }
            StringBuilder pdf = new StringBuilder("%PDF-1.4\n");
            List<int> offsets = new List<int>();
            for (int i = 0; i < objects.Count; i++)
            {
                offsets.Add(pdf.Length);
                pdf.Append((i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
            }
            int xref = pdf.Length;
            pdf.Append("xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
            foreach (int offset in offsets)
                pdf.Append(offset.ToString("D10") + " 00000 n \n");
            pdf.Append("trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
            return Encoding.ASCII.GetBytes(pdf.ToString());
        }

        public readonly SourceFileSystemFolder source;
        readonly List<Item> items = new List<Item>();

        /// <summary>Called by Process after the actions, before the per-email reset clears the items' state.</summary>
        public System.Action OnFinishing;

        public EmailFolder(string name)
        {
            source = new SourceFileSystemFolder { id = ItemsStore.GetNewId(), name = name, enabled = true, folder_path = TestEnvironment.NewFolder(name) };
            ItemsStore.sources.Add(source);
        }

        /// <summary>Writes an .eml file (CRLF line ends) into the folder and gives its uid, the path.</summary>
        public string Write(string file_name, string eml)
        {
            string path = Path.Combine(source.folder_path, file_name);
            File.WriteAllText(path, eml.Replace("\n", "\r\n"));
            return path;
        }

        public Email Load(string uid)
        {
            return source.GetEmailFromUid(uid);
        }

        public T Add<T>(T item) where T : Item
        {
            item.id = ItemsStore.GetNewId();
            item.enabled = true;
            if (item is Filter) ItemsStore.filters.Add(item as Filter);
            else if (item is Parser) ItemsStore.parsers.Add(item as Parser);
            else if (item is Field) ItemsStore.fields.Add(item as Field);
            else if (item is EmailParserBackendApi.Model.Actions.Action) ItemsStore.actions.Add(item as EmailParserBackendApi.Model.Actions.Action);
            items.Add(item);
            return item;
        }

        /// <summary>
        /// Runs the email as EmailProcessor.ProcessEmail does behind its licence gate (filters,
        /// parsers, actions, then the per-email reset) and gives the output written meanwhile.
        /// </summary>
        public string Process(Email email)
        {
            ulong last_output_id = OutputHandler.GetLastKnownOutputId();
            EmailProcessor.email_being_processed = email;
            email.RemoveNonStandardFields();
            EmailProcessor.RunFilters();
            EmailProcessor.RunParsers();
            EmailProcessor.RunActionsFeededByEmailSourcesFiltersOrParsers();
            if (OnFinishing != null)
                OnFinishing();
            foreach (Item item in items)
                item.OnFinishedProcessingAnEmail();
            EmailProcessor.email_being_processed = null;
            return string.Join("\n", OutputHandler.GetOutput(last_output_id).Select(x => x.Item2));
        }

        public void Dispose()
        {
            foreach (Item item in items)
            {
                item.Dispose();
                if (item is Filter) ItemsStore.filters.Remove(item as Filter);
                else if (item is Parser) ItemsStore.parsers.Remove(item as Parser);
                else if (item is Field) ItemsStore.fields.Remove(item as Field);
                else ItemsStore.actions.Remove(item as EmailParserBackendApi.Model.Actions.Action);
            }
            ItemsStore.sources.Remove(source);
            source.Dispose();
        }
    }
}
