using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Actions;
using EmailParserBackendApi.Model.Fields;
using EmailParserBackendApi.Model.Filters;
using EmailParserBackendApi.Model.Items;
using EmailParserBackendApi.Model.Sources;
using Xunit;
using Xunit.Abstractions;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// The local actions, each on emails of a folder source run as the program runs them behind
    /// its licence gate: the rules of each action and the run conditions that chain them.
    /// </summary>
    public class ActionTests
    {
        readonly ITestOutputHelper log;

        public ActionTests(ITestOutputHelper log)
        {
            TestEnvironment.EnsureInitialized();
            this.log = log;
        }

        // An invoice with two PDF attachments and a text one.
        const string InvoiceWithAttachments =
            "From: \"Alice Buyer\" <alice@shop.example>\n" +
            "To: orders@example.com\n" +
            "Subject: Invoice 1001: for/order 77\n" +
            "Date: Mon, 07 Dec 2026 10:15:00 +0000\n" +
            "MIME-Version: 1.0\n" +
            "Content-Type: multipart/mixed; boundary=\"b1\"\n\n" +
            "--b1\nContent-Type: text/plain\n\nOrder number: 77\n" +
            "--b1\nContent-Type: application/octet-stream; name=invoice\nContent-Disposition: attachment; filename=invoice\n\nraw invoice\n" +
            "--b1\nContent-Type: application/pdf; name=report.pdf\nContent-Disposition: attachment; filename=report.pdf\nContent-Transfer-Encoding: base64\n\nJVBERi0xLjQgcmVwb3J0\n" +
            "--b1\nContent-Type: application/pdf; name=scan.PDF\nContent-Disposition: attachment; filename=scan.PDF\nContent-Transfer-Encoding: base64\n\nJVBERi0xLjQgc2Nhbg==\n" +
            "--b1\nContent-Type: text/plain; name=notes.txt\nContent-Disposition: attachment; filename=notes.txt\n\nnew notes\n" +
            "--b1--\n";

        string Process(EmailFolder folder, Email email)
        {
            string output = folder.Process(email);
            log.WriteLine(output);
            return output;
        }

        static Email Invoice(EmailFolder folder)
        {
            Email email = folder.Load(folder.Write("invoice.eml", EmailFolder.Invoice));
            email.fields.SetValue("$total", "120.50");
            email.fields.SetValues("$items", new List<string> { "pen", "ink" });
            return email;
        }

        [Fact]
        public void TxtAndCsvFilesAreCreatedOrAppendedAndEmptyPathsAreReported()
        {
            using (EmailFolder folder = new EmailFolder("txt_csv"))
            {
                string dir = folder.source.folder_path;
                File.WriteAllText(Path.Combine(dir, "log.csv"), "order;item\n");
                folder.Add(new ActionTXT { name = "txt", apply_to_output_from_id = folder.source.id, TXT_file_path = Path.Combine(dir, "[[SenderEmailAddress]].txt"), text_template = "[[#subject]] é [[$items]]", text_file_encoding_index = 0, insert_line_break = false });
                folder.Add(new ActionCSV { name = "csv", apply_to_output_from_id = folder.source.id, csv_file_path = Path.Combine(dir, "log.csv"), columns = new List<string> { "$total", "$items" }, separator = ';' });
                folder.Add(new ActionCSV { name = "csv quoted", apply_to_output_from_id = folder.source.id, csv_file_path = Path.Combine(dir, "quoted.csv"), columns = new List<string> { "$note", "$total" }, separator = ';' });
                folder.Add(new ActionTXT { name = "txt without path", apply_to_output_from_id = folder.source.id, TXT_file_path = "[[$missing]]" });
                folder.Add(new ActionTXT { name = "txt named by a field", apply_to_output_from_id = folder.source.id, TXT_file_path = Path.Combine(dir, "[[$name]].txt"), text_template = "[[$total]]" });
                folder.Add(new ActionCSV { name = "csv without file name", apply_to_output_from_id = folder.source.id, csv_file_path = dir, columns = new List<string> { "$total" } });

                Email invoice = Invoice(folder);
                invoice.fields.SetValue("$note", "Paris; \"north\"");
                string output = Process(folder, invoice);
                Email second = folder.Load(folder.Write("invoice2.eml", EmailFolder.Invoice.Replace("Invoice 1001", "Invoice 1002")));
                second.fields.SetValue("$name", "../outside");
                Process(folder, second);

                // ASCII text, no line break, the last value of a multi-value field; the second email appends.
                Assert.Equal("Invoice 1001 for order 77 ? inkInvoice 1002 for order 77 ? ", File.ReadAllText(Path.Combine(dir, "alice@shop.example.txt")));
                // One row per value, shorter columns padded; rows appended after the existing header.
                Assert.Equal(new[] { "order;item", "120.50;pen", ";ink" }, File.ReadAllLines(Path.Combine(dir, "log.csv")));
                // A value holding the separator or quotes is quoted.
                Assert.Equal(new[] { "\"Paris; \"\"north\"\"\";120.50" }, File.ReadAllLines(Path.Combine(dir, "quoted.csv")));
                // A field value cannot lead the path out of the folder.
                Assert.True(File.Exists(Path.Combine(dir, "..outside.txt")));
                Assert.False(File.Exists(Path.Combine(dir, "..", "outside.txt")));
                Assert.Contains("No File Path was specified for a text file to write", output);
                Assert.Contains("The file path to write does not contain a valid path with a file name.", output);
            }
        }

        [Fact]
        public void StaticParseAndRepeatActionsGiveFieldsToTheActionsAfterThem()
        {
            using (EmailFolder folder = new EmailFolder("fields"))
            {
                string txt_path = Path.Combine(folder.source.folder_path, "iterations.txt");
                ActionStaticFields statics = folder.Add(new ActionStaticFields { name = "statics", apply_to_output_from_id = folder.source.id, replace_existing_fields = true, fields = new List<NameValueTuple> { new NameValueTuple("$total", "99.00"), new NameValueTuple("$customer", "[[SenderName]] <[[SenderEmailAddress]]>"), new NameValueTuple("$empty", "") } });
                ActionParseField parse = folder.Add(new ActionParseField { name = "parse", apply_to_output_from_id = statics.id, run_condition = RunCondition.AfterAction, field = new FieldRegExp { name = "$domain", get_field_from = "$customer", expression = @"(?<=@)[a-z.]+" } });
                ActionRepeat repeat = folder.Add(new ActionRepeat { name = "repeat", apply_to_output_from_id = parse.id, run_condition = RunCondition.AfterAction, iterate_on_these_fields = new List<string> { "$items", "$colour" } });
                folder.Add(new ActionTXT { name = "each", apply_to_output_from_id = repeat.id, run_condition = RunCondition.AfterAction, TXT_file_path = txt_path, text_template = "[[$items]] [[$colour]] [[$domain]] [[$total]]" });
                folder.Add(new ActionRepeat { name = "repeat nothing", apply_to_output_from_id = folder.source.id, iterate_on_these_fields = new List<string>() });

                Email invoice = Invoice(folder);
                invoice.fields.SetValue("$colour", "blue");
                string output = Process(folder, invoice);

                Assert.Equal(new[] { "99.00" }, invoice.fields.GetValues("$total"));
                Assert.Equal("Alice Buyer <alice@shop.example>", invoice.fields.GetValue("$customer"));
                Assert.Equal("", invoice.fields.GetValue("$empty"));
                Assert.Equal(new[] { "shop.example" }, invoice.fields.GetValues("$domain"));
                // One run of the children per value; a field with fewer values repeats its last one.
                Assert.Equal(new[] { "pen blue shop.example 99.00", "ink blue shop.example 99.00" }, File.ReadAllLines(txt_path));
                Assert.Equal(new[] { "pen", "ink" }, invoice.fields.GetValues("$items"));
                Assert.Contains("ActionRepeat: iterate_on_these_fields must be defined", output);

                // Without replace_existing_fields a static value is one more value of the field.
                statics.replace_existing_fields = false;
                Email second = Invoice(folder);
                Process(folder, second);
                Assert.Equal(new[] { "120.50", "99.00" }, second.fields.GetValues("$total"));
            }
        }

        [Theory]
        [InlineData(BifurcatorLeftSideType.FieldExpression, "[[$total]]", BifurcatorCondition.IsEqual, "120.50", true)]
        [InlineData(BifurcatorLeftSideType.FieldExpression, "[[$total]]", BifurcatorCondition.IsGreaterThan, "100", true)]
        [InlineData(BifurcatorLeftSideType.FieldExpression, "[[$total]]", BifurcatorCondition.IsGreaterThan, "[[$limit]]", false)]
        [InlineData(BifurcatorLeftSideType.FieldExpression, "[[#subject]]", BifurcatorCondition.ContainsCaseInsensitive, "INVOICE", true)]
        [InlineData(BifurcatorLeftSideType.FieldExpression, "[[#subject]]", BifurcatorCondition.ContainsCaseSensitive, "INVOICE", false)]
        [InlineData(BifurcatorLeftSideType.FieldExpression, "[[#subject]]", BifurcatorCondition.MatchesRegExp, @"Invoice \d+ for order \d+", true)]
        [InlineData(BifurcatorLeftSideType.FieldExpression, "[[#subject]]", BifurcatorCondition.MatchesRegExp, @"\d+", false)]
        [InlineData(BifurcatorLeftSideType.FieldExpression, "120x50", BifurcatorCondition.MatchesRegExp, "[[$total]]", false)]
        [InlineData(BifurcatorLeftSideType.LastActionOutput, "", BifurcatorCondition.ContainsCaseSensitive, "Completed writing of the text.", true)]
        [InlineData(BifurcatorLeftSideType.LastActionOutput, "", BifurcatorCondition.ContainsCaseSensitive, "Email title", false)]
        [InlineData(BifurcatorLeftSideType.FullEmailOutput, "", BifurcatorCondition.ContainsCaseSensitive, "Email title: Invoice 1001", true)]
        public void TheBifurcatorRunsTheChildrenOfTheBranchItsConditionChooses(BifurcatorLeftSideType left_side_type, string left_side, BifurcatorCondition condition, string right_side, bool expected)
        {
            using (EmailFolder folder = new EmailFolder("bifurcator"))
            {
                string dir = folder.source.folder_path;
                ActionTXT before = folder.Add(new ActionTXT { name = "before", apply_to_output_from_id = folder.source.id, TXT_file_path = Path.Combine(dir, "before.txt"), text_template = "x" });
                ActionBifurcator bifurcator = folder.Add(new ActionBifurcator { name = "bifurcator", apply_to_output_from_id = before.id, run_condition = RunCondition.AfterAction, left_side_type = left_side_type, left_side = left_side, condition = condition, right_side = right_side });
                folder.Add(new ActionTXT { name = "met", apply_to_output_from_id = bifurcator.id, run_condition = RunCondition.AfterActionConditionMet, TXT_file_path = Path.Combine(dir, "met.txt"), text_template = "[[#subject]]" });
                folder.Add(new ActionTXT { name = "not met", apply_to_output_from_id = bifurcator.id, run_condition = RunCondition.AfterActionConditionNotMet, TXT_file_path = Path.Combine(dir, "not_met.txt"), text_template = "[[#subject]]" });

                Email email = Invoice(folder);
                email.fields.SetValue("$limit", "200");
                // The email's start, as ProcessEmail announces it before its licence gate.
                OutputHandler.SendEvent(new Event { event_type = EventType.email_processing, ep_item_id = folder.source.id });
                OutputHandler.SendMessage("<div>Email title: Invoice 1001 for order 77</div>", OutputHandler.MessageType.processing_email_header, email_to_show: email);
                Process(folder, email);

                Assert.Equal(expected, File.Exists(Path.Combine(dir, "met.txt")));
                Assert.Equal(!expected, File.Exists(Path.Combine(dir, "not_met.txt")));
            }
        }

        [Fact]
        public void ChildActionsRunByTheirRunConditionAndHubsAfterTheirListedItems()
        {
            using (EmailFolder folder = new EmailFolder("conditions"))
            {
                string runs = Path.Combine(folder.source.folder_path, "runs.txt");
                Filter filter = folder.Add(new Filter { name = "invoices", filters_email_from_the_email_source_id = folder.source.id, apply_subject = true, subject = "invoice" });
                ActionTXT passed = folder.Add(new ActionTXT { name = "passed", apply_to_output_from_id = filter.id, run_condition = RunCondition.AfterFilterPassed, TXT_file_path = runs, text_template = "passed [[#subject]]" });
                ActionTXT not_passed = folder.Add(new ActionTXT { name = "not passed", apply_to_output_from_id = filter.id, run_condition = RunCondition.AfterFilterNotPassed, TXT_file_path = runs, text_template = "not passed [[#subject]]" });
                folder.Add(new ActionTXT { name = "no condition", apply_to_output_from_id = filter.id, TXT_file_path = runs, text_template = "never" });
                folder.Add(new ActionTXT { name = "after passed", apply_to_output_from_id = passed.id, run_condition = RunCondition.AfterAction, TXT_file_path = runs, text_template = "after passed" });
                folder.Add(new ActionTXT { name = "waits for a script", apply_to_output_from_id = passed.id, run_condition = RunCondition.AfterCalledByActionCsOrJs, TXT_file_path = runs, text_template = "called by a script" });
                ActionHub hub = folder.Add(new ActionHub { name = "hub", run_condition = RunCondition.AfterAction, run_after_these_items = new List<int> { passed.id, not_passed.id } });
                folder.Add(new ActionTXT { name = "after hub", apply_to_output_from_id = hub.id, run_condition = RunCondition.AfterAction, TXT_file_path = runs, text_template = "after hub [[#subject]]" });

                Process(folder, Invoice(folder));
                Process(folder, folder.Load(folder.Write("newsletter.eml", EmailFolder.Newsletter)));

                Assert.Equal(new[]
                {
                    "passed Invoice 1001 for order 77", "after passed", "after hub Invoice 1001 for order 77",
                    "not passed Weekly newsletter", "after hub Weekly newsletter"
                }, File.ReadAllLines(runs));
            }
        }

        [Fact]
        public void ProgramsShellCommandsAndPowerShellScriptsRunWithTheFieldValues()
        {
            using (EmailFolder folder = new EmailFolder("programs"))
            {
                string dir = folder.source.folder_path;
                folder.Add(new ActionRunExternalProgram { name = "program", apply_to_output_from_id = folder.source.id, program_path = "/bin/echo", parameters = "program saw [[$total]]" });
                folder.Add(new ActionRunExternalProgram { name = "program with a value", apply_to_output_from_id = folder.source.id, program_path = "/bin/sh", parameters = "-c \"echo \\\"[$1]\\\"\" sh [[$note]]" });
                folder.Add(new ActionRunExternalProgram { name = "noisy program", apply_to_output_from_id = folder.source.id, program_path = "/bin/sh", parameters = "-c \"seq 1 20000 >&2; echo noisy program finished\"" });
                folder.Add(new ActionRunExternalProgram { name = "missing program", apply_to_output_from_id = folder.source.id, program_path = Path.Combine(dir, "no_such_program"), parameters = "" });
                folder.Add(new ActionRunShellCommand { name = "shell", apply_to_output_from_id = folder.source.id, shell_command = "printf '%s\\n' [[$note]] >> " + Path.Combine(dir, "shell.txt") });
                folder.Add(new ActionPowerShell { name = "powershell", apply_to_output_from_id = folder.source.id, script_content = "Add-Content -Path '" + Path.Combine(dir, "ps.txt") + "' -Value '[[#subject]]'\nWrite-Output \"powershell saw $(1 + 1) [[$total]]\"\nGet-Item '" + Path.Combine(dir, "no_such_file") + "'" });

                Email invoice = Invoice(folder);
                invoice.fields.SetValue("$note", "plain note");
                // A program that fills its error pipe before it ends does not stop the processing.
                string output = null;
                Assert.True(Task.Run(() => output = Process(folder, invoice)).Wait(120000));
                Email newsletter = folder.Load(folder.Write("newsletter.eml", EmailFolder.Newsletter));
                // Quotes, $( ) and backquotes in a value reach the shell as plain text.
                newsletter.fields.SetValue("$note", "it's \"$(touch " + Path.Combine(dir, "injected") + ")\" `id`");
                string newsletter_output = Process(folder, newsletter);

                Assert.Contains("program saw 120.50", output);
                // Each value is one argument, passed as it is.
                Assert.Contains(System.Net.WebUtility.HtmlEncode("[it's \"$(touch " + Path.Combine(dir, "injected") + ")\" `id`]"), newsletter_output);
                Assert.Contains("noisy program finished", output);
                Assert.Contains("20000", output);
                Assert.Contains("no_such_program", output.Substring(output.IndexOf("missing program")));
                Assert.Contains("Error: ", output.Substring(output.IndexOf("missing program")));
                Assert.Equal(new[] { "plain note", "it's \"$(touch " + Path.Combine(dir, "injected") + ")\" `id`" }, File.ReadAllLines(Path.Combine(dir, "shell.txt")));
                Assert.False(File.Exists(Path.Combine(dir, "injected")));
                Assert.Contains("powershell saw 2 120.50", output);
                Assert.Contains("Cannot find path", output);
                Assert.Equal(new[] { "Invoice 1001 for order 77", "Weekly newsletter" }, File.ReadAllLines(Path.Combine(dir, "ps.txt")));
            }
        }

        [Fact]
        public void TheLabelIsStoredWithTheEmailAndReadBackByTheService()
        {
            using (EmailFolder folder = new EmailFolder("label"))
            {
                Filter filter = folder.Add(new Filter { name = "invoices", filters_email_from_the_email_source_id = folder.source.id, apply_subject = true, subject = "invoice" });
                folder.Add(new ActionEmailLabel { name = "label", apply_to_output_from_id = filter.id, run_condition = RunCondition.AfterFilterPassed, add_label = true, label_text = "  Order [[$total]] [[$long]]", label_color = Email.LabelColor.Green });
                folder.Add(new ActionEmailLabel { name = "unlabel", apply_to_output_from_id = filter.id, run_condition = RunCondition.AfterFilterNotPassed, add_label = false });

                Email invoice = Invoice(folder);
                invoice.fields.SetValue("$long", new string('x', 300));
                Email newsletter = folder.Load(folder.Write("newsletter.eml", EmailFolder.Newsletter));
                newsletter.label_text = "old";
                newsletter.label_color = Email.LabelColor.Red;
                foreach (Email email in new[] { invoice, newsletter })
                {
                    Process(folder, email);
                    // As ProcessEmail stores each email when it has finished with it.
                    ProcessedEmailsDB.StoreEmailInfo(folder.source.id, email, "log");
                }

                Api.Service service = new Api.Service { settings_not_saved_flag = new ManualResetEvent(false) };
                List<EmailLabelData> labels = service.GetProcessedEmailLabelData(folder.source.id, new List<string> { invoice.fields.GetValue(Email.UID_FIELD), newsletter.fields.GetValue(Email.UID_FIELD) });
                Assert.Equal(("Order 120.50 " + new string('x', 300)).Substring(0, 250), labels[0].label_text);
                Assert.Equal(Email.LabelColor.Green, labels[0].label_color);
                Assert.Equal("", labels[1].label_text);
                Assert.Equal(Email.LabelColor.Default, labels[1].label_color);
            }
        }

        [Fact]
        public void AttachmentsAreSavedByFilterAndNameAndTheExistingFileRule()
        {
            using (EmailFolder folder = new EmailFolder("attachments"))
            {
                // A folder name holding the extension text keeps it when a file is numbered.
                string to = Path.Combine(folder.source.folder_path, "saved.pdf", "[[$total]]");
                string saved = Path.Combine(folder.source.folder_path, "saved.pdf", "120.50");
                Directory.CreateDirectory(saved);
                File.WriteAllText(Path.Combine(saved, "notes.txt"), "old notes");
                File.WriteAllText(Path.Combine(saved, "invoice"), "old invoice");
                ActionAttachmentSaver.IfAlreadyExists overwrite = ActionAttachmentSaver.IfAlreadyExists.overwrite, number = ActionAttachmentSaver.IfAlreadyExists.add_consecutive_number, keep = ActionAttachmentSaver.IfAlreadyExists.keep_existing_file;
                folder.Add(new ActionAttachmentSaver { name = "pdfs", apply_to_output_from_id = folder.source.id, save_email_attachments_to = to, attachment_filter = "*.pdf", if_already_exists = number });
                folder.Add(new ActionAttachmentSaver { name = "pdfs again", apply_to_output_from_id = folder.source.id, save_email_attachments_to = to, attachment_filter = "invoice;*.pdf;report.*", if_already_exists = number });
                folder.Add(new ActionAttachmentSaver { name = "keep", apply_to_output_from_id = folder.source.id, save_email_attachments_to = to, attachment_filter = "scan.???", if_already_exists = keep });
                folder.Add(new ActionAttachmentSaver { name = "notes", apply_to_output_from_id = folder.source.id, save_email_attachments_to = to, attachment_filter = "notes.txt", if_already_exists = overwrite });
                folder.Add(new ActionAttachmentSaver { name = "renamed", apply_to_output_from_id = folder.source.id, save_email_attachments_to = to, attachment_filter = "notes.txt", save_attachment_as = ActionAttachmentSaver.SaveAttachmentAs.the_following_file_name, save_attachment_as_text = "order_[[$total]]:x.txt" });
                folder.Add(new ActionAttachmentSaver { name = "prefixed", apply_to_output_from_id = folder.source.id, save_email_attachments_to = to, attachment_filter = "notes.txt", save_attachment_as = ActionAttachmentSaver.SaveAttachmentAs.the_original_file_name_prepending_this_text, save_attachment_as_text = "pre_" });
                folder.Add(new ActionAttachmentSaver { name = "dated", apply_to_output_from_id = folder.source.id, save_email_attachments_to = to, attachment_filter = "report.pdf", save_attachment_as = ActionAttachmentSaver.SaveAttachmentAs.the_original_file_name_appending_email_date_and_time });
                folder.Add(new ActionAttachmentSaver { name = "no folder", apply_to_output_from_id = folder.source.id, save_email_attachments_to = "" });

                Email invoice = folder.Load(folder.Write("invoice.eml", InvoiceWithAttachments));
                invoice.fields.SetValue("$total", "120.50");
                string output = Process(folder, invoice);
                string second_output = Process(folder, folder.Load(folder.Write("newsletter.eml", EmailFolder.Newsletter)));

                string[] files = Directory.GetFiles(saved).Select(Path.GetFileName).OrderBy(x => x).ToArray();
                Assert.Equal(new[] { "invoice", "invoice_1", "notes.txt", "order_120.50x.txt", "pre_notes.txt", "report.pdf", "report_1.pdf", "scan.PDF", "scan_1.PDF" }, files.Where(f => !f.StartsWith("report_20")).ToArray());
                Assert.Single(files, f => Regex.IsMatch(f, @"^report_\d{14}\.pdf$"));
                Assert.Equal("new notes", File.ReadAllText(Path.Combine(saved, "notes.txt")).Trim());
                Assert.Equal("%PDF-1.4 report", File.ReadAllText(Path.Combine(saved, "report_1.pdf")));
                Assert.Contains("File scan.PDF already exists. Keeping existing file.", output);
                List<string> recorded = invoice.fields.GetValues(ExtractedFields.FieldName.ep_saved_attachments);
                Assert.Equal(9, recorded.Count);
                Assert.All(recorded, path => Assert.True(File.Exists(path), path));
                Assert.Contains("At least one of the input parameters is null!", output);
                Assert.Contains("have attachments.", second_output);
            }
        }

        [Fact]
        public void TheEmailIsSavedAsEmlOrMsgNamedAfterItsSubject()
        {
            using (EmailFolder folder = new EmailFolder("save_email"))
            {
                string dir = Path.Combine(folder.source.folder_path, "saved");
                Directory.CreateDirectory(dir);
                folder.Add(new ActionEmailSaver { name = "eml", apply_to_output_from_id = folder.source.id, save_emails_to = dir, save_as_format = ActionEmailSaver.EmailFormat.EML });
                folder.Add(new ActionEmailSaver { name = "msg", apply_to_output_from_id = folder.source.id, save_emails_to = dir, save_as_format = ActionEmailSaver.EmailFormat.MSG });
                folder.Add(new ActionEmailSaver { name = "missing folder", apply_to_output_from_id = folder.source.id, save_emails_to = Path.Combine(dir, "[[$missing]]", "none") });

                Email invoice = folder.Load(folder.Write("invoice.eml", InvoiceWithAttachments));
                string output = Process(folder, invoice);
                Process(folder, folder.Load(folder.Write("newsletter.eml", EmailFolder.Newsletter)));

                string eml = Path.Combine(dir, "Invoice 1001 fororder 77.eml");
                Assert.Equal("Invoice 1001: for/order 77", MimeKit.MimeMessage.Load(eml).Subject);
                Assert.Equal(4, MimeKit.MimeMessage.Load(eml).Attachments.Count());
                MailBee.Mime.MailMessage msg = new MailBee.Outlook.MsgConvert().MsgToMailMessage(Path.Combine(dir, "Invoice 1001 fororder 77.msg"));
                Assert.Equal("Invoice 1001: for/order 77", msg.Subject);
                Assert.True(File.Exists(Path.Combine(dir, "Weekly newsletter.eml")));
                Assert.Equal(Path.Combine(dir, "Invoice 1001 fororder 77.msg"), invoice.fields.GetValue(FieldNames.EMAIL_EXTRACTED_FILES_FULLPATH));
                Assert.Contains("Error: ", output.Substring(output.IndexOf("missing folder")));
            }
        }

        [Fact]
        public void TheFolderSourceMovesAndDeletesTheEmailFiles()
        {
            using (EmailFolder folder = new EmailFolder("move_delete"))
            {
                string done = Path.Combine(folder.source.folder_path, "done");
                Filter filter = folder.Add(new Filter { name = "invoices", filters_email_from_the_email_source_id = folder.source.id, apply_subject = true, subject = "invoice" });
                folder.Add(new ActionMoveEmail { name = "move", apply_to_output_from_id = filter.id, run_condition = RunCondition.AfterFilterPassed, destination_folder = Path.Combine(done, "[[$total]]") });
                folder.Add(new ActionMoveEmail { name = "move nowhere", apply_to_output_from_id = filter.id, run_condition = RunCondition.AfterFilterPassed, destination_folder = "[[$missing]]" });
                folder.Add(new ActionEmailDeleter { name = "delete", apply_to_output_from_id = filter.id, run_condition = RunCondition.AfterFilterNotPassed });
                folder.Add(new ActionEmailDeleter { name = "delete again", apply_to_output_from_id = filter.id, run_condition = RunCondition.AfterFilterNotPassed });

                string invoice_path = folder.Write("invoice.eml", EmailFolder.Invoice);
                string newsletter_path = folder.Write("newsletter.eml", EmailFolder.Newsletter);
                string output = Process(folder, Invoice(folder));
                string second_output = Process(folder, folder.Load(newsletter_path));

                Assert.False(File.Exists(invoice_path));
                Assert.Equal(EmailFolder.Invoice.Replace("\n", "\r\n"), File.ReadAllText(Path.Combine(done, "120.50", "invoice.eml")));
                Assert.Contains("Must supply the folder the email is moved to.", output);
                Assert.False(File.Exists(newsletter_path));
                Assert.Contains("be deleted because it", second_output);
            }
        }
    }

    /// <summary>The move and delete actions on emails of an IMAP source (a private Dovecot).</summary>
    public class ImapMoveAndDeleteActionTests : IClassFixture<DovecotServer>
    {
        readonly DovecotServer dovecot;
        readonly ITestOutputHelper log;

        public ImapMoveAndDeleteActionTests(DovecotServer dovecot, ITestOutputHelper log)
        {
            TestEnvironment.EnsureInitialized();
            this.dovecot = dovecot;
            this.log = log;
        }

        [Fact]
        public void TheImapSourceMovesAndDeletesTheEmails()
        {
            dovecot.Empty("INBOX");
            List<uint> uids = dovecot.Append("INBOX",
                DovecotServer.Message("alice@shop.example", "test@localhost", "Invoice 1001", "Order number: 77"),
                DovecotServer.Message("news@spam.example", "test@localhost", "Weekly newsletter", "Offers"),
                DovecotServer.Message("bob@shop.example", "test@localhost", "Invoice 1002", "Order number: 78"));
            SourceIMAP source = new SourceIMAP { id = ItemsStore.GetNewId(), name = "imap", enabled = true, server_address = DovecotServer.HOST, server_port = dovecot.imap_port, use_default_port = false, secure_connection = false, user_name = DovecotServer.USER, password = DovecotServer.PASSWORD };
            Filter filter = new Filter { id = ItemsStore.GetNewId(), name = "invoices", enabled = true, filters_email_from_the_email_source_id = source.id, apply_subject = true, subject = "invoice" };
            List<Action> actions = new List<Action>
            {
                new ActionMoveEmail { name = "move", destination_folder = "Archive", run_condition = RunCondition.AfterFilterPassed },
                new ActionMoveEmail { name = "move nowhere", destination_folder = " ", run_condition = RunCondition.AfterFilterPassed },
                new ActionEmailDeleter { name = "delete", run_condition = RunCondition.AfterFilterNotPassed }
            };
            ItemsStore.sources.Add(source);
            ItemsStore.filters.Add(filter);
            foreach (Action action in actions)
            {
                action.id = ItemsStore.GetNewId();
                action.enabled = true;
                action.apply_to_output_from_id = filter.id;
                ItemsStore.actions.Add(action);
            }
            try
            {
                string output = "";
                foreach (uint uid in uids)
                {
                    ulong last_output_id = OutputHandler.GetLastKnownOutputId();
                    EmailProcessor.email_being_processed = source.GetEmailFromUid(uid.ToString());
                    EmailProcessor.email_being_processed.RemoveNonStandardFields();
                    EmailProcessor.RunFilters();
                    EmailProcessor.RunParsers();
                    EmailProcessor.RunActionsFeededByEmailSourcesFiltersOrParsers();
                    filter.OnFinishedProcessingAnEmail();
                    foreach (Action action in actions)
                        action.OnFinishedProcessingAnEmail();
                    EmailProcessor.email_being_processed = null;
                    output += string.Join("\n", OutputHandler.GetOutput(last_output_id).Select(x => x.Item2));
                }
                log.WriteLine(output);

                Assert.Empty(dovecot.Messages("INBOX"));
                Assert.Equal(new[] { "Invoice 1001", "Invoice 1002" }, dovecot.Messages("Archive").Select(m => m.Subject).OrderBy(x => x));
                Assert.Contains("Must supply the folder the email is moved to.", output);
            }
            finally
            {
                foreach (Action action in actions)
                    ItemsStore.actions.Remove(action);
                ItemsStore.filters.Remove(filter);
                ItemsStore.sources.Remove(source);
                source.Dispose();
            }
        }
    }
}
