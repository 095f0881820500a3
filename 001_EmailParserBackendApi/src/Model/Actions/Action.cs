/*
 * Base type for the steps run against the email in
 * InternalServices.EmailProcessor.email_being_processed. Run checks that the action is enabled and
 * that an email is present, checks authorization, and calls the subclass's RunSpecific, logging
 * any failure to OutputHandler instead of passing it on. It then starts the child actions found in
 * ItemsStore.actions, which link to it by apply_to_output_from_id or through an ActionHub's
 * run_after_these_items, and each child is gated by its run_condition. Subclasses fill "[[field]]"
 * templates through ReplacePlaceHoldersWithFieldValues and supply their own deserialization,
 * per-email, per-batch and dispose hooks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;


namespace EmailParserBackendApi.Model.Actions
{
    // Each concrete action is listed in both an XmlInclude and a KnownType attribute so that
    // XmlSerializer and DataContractSerializer can read and write items typed as this abstract
    // class; a new subclass needs both entries to round-trip through either serializer.
    [Serializable]
    [System.Xml.Serialization.XmlInclude(typeof(ActionAzureFunction))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionAwsLambda))]
    [KnownType(typeof(ActionRunExternalProgram))]
    [KnownType(typeof(ActionIFTTT))]
    [KnownType(typeof(ActionInsertToGoogleSheet))]
    [KnownType(typeof(ActionRunShellCommand))]
    [KnownType(typeof(ActionZapier))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionSendEmail))]
    [KnownType(typeof(ActionMySQL))]
    [KnownType(typeof(ActionHttpRequest))]
    [KnownType(typeof(ActionODBC))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionScriptJS))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionMySQL))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionODBC))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionHttpRequest))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionMsSQL))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionExcel))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionCSV))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionInsertToGoogleSheet))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionScriptCS))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionEmpty))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionPowerShell))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionRunShellCommand))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionZapier))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionIFTTT))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionRunExternalProgram))]
    [KnownType(typeof(ActionPowerShell))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionBifurcator))]
    [KnownType(typeof(ActionParseField))]
    [KnownType(typeof(ActionTXT))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionRepeat))]
    [KnownType(typeof(ActionRepeat))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionEmailLabel))]
    [KnownType(typeof(ActionStaticFields))]
    [KnownType(typeof(ActionHub))]
    [KnownType(typeof(ActionEmpty))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionTXT))]
    [KnownType(typeof(ActionCSV))]
    [KnownType(typeof(ActionExcel))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionHub))]
    [DataContract]
    [System.Xml.Serialization.XmlInclude(typeof(ActionParseField))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionStaticFields))]
    [KnownType(typeof(ActionEmailForward))]
    [KnownType(typeof(ActionEmailDeleter))]
    [KnownType(typeof(ActionAttachmentSaver))]
    [KnownType(typeof(ActionMoveEmail))]
    [KnownType(typeof(ActionAwsLambda))]
    [KnownType(typeof(ActionScriptJS))]
    [KnownType(typeof(ActionSendEmail))]
    [KnownType(typeof(ActionAzureFunction))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionMoveEmail))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionEmailForward))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionEmailSaver))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionAttachmentSaver))]
    [KnownType(typeof(ActionEmailLabel))]
    [KnownType(typeof(ActionEmailSaver))]
    [System.Xml.Serialization.XmlInclude(typeof(ActionEmailDeleter))]
    [KnownType(typeof(ActionBifurcator))]
    [KnownType(typeof(ActionMsSQL))]
    [KnownType(typeof(ActionScriptCS))]
    public abstract class Action : Item
    {
        // Chosen by the caller of ReplacePlaceHoldersWithFieldValues and applied to each
        // substituted value by EncodeFieldValue, where None, Json and CSV leave the value
        // unchanged.
        public enum FieldValueEncodeType
        {
            None,
            Url,
            Json,
            CSV,
            HTML,
            RegExp,
            CommandLineArgument
        }

        // RunChildActions starts a child only for the run conditions it tests, so an action left
        // at NotSet is never started from there.
        public Action()
        {
            run_condition = RunCondition.NotSet;
            apply_to_output_from_id = 0;
        }

        // AfterAction runs after any parent, AfterActionConditionMet and
        // AfterActionConditionNotMet only under an ActionBifurcator whose last result is true or
        // false, and AfterCalledByActionCsOrJs is never started by RunChildActions.
        [System.Runtime.Serialization.DataMember] public RunCondition run_condition { get; set; }

        // Only the absolute value is compared with a parent's id, so -7 and 7 both link to the
        // item with id 7.
        [System.Runtime.Serialization.DataMember] public int apply_to_output_from_id { get; set; } //this attribute is used when a action is nested inside another action, or a condition for example: actions in a nested output

        protected abstract void RunSpecific();

        public abstract System.Collections.Generic.List<string> ActionGetAddedFields();

        // The base step runs before the subclass fixes its own fields.
        protected override void OnDeserialized()
        {
            if (name == null) name = "";
            OnDeserializedSpecific();
        }

        protected abstract void OnDeserializedSpecific();

        // When disabled, or with no email, neither this action nor its children run. If the
        // authorization check throws, RunSpecific is skipped, but the error is only logged and the
        // child actions below still run.
        public void Run()
        {
            if (!enabled || InternalServices.EmailProcessor.email_being_processed == null) return;

            try
            {
                ThrowExceptionIfThisItemIsNotAuthorizedToRun();
                RunSpecific();
            }
            catch (Exception e)
            {
                // A thread abort is passed on; every other exception is logged here and not
                // rethrown.
                if (e.GetType() == typeof(System.Threading.ThreadAbortException)) throw;
                // An AggregateException's own message is not shown, only those of its first inner
                // exception and that one's inner exception, so at most three levels are logged.
                if (!(e is AggregateException))
                {
                    InternalServices.OutputHandler.SendMessage("Error: " + e.Message + "\r\n", InternalServices.OutputHandler.MessageType.error);
                }
                if (e.InnerException != null)
                {
                    InternalServices.OutputHandler.SendMessage("Error: " + e.InnerException.Message + "\r\n", InternalServices.OutputHandler.MessageType.error);
                    if (e.InnerException.InnerException != null)
                    {
                        InternalServices.OutputHandler.SendMessage("Error: " + e.InnerException.InnerException.Message + "\r\n", InternalServices.OutputHandler.MessageType.error);
                    }
                }
            }
            // RunChildActions is protected, so ActionRepeat can start its children itself.
            if (this.GetType() != typeof(ActionRepeat))
            {
                RunChildActions();
            }
        }

        // Runs children depth first, since each child's Run runs its own children before the next
        // sibling starts. Non-hub actions linked by parent id come first in store order, then hubs
        // listing this id; a hub is picked only through its list.
        protected void RunChildActions()
        {
            var temp = new List<Action>();
            temp.AddRange(InternalServices.ItemsStore.actions.Where(L => Math.Abs(L.apply_to_output_from_id) == this.id && !(L is ActionHub)));
            temp.AddRange(InternalServices.ItemsStore.actions.Where(L => L is ActionHub && ((ActionHub)L).run_after_these_items.Contains(this.id)));
            foreach (var calling_action in temp) //modifying the original list while iterating it will trhow exception
            {
                if (calling_action.enabled)
                {
                    // Such a child is skipped under a script parent and, matching none of the
                    // later conditions, is not run under any other parent either.
                    if (calling_action.run_condition == RunCondition.AfterCalledByActionCsOrJs)
                    {
                        if (this is ActionScriptCS || this is ActionScriptJS)
                        {
                            continue;
                        }
                    }
                    if (calling_action.run_condition == RunCondition.AfterActionConditionMet && this is ActionBifurcator)
                    {
                        // A bifurcator whose last_result is null runs neither its met nor its
                        // not-met children.
                        if (((ActionBifurcator)this).last_result != null && ((ActionBifurcator)this).last_result == true)
                        {
                            // Each start sends the item_is_running event, a blank line and a title
                            // naming the child, in that order, before its Run.
                            InternalServices.OutputHandler.SendEvent(new Event { ep_item_id = calling_action.id, event_type = EventType.item_is_running });
                            InternalServices.OutputHandler.SendMessage("", InternalServices.OutputHandler.MessageType.general);
                            InternalServices.OutputHandler.SendMessage("Interactions of: ", InternalServices.OutputHandler.MessageType.title, null, null, null, calling_action.id, calling_action.GetItemName());
                            calling_action.Run();
                            continue;
                        }
                    }
                    if (calling_action.run_condition == RunCondition.AfterActionConditionNotMet && this is ActionBifurcator)
                    {
                        if (((ActionBifurcator)this).last_result != null && ((ActionBifurcator)this).last_result == false)
                        {
                            InternalServices.OutputHandler.SendEvent(new Event { ep_item_id = calling_action.id, event_type = EventType.item_is_running });
                            InternalServices.OutputHandler.SendMessage("", InternalServices.OutputHandler.MessageType.general);
                            InternalServices.OutputHandler.SendMessage("Interactions of: ", InternalServices.OutputHandler.MessageType.title, null, null, null, calling_action.id, calling_action.GetItemName());
                            calling_action.Run();
                            continue;
                        }
                    }
                    // AfterAction children also run under a bifurcator, whatever its result.
                    if (calling_action.run_condition == RunCondition.AfterAction)
                    {
                        InternalServices.OutputHandler.SendEvent(new Event { ep_item_id = calling_action.id, event_type = EventType.item_is_running });
                        InternalServices.OutputHandler.SendMessage("", InternalServices.OutputHandler.MessageType.general);
                        InternalServices.OutputHandler.SendMessage("Interactions of: ", InternalServices.OutputHandler.MessageType.title, null, null, null, calling_action.id, calling_action.GetItemName());
                        calling_action.Run();
                    }
                }
            }
            // A blank line closes the block even when no child ran.
            InternalServices.OutputHandler.SendMessage("", InternalServices.OutputHandler.MessageType.general);
        }

        // Replaces each "[[name]]" with the last value of that field. A name that is unknown, or
        // whose lookup throws, becomes empty text, and a null value leaves the placeholder as it
        // is.
        protected string ReplacePlaceHoldersWithFieldValues(string str_with_placeholders, FieldValueList field_set, FieldValueEncodeType encode_field_value_mode = FieldValueEncodeType.None)
        {
            var final = "";

            // Matches one doubly bracketed name with no nested brackets, shortest first. For
            // example "[[a]][[b]]" gives two matches.
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex(@"\[\[[^\[\]]+?\]\]");
            System.Text.RegularExpressions.MatchCollection matches = re.Matches(str_with_placeholders);

            var field_names = new List<string>();
            var field_values = new List<string>();
            for (int i = 0; i < matches.Count; i++)
            {
                // Drops the two brackets at each end: "[[name]]" gives "name".
                string possible_field_name = matches[i].Value.Substring(2, matches[i].Value.Length - 4);
                string value_being_replaced;
                try
                {
                    value_being_replaced = field_set.GetValues(possible_field_name).ToList().Last(); //last is good cos older fields are simple text, the latest known values are Typed fields
                }
                catch
                {
                    value_being_replaced = "";
                }
                // For example, with name holding "raw" then "Ann", the entry is name with "Ann",
                // already encoded by the chosen mode.
                if (value_being_replaced != null)
                {
                    field_names.Add(possible_field_name);
                    field_values.Add(EncodeFieldValue(value_being_replaced, encode_field_value_mode));
                }
            }
            final += str_with_placeholders;
            // A name matched twice is stored twice; the first Replace changes every copy, so the
            // second finds none.
            for (int i = 0; i < field_names.Count; i++)
            {
                // Replacing in match order means a value that itself contains "[[other]]" can be
                // replaced again by a later name.
                final = final.Replace("[[" + field_names[i] + "]]", field_values[i]);
            }

            return final;
        }

        private string EncodeFieldValue(string field_value, FieldValueEncodeType type)
        {
            switch (type)
            {
                case FieldValueEncodeType.None:
                    return field_value;
                case FieldValueEncodeType.Url:
                    // "a b&c" becomes "a%20b%26c".
                    return Uri.EscapeDataString(field_value);
                case FieldValueEncodeType.Json:
                    return field_value;
                case FieldValueEncodeType.CSV:
                    return field_value;
                case FieldValueEncodeType.HTML:
                    // "<b>" becomes "&lt;b&gt;".
                    return System.Web.HttpUtility.HtmlEncode(field_value);
                case FieldValueEncodeType.RegExp:
                    // "1.5" becomes "1\.5", so the value matches literally inside a pattern.
                    return System.Text.RegularExpressions.Regex.Escape(field_value);
                case FieldValueEncodeType.CommandLineArgument:
                    // One quoted argument: quotes, and the backslashes before a quote or the end,
                    // are escaped as the started program splits its command line.
                    return "\"" + System.Text.RegularExpressions.Regex.Replace(field_value, @"(\\*)(""|\z)", m => m.Groups[1].Value + m.Groups[1].Value + (m.Groups[2].Length > 0 ? "\\\"" : "")) + "\"";
                default:
                    return field_value;
            }
        }

        public bool CausesALoop(Action calling_action)
        {
            return false;
        }

        // Both finish notifications go straight to the subclass hooks, with no shared base step.
        public override void OnFinishedProcessingABatchOfEmails()
        {
            OnFinishedProcessingABatchOfEmailsSpecific();
        }

        public override void OnFinishedProcessingAnEmail()
        {
            OnFinishedProcessingAnEmailSpecific();
        }

        public abstract void OnFinishedProcessingABatchOfEmailsSpecific();

        public abstract void OnFinishedProcessingAnEmailSpecific();

        // For actions using the base GetDirectAscendants this keeps those whose absolute
        // apply_to_output_from_id equals this id; each check does a store lookup, so the cost
        // grows with the number of actions.
        public override System.Collections.Generic.List<Item> GetDirectDescendants()
        {
            return InternalServices.ItemsStore.actions.Where(L => L.GetDirectAscendants().Exists(L1 => L1.id == this.id)).Cast<Item>().ToList();
        }

        // Gives at most one item, or an empty list when the store returns null for that id.
        public override System.Collections.Generic.List<Item> GetDirectAscendants()
        {
            var output = new System.Collections.Generic.List<Item>();
            var ascendant = InternalServices.ItemsStore.GetItemFromId(Math.Abs(this.apply_to_output_from_id));
            if (ascendant != null) output.Add(ascendant);

            return output;
        }

        public override void Dispose()
        {
            DisposeSpecific();
        }

        protected abstract void DisposeSpecific();
    }
}
