using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.ServiceModel;
using System.Text;
using System.Threading;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Fields;
using Xunit;
using TextRangeType = EmailParserBackendApi.Model.FieldParsingResults.TextRange.TextRangeType;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// Testing a field from the field editor: the service runs a field on its test text, or on an
    /// attachment uploaded in chunks and found again by its MD5 checksum.
    /// </summary>
    public class TestFieldTests
    {
        readonly Api.Service service = new Api.Service { settings_not_saved_flag = new ManualResetEvent(false) };

        public TestFieldTests()
        {
            TestEnvironment.EnsureInitialized();
        }

        int AddField(Field field)
        {
            field.id = service.GetNewId();
            field.enabled = true;
            service.AddItems(ListType.fields, new List<Item> { field });
            return field.id;
        }

        static string Md5(byte[] data)
        {
            using (MD5 md5 = MD5.Create())
                return BitConverter.ToString(md5.ComputeHash(data)).Replace("-", "").ToLowerInvariant();
        }

        // Uploads the file in chunks of 100 bytes, as the field editor does in larger chunks.
        void Upload(byte[] data, string checksum, string file_name)
        {
            for (int offset = 0; offset < data.Length; offset += 100)
            {
                byte[] chunk = data.Skip(offset).Take(100).ToArray();
                service.UploadTestFieldAttachedFile(chunk, offset, chunk.Length, data.Length, checksum, file_name);
            }
        }

        [Fact]
        public void TestingATextFieldGivesItsValuesAndTheRangesToColourAndErrorsComeBackAsFaults()
        {
            string text = "Order number: 77\r\nTotal: 120.50 EUR\r\n";
            int field_id = AddField(new FieldStartsWithContinuesUntil
            {
                name = "total", start_delimiter = "total: ", ignore_case = true, end_delimiter_type = FieldStartsWithContinuesUntil.DelimiterType.text, end_delimiter = " EUR",
                test_input_text = text
            });
            int parser_id = service.GetNewId();
            service.AddItems(ListType.parsers, new List<Item> { new EmailParserBackendApi.Model.Parsers.Parser { id = parser_id, name = "not a field" } });
            try
            {
                FieldParsingResults result = service.TestField(field_id);
                Assert.Equal(FieldParsingResults.ResultType.SingleMatch, result.result_type);
                Assert.Equal("120.50", result.field_values.Single().captured_text);
                Dictionary<TextRangeType, string> ranges = result.field_values[0].text_ranges.ToDictionary(r => r.type, r => text.Substring(r.offset_start_position, r.offset_end_position - r.offset_start_position));
                Assert.Equal("Total: ", ranges[TextRangeType.StartsWithContinuesUntilPre]);
                Assert.Equal("120.50", ranges[TextRangeType.CapturedText]);
                Assert.Equal(" EUR", ranges[TextRangeType.StartsWithContinuesUntilPost]);

                // The start delimiter alone: no value, its range kept and the reason given.
                ((FieldStartsWithContinuesUntil)ItemsStore.GetItemFromId(field_id)).end_delimiter = " USD";
                result = service.TestField(field_id);
                Assert.Equal(FieldParsingResults.ResultType.NoMatches, result.result_type);
                Assert.Equal("Could not find the end-delimiter", result.error_message);
                Assert.Equal(text.IndexOf("Total: "), result.text_ranges_when_no_result.Single().offset_start_position);

                Assert.Contains("was not found", Assert.Throws<FaultException>(() => service.TestField(-5)).Message);
                Assert.Contains("is not an Field object", Assert.Throws<FaultException>(() => service.TestField(parser_id)).Message);
            }
            finally
            {
                service.DeleteItems(new List<int> { field_id, parser_id });
            }
        }

        [Fact]
        public void TestingAnAttachmentReaderReadsTheUploadedFileFoundByItsChecksum()
        {
            byte[] pdf = EmailFolder.Pdf("Invoice 1001", "Total 120.50");
            string pdf_checksum = Md5(pdf);
            byte[] html = Encoding.UTF8.GetBytes("<html><body><p>Paid in <b>full</b></p></body></html>");
            string html_checksum = Md5(html);
            int field_id = AddField(new FieldAttachmentReader { name = "attachment", test_file_checksum = pdf_checksum, pdf_page_range = "2", trim_output = true });
            try
            {
                Assert.False(service.IsTestFieldAttachedFileAvailable(pdf_checksum));
                Assert.Contains("not available", Assert.Throws<FaultException>(() => service.TestField(field_id)).Message);

                Upload(pdf, pdf_checksum, "invoice.pdf");
                Upload(html, html_checksum, "summary.html");
                Assert.True(service.IsTestFieldAttachedFileAvailable(pdf_checksum));
                Assert.True(service.IsTestFieldAttachedFileAvailable(html_checksum));

                FieldParsingResults result = service.TestField(field_id);
                Assert.Equal(FieldParsingResults.ResultType.SingleMatch, result.result_type);
                Assert.Equal("Total 120.50", result.field_values.Single().captured_text);

                FieldAttachmentReader field = (FieldAttachmentReader)ItemsStore.GetItemFromId(field_id);
                field.test_file_checksum = html_checksum;
                Assert.Equal("Paid in full", service.TestField(field_id).field_values.Single().captured_text);

                // A file whose content does not give the checksum it was stored under is refused.
                byte[] changed = Encoding.UTF8.GetBytes("<p>changed</p>");
                Upload(changed, "0123456789abcdef0123456789abcdef", "changed.html");
                field.test_file_checksum = "0123456789abcdef0123456789abcdef";
                Assert.Contains("tampering", Assert.Throws<FaultException>(() => service.TestField(field_id)).Message);
            }
            finally
            {
                service.DeleteItems(new List<int> { field_id });
            }
        }
    }
}
