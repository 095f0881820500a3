using System.Collections.Generic;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Filters;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// Filters on emails from a folder source, run as EmailProcessor runs them behind the licence
    /// gate: each condition plain and as a regular expression, the C# script filter compiled by
    /// CodeDom (mcs under Mono), and filters that depend on other filters.
    /// </summary>
    public class FilterTests
    {
        public FilterTests()
        {
            TestEnvironment.EnsureInitialized();
        }

        // Each row: a condition, a plain text that the invoice has and the newsletter has not, a
        // regular expression that tells them apart the same way, and the trace keys of a pass and
        // of a block in plain mode.
        [Theory]
        [InlineData("from", "ALICE@shop", "^\"Alice Buyer\" <alice@", Labels.MessageIdType.MSG_ID_P_200042, Labels.MessageIdType.MSG_ID_P_200041)]
        [InlineData("to", "orders@", "orders@example\\.com>$", Labels.MessageIdType.MSG_ID_P_200046, Labels.MessageIdType.MSG_ID_P_200045)]
        [InlineData("cc", "accounts", "^accounts@", Labels.MessageIdType.MSG_ID_P_200050, Labels.MessageIdType.MSG_ID_P_200049)]
        [InlineData("subject", "invoice 1001", "^Invoice \\d+", Labels.MessageIdType.MSG_ID_P_200054, Labels.MessageIdType.MSG_ID_P_200053)]
        [InlineData("body", "order number: 77", "^Total: [0-9.]+ EUR\\r?$", Labels.MessageIdType.MSG_ID_P_200058, Labels.MessageIdType.MSG_ID_P_200057)]
        public void EachConditionLetsTheMatchingEmailOnAndStopsTheOther(string condition, string plain, string regexp, string passed_key, string blocked_key)
        {
            using (EmailFolder folder = new EmailFolder("filter_" + condition))
            {
                Email invoice = folder.Load(folder.Write("invoice.eml", EmailFolder.Invoice));
                Email newsletter = folder.Load(folder.Write("newsletter.eml", EmailFolder.Newsletter));
                Filter filter = folder.Add(new Filter { name = condition, filters_email_from_the_email_source_id = folder.source.id });
                switch (condition)
                {
                    case "from": filter.apply_from = true; filter.from = plain; break;
                    case "to": filter.apply_to = true; filter.to = plain; break;
                    case "cc": filter.apply_cc = true; filter.cc = plain; break;
                    case "subject": filter.apply_subject = true; filter.subject = plain; break;
                    case "body": filter.apply_body = true; filter.body = plain; break;
                }

                string output = folder.Process(invoice);
                Assert.Contains(passed_key + plain, output);
                Assert.Contains(Labels.MessageIdType.MSG_ID_P_200063, output);
                output = folder.Process(newsletter);
                Assert.Contains(blocked_key + plain, output);
                Assert.Contains(Labels.MessageIdType.MSG_ID_P_200065, output);

                // The same condition as a regular expression.
                filter.evaluate_conditions_as_regexp = true;
                filter.from = filter.to = filter.cc = filter.subject = filter.body = regexp;
                Assert.Contains(Labels.MessageIdType.MSG_ID_P_200063, folder.Process(invoice));
                Assert.Contains(Labels.MessageIdType.MSG_ID_P_200065, folder.Process(newsletter));

                // A pattern that does not compile stops the email with the error.
                filter.from = filter.to = filter.cc = filter.subject = filter.body = "(unclosed";
                output = folder.Process(invoice);
                Assert.Contains(Labels.MessageIdType.MSG_ID_P_200067, output);
                Assert.DoesNotContain(Labels.MessageIdType.MSG_ID_P_200063, output);
            }
        }

        [Fact]
        public void TheScriptFilterDecidesFromTheMailMessageAndAScriptErrorStopsTheEmail()
        {
            using (EmailFolder folder = new EmailFolder("filter_script"))
            {
                Email invoice = folder.Load(folder.Write("invoice.eml", EmailFolder.Invoice));
                Email newsletter = folder.Load(folder.Write("newsletter.eml", EmailFolder.Newsletter));
                Filter filter = folder.Add(new Filter
                {
                    name = "script",
                    filters_email_from_the_email_source_id = folder.source.id,
                    apply_script_filter_cs = true,
                    // The script uses System.Xml, which only the filter's own reference list brings in.
                    script_cs_referenced_assemblies = new List<string> { "System.Xml.dll" },
                    script_filter_cs =
                        "using System.Net.Mail;\n" +
                        "public class InvoicesFromAlice : EmailParserBackendApi.ScriptingInterface.ScriptBasedEmailFilter {\n" +
                        "    public override bool FilterEmail(MailMessage msg) {\n" +
                        "        Print(\"script saw \" + msg.From.Address + \" / \" + msg.Subject);\n" +
                        "        return msg.From.Address == \"alice@shop.example\" && System.Xml.XmlConvert.ToBoolean(msg.Subject.StartsWith(\"Invoice\") ? \"true\" : \"false\");\n" +
                        "    }\n" +
                        "}\n"
                });

                string output = folder.Process(invoice);
                Assert.Contains("script saw alice@shop.example / Invoice 1001 for order 77", output);
                Assert.Contains(Labels.MessageIdType.MSG_ID_P_200073, output);
                Assert.Contains(Labels.MessageIdType.MSG_ID_P_200063, output);
                output = folder.Process(newsletter);
                Assert.Contains("script saw news@spam.example / Weekly newsletter", output);
                Assert.Contains(Labels.MessageIdType.MSG_ID_P_200074, output);
                Assert.Contains(Labels.MessageIdType.MSG_ID_P_200065, output);

                // A script that does not compile: the compiler's error is reported and the email stops.
                filter.script_filter_cs = "public class Broken : EmailParserBackendApi.ScriptingInterface.ScriptBasedEmailFilter { }";
                filter.OnFinishedProcessingABatchOfEmails();
                output = folder.Process(invoice);
                Assert.Contains(Labels.MessageIdType.MSG_ID_P_200104, output);
                Assert.Contains("FilterEmail", output);
                Assert.Contains(Labels.MessageIdType.MSG_ID_P_200067, output);
            }
        }

        [Fact]
        public void FiltersThatDependOnOtherFiltersRunAfterThemAndFollowTheirOutcome()
        {
            using (EmailFolder folder = new EmailFolder("filter_combined"))
            {
                Email invoice = folder.Load(folder.Write("invoice.eml", EmailFolder.Invoice));
                Email newsletter = folder.Load(folder.Write("newsletter.eml", EmailFolder.Newsletter));
                int source_id = folder.source.id;
                // The dependent filters come first in the list, so RunFilters must run the others before them.
                Filter pass_any = folder.Add(new Filter { name = "pass any", filters_email_from_the_email_source_id = source_id, additional_filters_condition = Filter.AdditionalFilterCondition.Must_pass_any_of_the_following_filters });
                Filter pass_all = folder.Add(new Filter { name = "pass all", filters_email_from_the_email_source_id = source_id, additional_filters_condition = Filter.AdditionalFilterCondition.Must_pass_all_of_the_following_filters });
                Filter blocked_any = folder.Add(new Filter { name = "blocked by any", filters_email_from_the_email_source_id = source_id, additional_filters_condition = Filter.AdditionalFilterCondition.Must_be_blocked_by_any_of_the_following_filters });
                Filter blocked_all = folder.Add(new Filter { name = "blocked by all", filters_email_from_the_email_source_id = source_id, additional_filters_condition = Filter.AdditionalFilterCondition.Must_be_blocked_by_all_of_the_following_filters });
                Filter is_invoice = folder.Add(new Filter { name = "invoice", filters_email_from_the_email_source_id = source_id, apply_subject = true, subject = "Invoice" });
                Filter from_alice = folder.Add(new Filter { name = "alice", filters_email_from_the_email_source_id = source_id, apply_from = true, from = "alice@" });
                Filter from_bob = folder.Add(new Filter { name = "bob", filters_email_from_the_email_source_id = source_id, apply_from = true, from = "bob@" });
                // The combination and the filter's own condition must both hold.
                Filter invoice_not_from_bob = folder.Add(new Filter { name = "invoice not from bob", filters_email_from_the_email_source_id = source_id, apply_subject = true, subject = "Invoice", additional_filters_condition = Filter.AdditionalFilterCondition.Must_be_blocked_by_all_of_the_following_filters });
                List<int> ids = new List<int> { is_invoice.id, from_alice.id };
                pass_any.ids_of_additional_filters = pass_all.ids_of_additional_filters = blocked_any.ids_of_additional_filters = blocked_all.ids_of_additional_filters = ids;
                invoice_not_from_bob.ids_of_additional_filters = new List<int> { from_bob.id };

                Dictionary<Filter, bool> passed = new Dictionary<Filter, bool>();
                folder.OnFinishing = () => { foreach (Filter f in new[] { pass_any, pass_all, blocked_any, blocked_all, invoice_not_from_bob }) passed[f] = f.email_has_passed_the_filter; };

                string output = folder.Process(invoice);
                Assert.Contains(Labels.MessageIdType.MSG_ID_P_200061, output);
                Assert.True(passed[pass_any]);
                Assert.True(passed[pass_all]);
                Assert.False(passed[blocked_any]);
                Assert.False(passed[blocked_all]);
                Assert.True(passed[invoice_not_from_bob]);

                // A disabled filter counts as blocking: with "alice" off, the invoice passes "pass any" only.
                from_alice.enabled = false;
                folder.Process(invoice);
                Assert.True(passed[pass_any]);
                Assert.False(passed[pass_all]);
                Assert.True(passed[blocked_any]);
                Assert.False(passed[blocked_all]);
                from_alice.enabled = true;

                output = folder.Process(newsletter);
                Assert.Contains(Labels.MessageIdType.MSG_ID_P_200060, output);
                Assert.False(passed[pass_any]);
                Assert.False(passed[pass_all]);
                Assert.True(passed[blocked_any]);
                Assert.True(passed[blocked_all]);
                Assert.False(passed[invoice_not_from_bob]);
            }
        }
    }
}
