/*
 * Base class for a script action: a script overrides Run, which gets the message and the email's
 * fields as a name-value collection, and can print output or call a stored action by name.
 * CallAction writes the script's fields into run_with_the_fields_from_this_email, reports the
 * action as running, prints a blank line and a title, runs it, then refills the script's
 * collection from the email. run_with_the_fields_from_this_email must be set before CallAction, or
 * dereferencing it throws.
 */
using System;
using System.Linq;
using System.Net.Mail;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Actions;
using EmailParserBackendApi.Model.Sources;
using Newtonsoft.Json;

namespace EmailParserBackendApi.ScriptingInterface
{
    public abstract class ScriptBasedAction
    {
        public void CallAction(string action_name, MailMessage msg, System.Collections.Specialized.NameValueCollection field_set)
        {
            // The first action whose name equals action_name exactly, case included, is chosen; no
            // match throws instead of silently running nothing.
            EmailParserBackendApi.Model.Actions.Action action_to_call = EmailParserBackendApi.InternalServices.ItemsStore.actions.
                FirstOrDefault(a => a.name == action_name);

            if(action_to_call==null)
            {
                throw new Exception("Attempting to call action named \"" + action_name + "\", but no action has that name." + Environment.NewLine);
            }

            // Pushes the script's edits onto the shared email before the action runs; fields
            // missing from field_set are removed from the email.
            run_with_the_fields_from_this_email.CompareAndUpdateFieldsOnEmail(field_set);

            var history_id_for_event_change_is_running = EmailParserBackendApi.InternalServices.OutputHandler.SendEvent(new EmailParserBackendApi.Model.Event()
            {
                ep_item_id = action_to_call.id,
                event_type = EmailParserBackendApi.Model.EventType.item_is_running
            });

            var new_line_history_id = EmailParserBackendApi.InternalServices.OutputHandler.SendMessage("");
            var history_id = EmailParserBackendApi.InternalServices.OutputHandler.SendMessage("--- " + "CALLING ACTION" + " ---",
                InternalServices.OutputHandler.MessageType.title, null, null, null, action_to_call.id, action_to_call.name);
            action_to_call.Run();

            // The script goes on with the fields as the called action left them, and the script
            // action writes them back to the email when the script ends.
            field_set.Clear();
            field_set.Add(run_with_the_fields_from_this_email.fields.ToNameValueCollection());
        }

        public EmailParserBackendApi.Model.Email run_with_the_fields_from_this_email;

        public abstract void Run(MailMessage msg, System.Collections.Specialized.NameValueCollection fields);

        /// <summary>
        /// Sends message to the output as a general message, with item id -1 and an empty item
        /// name.
        /// </summary>
        public void Print(string message)
        {
            EmailParserBackendApi.InternalServices.OutputHandler.SendMessage(message,
                EmailParserBackendApi.InternalServices.OutputHandler.MessageType.general, null, null, null, -1, "");
        }
    }
}
