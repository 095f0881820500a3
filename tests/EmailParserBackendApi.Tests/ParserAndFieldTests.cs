using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Fields;
using EmailParserBackendApi.Model.Filters;
using EmailParserBackendApi.Model.Parsers;
using Xunit;
using DelimiterType = EmailParserBackendApi.Model.Fields.FieldStartsWithContinuesUntil.DelimiterType;
using TextRangeType = EmailParserBackendApi.Model.FieldParsingResults.TextRange.TextRangeType;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// Parsers run behind the licence gate on emails from a folder source, and each field type
    /// parsing a text as Parser.Run and TestField call it (Field.Parse).
    /// </summary>
    public class ParserAndFieldTests
    {
        public ParserAndFieldTests()
        {
            TestEnvironment.EnsureInitialized();
        }

        const string Text = "Name: John Smith\r\nCity: Paris; France\r\nZip 75001\r\nEnd";

        static string Captured(FieldParsingResults result, TextRangeType type, string source)
        {
            FieldParsingResults.TextRange range = result.field_values[0].text_ranges.First(r => r.type == type);
            return source.Substring(range.offset_start_position, range.offset_end_position - range.offset_start_position);
        }

        [Fact]
        public void ParsersRunTheirFieldsInDependencyOrderAndWriteTheValuesIntoTheEmail()
        {
            using (EmailFolder folder = new EmailFolder("parser"))
            {
                Email invoice = folder.Load(folder.Write("invoice.eml", EmailFolder.Invoice));
                Email newsletter = folder.Load(folder.Write("newsletter.eml", EmailFolder.Newsletter));
                Filter filter = folder.Add(new Filter { name = "invoices", filters_email_from_the_email_source_id = folder.source.id, apply_subject = true, subject = "Invoice" });
                Parser passed = folder.Add(new Parser { name = "passed", applied_to_emails_from_emailsource_or_filter_id = filter.id });
                Parser not_passed = folder.Add(new Parser { name = "not passed", applied_to_emails_from_emailsource_or_filter_id = -filter.id });
                // Each field reads the one added after it, so the parser must run them in reverse.
                folder.Add(new FieldFilteringAndReplacing { name = "$cents", belongs_to_the_parser_id = passed.id, get_field_from = "$total", replace_the_following_text = true, replace_the_following_text_text = "." });
                folder.Add(new FieldRegExp { name = "$total", belongs_to_the_parser_id = passed.id, get_field_from = "$total_line", expression = "[0-9.]+" });
                folder.Add(new FieldStartsWithContinuesUntil { name = "$total_line", belongs_to_the_parser_id = passed.id, get_field_from = EmailFields.Body, start_delimiter = "Total: ", end_delimiter_type = DelimiterType.end_of_line });
                folder.Add(new FieldRegExp { name = "$sender", belongs_to_the_parser_id = passed.id, get_field_from = "SenderName", expression = "^\\w+" });
                folder.Add(new FieldRegExp { name = "$from_nowhere", belongs_to_the_parser_id = passed.id, get_field_from = "$no_such_field", expression = ".+" });
                folder.Add(new FieldStartsWithContinuesUntil { name = "$offer", belongs_to_the_parser_id = not_passed.id, get_field_from = EmailFields.Body, start_delimiter = "Great ", end_delimiter_type = DelimiterType.end_of_line });

                string output = folder.Process(invoice);
                Assert.Contains("Extracted fields:", output);
                Assert.Equal("120.50 EUR", invoice.fields.GetValue("$total_line"));
                Assert.Equal("120.50", invoice.fields.GetValue("$total"));
                Assert.Equal("12050", invoice.fields.GetValue("$cents"));
                Assert.Equal("Alice", invoice.fields.GetValue("$sender"));
                Assert.True(invoice.fields.ContainsFieldName("$from_nowhere"));
                Assert.Equal("", invoice.fields.GetValue("$from_nowhere"));
                Assert.False(invoice.fields.ContainsFieldName("$offer"));

                folder.Process(newsletter);
                Assert.Equal("offers this week.", newsletter.fields.GetValue("$offer"));
                Assert.False(newsletter.fields.ContainsFieldName("$total"));
            }
        }

        [Theory]
        [InlineData(DelimiterType.text, "City: ", DelimiterType.end_of_line, "", false, "Paris; France")]
        [InlineData(DelimiterType.text, "City: ", DelimiterType.end_of_line, "", true, "City: Paris; France")]
        [InlineData(DelimiterType.regular_expression, "Zip\\s+", DelimiterType.end_of_line, "", false, "75001")]
        [InlineData(DelimiterType.wildcard_expression, "C?ty: ", DelimiterType.any_of_these_chars, ";,", false, "Paris")]
        [InlineData(DelimiterType.text, "Zip ", DelimiterType.end_of_text, "", false, "75001\r\nEnd")]
        [InlineData(DelimiterType.text, "Name: ", DelimiterType.text, " ", false, "John")]
        [InlineData(DelimiterType.specific_position, "", DelimiterType.end_of_line, "", false, "Paris; France")]
        [InlineData(DelimiterType.text, "Zip 75001", DelimiterType.end_of_line, "", false, null)]
        [InlineData(DelimiterType.text, "Country: ", DelimiterType.end_of_line, "", false, null)]
        public void StartsAfterContinuesUntilCapturesBetweenEachKindOfDelimiter(DelimiterType start_type, string start, DelimiterType end_type, string end, bool include_delimiters, string expected)
        {
            FieldStartsWithContinuesUntil field = new FieldStartsWithContinuesUntil
            {
                name = "value", start_delimiter_type = start_type, start_delimiter = start, start_line_pos = 2, start_char_pos = 7,
                end_delimiter_type = end_type, end_delimiter = end, include_delimiters_in_result = include_delimiters
            };
            FieldParsingResults result = field.Parse(Text, null);

            if (expected == null)
            {
                Assert.Equal(FieldParsingResults.ResultType.NoMatches, result.result_type);
                return;
            }
            Assert.Equal(FieldParsingResults.ResultType.SingleMatch, result.result_type);
            Assert.Equal(expected, result.field_values[0].captured_text);
            Assert.EndsWith(Captured(result, TextRangeType.CapturedText, Text), expected);
        }

        [Fact]
        public void StartsAfterContinuesUntilWithMultipleValuesTakesAZeroWidthPairOnce()
        {
            FieldStartsWithContinuesUntil field = new FieldStartsWithContinuesUntil { name = "value", has_multiple_values = true, start_delimiter = "", end_delimiter_type = DelimiterType.end_of_text };
            FieldParsingResults result = field.Parse(Text, null);
            Assert.Equal(FieldParsingResults.ResultType.SingleMatch, result.result_type);
            Assert.Equal(Text, result.field_values.Single().captured_text);
        }

        [Fact]
        public void RegularExpressionFieldsTakeTheGroupNamedAfterTheFieldAndReportBadPatterns()
        {
            string text = "Item: pen 1.20\r\nitem: ink 3.40\r\nTotal 4.60";
            FieldRegExp field = new FieldRegExp { name = "price", expression = "^item: \\w+ (?<price>[0-9.]+)", ignore_case = true, has_multiple_values = true };
            FieldParsingResults result = field.Parse(text, null);
            Assert.Equal(FieldParsingResults.ResultType.MultipleMatches, result.result_type);
            Assert.Equal(new[] { "1.20", "3.40" }, result.field_values.Select(v => v.captured_text));
            Assert.Equal("1.20", Captured(result, TextRangeType.CapturedText, text));
            Assert.Equal("Item: pen 1.20", Captured(result, TextRangeType.FullRegexpMatch, text));

            field.ignore_case = false;
            Assert.Equal(new[] { "3.40" }, field.Parse(text, null).field_values.Select(v => v.captured_text));

            // The group is found whatever the case of its name.
            field.expression = "Total (?<Price>[0-9.]+)";
            Assert.Equal(new[] { "4.60" }, field.Parse(text, null).field_values.Select(v => v.captured_text));

            field.expression = "Total [0-9.]+";
            field.has_multiple_values = false;
            Assert.Equal("Total 4.60", field.Parse(text, null).field_values.Single().captured_text);

            field.expression = "(?<price>";
            result = field.Parse(text, null);
            Assert.Equal(FieldParsingResults.ResultType.Error, result.result_type);
            Assert.NotEmpty(result.error_message);
        }

        [Fact]
        public void HtmlTagFieldsFindElementsByXPathCssSelectorAndTagFilters()
        {
            string html = "<html><body>\n<table>\n<tr><td class=\"label\">Total</td><td class=\"total amount\" style=\"color: red\">120.50</td></tr>\n</table>\n<ul><li>pen</li><li>ink</li></ul>\n</body></html>";
            FieldHTMLTag field = new FieldHTMLTag { name = "total", html_capture_method = HTMLCaptureMethod.XPath, xpath = "//td[2]" };
            FieldParsingResults result = field.Parse(html, null);
            Assert.Equal("120.50", result.field_values.Single().captured_text);
            Assert.Equal("120.50", Captured(result, TextRangeType.CapturedText, html));

            field.html_capture_method = HTMLCaptureMethod.CssSelector;
            field.css_selector = "td.amount";
            field.include_tag_in_output = true;
            result = field.Parse(html, null);
            Assert.Equal("<td class=\"total amount\" style=\"color: red\">120.50</td>", result.field_values.Single().captured_text);
            Assert.Equal(result.field_values[0].captured_text, Captured(result, TextRangeType.CapturedText, html));

            field.html_capture_method = HTMLCaptureMethod.TagFilters;
            field.include_tag_in_output = false;
            field.is_enabled_tag_type = true;
            field.tag_type = "td";
            field.is_enabled_css_property_name_values = true;
            field.css_property_name_values = new List<NameValueTuple> { new NameValueTuple { name = "color", value = "red" } };
            Assert.Equal("120.50", field.Parse(html, null).field_values.Single().captured_text);

            field.html_capture_method = HTMLCaptureMethod.CssSelector;
            field.css_selector = "ul li";
            field.has_multiple_values = true;
            result = field.Parse(html, null);
            Assert.Equal(FieldParsingResults.ResultType.MultipleMatches, result.result_type);
            Assert.Equal(new[] { "pen", "ink" }, result.field_values.Select(v => v.captured_text));

            field.html_capture_method = HTMLCaptureMethod.XPath;
            field.xpath = "//td[";
            Assert.Equal(FieldParsingResults.ResultType.Error, field.Parse(html, null).result_type);

            // AngleSharp has registered the code-page encodings: code page 0, which HttpListener looks up
            // on its first request (the sign-in's redirect, for one), still resolves.
            Assert.NotNull(Encoding.GetEncoding(0, new EncoderExceptionFallback(), new DecoderExceptionFallback()));
        }

        [Fact]
        public void FilteringAndReplacingTransformsTheWholeText()
        {
            FieldFilteringAndReplacing field = new FieldFilteringAndReplacing
            {
                name = "clean",
                replace_the_following_text = true, replace_the_following_text_text = "Order (\\d+)", replace_the_following_text_with_this_text = "#$1",
                replace_the_following_text_text_is_wildcard_expression = true,
                replace_any_of_the_following_characters = true, replace_any_of_the_following_characters_text = ";,", replace_any_of_the_following_characters_with_this_text = "/",
                uppercase_the_text = true
            };
            FieldParsingResults result = field.Parse("Order 77; pen, ink", null);
            Assert.Equal(FieldParsingResults.ResultType.SingleMatch, result.result_type);
            Assert.Equal("#77/ PEN/ INK", result.field_values.Single().captured_text);

            field.replace_the_following_text_text_is_wildcard_expression = false;
            field.replace_the_following_text_text = "pen";
            field.replace_the_following_text_with_this_text = "pencil";
            field.uppercase_the_text = false;
            field.lowercase_the_text = true;
            Assert.Equal("order 77/ pencil/ ink", field.Parse("Order 77; pen, ink", null).field_values.Single().captured_text);
        }

        [Fact]
        public void ScriptFieldsCompileUnderMonoWithHtmlAgilityPackAndReportCompileErrors()
        {
            FieldScriptCS field = new FieldScriptCS
            {
                name = "cells",
                script =
                    "using System.Collections.Generic;\n" +
                    "public class Cells : EmailParserBackendApi.ScriptingInterface.ScriptBasedParser {\n" +
                    "    public override List<string> ExtractTextFrom(string input_text) {\n" +
                    "        var document = new HtmlAgilityPack.HtmlDocument();\n" +
                    "        document.LoadHtml(input_text);\n" +
                    "        var cells = new List<string>();\n" +
                    "        foreach (var node in document.DocumentNode.SelectNodes(\"//td\")) cells.Add(node.InnerText.ToUpper());\n" +
                    "        return cells;\n" +
                    "    }\n" +
                    "}\n"
            };
            FieldParsingResults result = field.Parse("<table><tr><td>pen</td><td>ink</td></tr></table>", null);
            Assert.True(result.result_type == FieldParsingResults.ResultType.MultipleMatches, result.error_message);
            Assert.Equal(new[] { "PEN", "INK" }, result.field_values.Select(v => v.captured_text));

            field = new FieldScriptCS { name = "broken", script = "public class Broken : EmailParserBackendApi.ScriptingInterface.ScriptBasedParser { }" };
            result = field.Parse("text", null);
            Assert.Equal(FieldParsingResults.ResultType.Error, result.result_type);
            Assert.Contains(".NET source code line 1", result.error_message);
        }

        [Fact]
        public void AttachmentReadersReadTxtHtmlAndPdfAttachmentsOfTheEmail()
        {
            using (EmailFolder folder = new EmailFolder("attachments"))
            {
                Email email = folder.Load(folder.Write("with_attachments.eml", EmailFolder.WithAttachments(
                    Tuple.Create("notes.txt", "text/plain", Encoding.UTF8.GetBytes("Ship by Friday")),
                    Tuple.Create("summary.html", "text/html", Encoding.UTF8.GetBytes("<html><body><p>Paid in <b>full</b></p></body></html>")),
                    Tuple.Create("invoice.pdf", "application/pdf", EmailFolder.Pdf("Invoice 1001", "Total 120.50")))));
                Parser parser = folder.Add(new Parser { name = "attachments", applied_to_emails_from_emailsource_or_filter_id = folder.source.id });
                folder.Add(new FieldAttachmentReader { name = "$all", belongs_to_the_parser_id = parser.id, get_field_from = EmailFields.Body, trim_output = true });
                folder.Add(new FieldAttachmentReader { name = "$pdf_page_2", belongs_to_the_parser_id = parser.id, get_field_from = EmailFields.Body, use_file_filter = true, file_filter = "*.doc;*.PDF", pdf_page_range = "2", trim_output = true });
                folder.Add(new FieldAttachmentReader { name = "$pdf_pages", belongs_to_the_parser_id = parser.id, get_field_from = EmailFields.Body, use_file_filter = true, file_filter = "invoice.*", pdf_page_range = "1-2", pdf_sort_text_by_position = true, trim_output = true });
                folder.Add(new FieldAttachmentReader { name = "$none", belongs_to_the_parser_id = parser.id, get_field_from = EmailFields.Body, use_file_filter = true, file_filter = "*.docx" });

                string output = folder.Process(email);

                Assert.Equal(new List<string> { "Ship by Friday", "Paid in full", "Invoice 1001\n\fTotal 120.50" }, email.fields.GetValues("$all").Select(v => v.Replace("\r", "")).ToList());
                Assert.Equal("Total 120.50", email.fields.GetValue("$pdf_page_2"));
                Assert.Matches("^Invoice 1001\\s+Total 120.50$", email.fields.GetValue("$pdf_pages"));
                Assert.Equal("", email.fields.GetValue("$none"));
                Assert.Contains("Skipping attachment", output);
                Assert.Contains("FILE FILTER parameter: *.docx", output);
            }
        }

        // Field.Parse cleans the input of text fields before they run and their values after.
        [Theory]
        [InlineData(false, false, false, false, "  first\r\n\r\n<b>second</b> &amp; last  \r\n")]
        [InlineData(true, false, false, false, "  first  <b>second</b> &amp; last   ")]
        [InlineData(false, true, false, false, "  first\r\n<b>second</b> &amp; last  \r\n")]
        [InlineData(false, false, true, false, "first\r\n\r\n<b>second</b> &amp; last")]
        [InlineData(false, false, false, true, "  first\r\n\r\nsecond & last  \r\n")]
        public void TheInputAndOutputOptionsOfFieldParseApplyToTextFields(bool remove_line_breaks, bool remove_empty_lines, bool trim, bool html_to_text, string expected)
        {
            FieldStartsWithContinuesUntil field = new FieldStartsWithContinuesUntil
            {
                name = "note", start_delimiter = "Note:", end_delimiter_type = DelimiterType.end_of_text,
                remove_line_breaks_from_input = remove_line_breaks, remove_empty_lines = remove_empty_lines, trim_output = trim, convert_html_to_plain_text = html_to_text
            };
            Assert.Equal(expected, field.Parse("Note:  first\r\n\r\n<b>second</b> &amp; last  \r\n", null).field_values.Single().captured_text);
        }
    }
}
