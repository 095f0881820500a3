using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using EmailParserBackendApi.InternalServices;
using Jint;

namespace EmailParserBackendApi.Model.Actions
{
    /// <summary>
    /// Runs a JavaScript script (with Jint) on the email being processed. The script gets what the
    /// C# script action gives its script: msg (the email as a System.Net.Mail.MailMessage), fields
    /// (the email's fields as a NameValueCollection: fields.Get(name), fields.GetValues(name),
    /// fields.Set(name, value), fields.Add(name, value), fields.Remove(name)), CallAction(name) to
    /// run another action by its name, and Print(text). The fields as the script leaves them become
    /// the email's fields.
    /// </summary>
    [DataContract]
    [Serializable]
    public class ActionScriptJS : Action
    {
        [DataMember]
        public string script { get; set; } = "";

        public ActionScriptJS() : base()
        {
        }

        protected override void RunSpecific()
        {
            if (script.Trim().Length == 0)
                throw new Exception("The JavaScript action has no script to run.");

            // An email with no MailBee message gets an empty one, so msg is never null in the
            // script.
            System.Net.Mail.MailMessage email_for_script = ItemsStore.ConvertToSystemNetMailMessage(EmailProcessor.email_being_processed.mailbee_email ?? new MailBee.Mime.MailMessage());
            // A separate copy taken before the script runs, used later to find which values it
            // added.
            FieldValueList original_fields = new FieldValueList(EmailProcessor.email_being_processed.fields.ToNameValueCollection());
            NameValueCollection fields_for_script = EmailProcessor.email_being_processed.fields.ToNameValueCollection();

            ScriptHost script_host = new ScriptHost(script) { run_with_the_fields_from_this_email = EmailProcessor.email_being_processed };
            script_host.Run(email_for_script, fields_for_script);

            // The script's collection replaces the email's fields wholesale, so removals by the
            // script take effect too.
            EmailProcessor.email_being_processed.fields = new FieldValueList(fields_for_script);

            // Shows the values the script added.
            FieldValueList injected_fields = new FieldValueList();
            // A null key is skipped. Only values absent before the run are listed, so removed
            // values and unchanged ones are not shown.
            foreach (string field_name in fields_for_script.AllKeys.Where(x => x != null))
                foreach (string value in fields_for_script.GetValues(field_name))
                    if (!original_fields.GetValues(field_name).Contains(value))
                        injected_fields.AddValue(field_name, value);
            if (injected_fields.GetFieldNames().Count > 0)
            {
                OutputHandler.SendMessage("Newly Injected Fields by this ScriptJS: ", OutputHandler.MessageType.general);
                OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, injected_fields, null, EmailProcessor.email_being_processed);
            }
        }

        // Gives the script the members of the C# scripts' base class: CallAction, Print and the
        // email whose fields it works on.
        private class ScriptHost : ScriptingInterface.ScriptBasedAction
        {
            private readonly string script;

            public ScriptHost(string script)
            {
                this.script = script;
            }

            public override void Run(System.Net.Mail.MailMessage msg, NameValueCollection fields)
            {
                // Scripts running longer than five minutes are stopped.
                Jint.Engine engine = new Jint.Engine(options => options.TimeoutInterval(TimeSpan.FromMinutes(5)));
                engine.SetValue("msg", msg);
                engine.SetValue("fields", fields);
                // The called action gets the script's current msg and fields.
                engine.SetValue("CallAction", new System.Action<string>(action_name => CallAction(action_name, msg, fields)));
                engine.SetValue("Print", new System.Action<object>(message => Print(message == null ? "" : message.ToString())));
                engine.Execute(script);
            }
        }

        public override List<string> ActionGetAddedFields()
        {
            // The fields the script sets or adds by a literal name.
            List<string> fields_written_in_the_script = new List<string>();
            // Finds only names given as quoted literals, e.g. fields.Set('total', x) yields
            // "total". The \1 backreference makes the closing quote match the opening one. Names
            // built at run time are not found.
            foreach (Match match in Regex.Matches(script ?? "", @"fields\.(?:Set|Add)\(\s*(""|')(?<fieldname>.*?)\1"))
            {
                string field_name = match.Groups["fieldname"].Value;
                if (!fields_written_in_the_script.Contains(field_name))
                    fields_written_in_the_script.Add(field_name);
            }
            return fields_written_in_the_script;
        }

        protected override void OnDeserializedSpecific()
        {
            if (script == null) { script = ""; }
        }

        public override void OnFinishedProcessingABatchOfEmailsSpecific()
        {
        }

        public override void OnFinishedProcessingAnEmailSpecific()
        {
        }

        protected override void DisposeSpecific()
        {
        }
    }
}
