using System.Collections.Generic;
using System.IO;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Actions;
using EmailParserBackendApi.Model.Items;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// The C# and JavaScript script actions on emails of a folder source: the script reads the
    /// email and its fields, changes and adds fields, prints, and calls other actions by name; the
    /// called actions see the changed fields, the script sees what they added, and the fields as
    /// the script leaves them stay on the email. An unknown action name is reported.
    /// </summary>
    public class ScriptActionTests
    {
        public ScriptActionTests()
        {
            TestEnvironment.EnsureInitialized();
        }

        const string CSharpScript = @"
using System.Collections.Specialized;
using System.Net.Mail;

public class Script : EmailParserBackendApi.ScriptingInterface.ScriptBasedAction
{
    public override void Run(MailMessage msg, NameValueCollection fields)
    {
        Print(""script saw "" + msg.Subject + "" from "" + msg.From.Address);
        fields.Set(""#subject"", msg.Subject.ToUpper());
        fields.Add(""$from_script"", msg.From.Address);
        if (msg.Subject.Contains(""newsletter""))
            CallAction(""no such action"", msg, fields);
        CallAction(""add static"", msg, fields);
        CallAction(""write"", msg, fields);
        fields.Add(""$static_seen"", fields[""$static""]);
    }
}";

        const string JavaScriptScript = @"
Print('script saw ' + msg.Subject + ' from ' + msg.From.Address);
fields.Set('#subject', msg.Subject.toUpperCase());
fields.Add('$from_script', msg.From.Address);
if (msg.Subject.indexOf('newsletter') >= 0)
    CallAction('no such action');
CallAction('add static');
CallAction('write');
fields.Add('$static_seen', fields.Get('$static'));
";

        public static IEnumerable<object[]> Scripts()
        {
            yield return new object[] { new ActionScriptCS { script = CSharpScript } };
            yield return new object[] { new ActionScriptJS { script = JavaScriptScript } };
        }

        [Theory]
        [MemberData(nameof(Scripts))]
        public void TheScriptChangesFieldsAndCallsActionsThatSeeTheChanges(Action script_action)
        {
            using (EmailFolder folder = new EmailFolder("script"))
            {
                string txt_path = Path.Combine(folder.source.folder_path, "called.txt");
                script_action.name = "script";
                script_action.apply_to_output_from_id = folder.source.id;
                folder.Add(script_action);
                // Children that wait for the script to call them: not run after it by themselves.
                folder.Add(new ActionStaticFields { name = "add static", apply_to_output_from_id = script_action.id, run_condition = RunCondition.AfterCalledByActionCsOrJs, fields = new List<NameValueTuple> { new NameValueTuple("$static", "static for [[$from_script]]") } });
                folder.Add(new ActionTXT { name = "write", apply_to_output_from_id = script_action.id, run_condition = RunCondition.AfterCalledByActionCsOrJs, TXT_file_path = txt_path, text_template = "[[#subject]]|[[$static]]" });

                Email invoice = folder.Load(folder.Write("invoice.eml", EmailFolder.Invoice));
                string output = folder.Process(invoice);

                Assert.Contains("script saw Invoice 1001 for order 77 from alice@shop.example", output);
                Assert.Equal("INVOICE 1001 FOR ORDER 77|static for alice@shop.example\n", File.ReadAllText(txt_path));
                Assert.Equal("INVOICE 1001 FOR ORDER 77", invoice.fields.GetValue(FieldNames.EMAIL_SUBJECT));
                Assert.Equal("alice@shop.example", invoice.fields.GetValue("$from_script"));
                Assert.Equal("static for alice@shop.example", invoice.fields.GetValue("$static"));
                Assert.Equal("static for alice@shop.example", invoice.fields.GetValue("$static_seen"));

                // The second email makes the script call an action that does not exist: the error
                // is reported, nothing more is called, and the email keeps its own fields.
                Email newsletter = folder.Load(folder.Write("newsletter.eml", EmailFolder.Newsletter.Replace("Weekly newsletter", "Weekly newsletter 2")));
                output = folder.Process(newsletter);

                Assert.Contains("no such action", output);
                Assert.Contains("no action has that name", output);
                Assert.Equal("INVOICE 1001 FOR ORDER 77|static for alice@shop.example\n", File.ReadAllText(txt_path));
                Assert.Equal("Weekly newsletter 2", newsletter.fields.GetValue(FieldNames.EMAIL_SUBJECT));
                Assert.False(newsletter.fields.ContainsFieldName("$static"));
            }
        }

        [Fact]
        public void TheFieldsTheJavaScriptActionWritesAreOfferedAndAnEmptyScriptIsReported()
        {
            ActionScriptJS script_action = new ActionScriptJS { script = "fields.Set('$a', '1'); fields.Add(\"$b\", '2'); fields.Set('$a', '3');" };
            Assert.Equal(new List<string> { "$a", "$b" }, script_action.ActionGetAddedFields());

            using (EmailFolder folder = new EmailFolder("empty_script"))
            {
                folder.Add(new ActionScriptJS { name = "empty", apply_to_output_from_id = folder.source.id, script = " " });
                string output = folder.Process(folder.Load(folder.Write("invoice.eml", EmailFolder.Invoice)));
                Assert.Contains("The JavaScript action has no script to run.", output);
            }
        }
    }
}
