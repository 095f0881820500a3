/*
 * Adds configured name/value pairs as fields of the email being processed, and each value may hold
 * placeholders resolved against the email's current fields. When replace_existing_fields is set,
 * every field carrying a configured name is removed first, so the new values replace the old ones
 * instead of being added alongside them. The added pairs are echoed to OutputHandler as a table,
 * and ActionGetAddedFields reports the configured names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using EmailParserBackendApi.InternalServices;

namespace EmailParserBackendApi.Model.Actions
{
    [Serializable()]
    [DataContract]
    public class ActionStaticFields : Action
    {
        public ActionStaticFields()
        {
            
        }

        /// <summary>
        /// The list starts empty, and OnDeserializedSpecific restores an empty list if
        /// deserialization leaves it null.
        /// </summary>
        [DataMember]
        public List<NameValueTuple> fields { get; set; } = new List<NameValueTuple>();

        [DataMember]
        public bool replace_existing_fields { get; set; }

        protected override void OnDeserializedSpecific()
        {
            if (this.fields == null)
            {
                this.fields = new List<NameValueTuple>();
            }
        }

        protected override void RunSpecific()
        {
            // An empty list only logs an error message; the action still finishes, adding nothing.
            if (this.fields.Count == 0)
            {
                OutputHandler.SendMessage("Consider adding some fields to this action. Currently it has no fields specified.", OutputHandler.MessageType.error, null, null, null, -1);
            }

            FieldValueList fields_added_in_this_action = new FieldValueList();

            // All removals happen before any value is substituted, so placeholders below no longer
            // see the old values of the removed fields.
            if (this.replace_existing_fields)
            {
                foreach (string field_name_to_remove in this.fields.Select(x => x.name))
                {
                    EmailProcessor.email_being_processed.fields.RemoveField(field_name_to_remove);
                }
            }
            
            foreach (var field_tuple in this.fields)
            {
                // Entries with blank names are skipped. A blank value is stored as an empty string
                // without substitution.
                if (string.IsNullOrWhiteSpace(field_tuple.name))
                {
                    continue;
                }
                if (string.IsNullOrWhiteSpace(field_tuple.value))
                {
                    fields_added_in_this_action.AddValue(field_tuple.name, "");
                    EmailProcessor.email_being_processed.fields.AddValue(field_tuple.name, "");
                }
                else
                {
                    // Each added value goes into the email's field list before the next entry is
                    // handled, so a later entry's placeholders can refer to a field added by an
                    // earlier entry.
                    string field_value_to_insert = this.ReplacePlaceHoldersWithFieldValues(field_tuple.value, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);
                    fields_added_in_this_action.AddValue(field_tuple.name, field_value_to_insert);
                    EmailProcessor.email_being_processed.fields.AddValue(field_tuple.name, field_value_to_insert);
                }
            }

            OutputHandler.SendMessage("Added fields:", OutputHandler.MessageType.general, null, null, null, -1);
            OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, fields_added_in_this_action, null, EmailProcessor.email_being_processed, -1);
        }

        /// <summary>
        /// Returns each configured name once, in order of first appearance, compared with
        /// case-sensitive ordinal equality.
        /// </summary>
        public override List<string> ActionGetAddedFields()
        {
            List<string> ret_val = new List<string>();
            foreach (string field_name in this.fields.Select(x => x.name))
            {
                if (!ret_val.Exists(x => x.Equals(field_name))) ret_val.Add(field_name);
            }
            return ret_val;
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
