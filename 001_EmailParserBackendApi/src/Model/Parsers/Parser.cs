/*
 * Runs the fields that belong to one parser against the email currently being processed, resolving
 * chains in which one field reads another's output. Run repeats passes over the fields until a
 * pass runs no new field. It then gives every named field at least one value, reports a table of
 * results, and writes each field's values back onto the shared email. has_been_run marks a
 * completed run until OnFinishedProcessingAnEmail clears it. Ascendant and descendant lookups link
 * the parser to its source item and to the actions that point at it, all through ItemsStore.
 */
using System;
using EmailParserBackendApi.Model.Fields;
using EmailParserBackendApi.InternalServices;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;

namespace EmailParserBackendApi.Model.Parsers
{
    [Serializable]
    [DataContract]
    public class Parser : Item
    {
        /// <summary>
        /// Read through Math.Abs in GetDirectAscendants, so a negative value and its positive
        /// counterpart resolve to the same item.
        /// </summary>
        [DataMember]
        public int applied_to_emails_from_emailsource_or_filter_id { get; set; }
        /// <summary>
        /// Not serialized. Run sets it and OnFinishedProcessingAnEmail clears it, so it only
        /// describes the current email.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public bool has_been_run;
        public Parser() : base()
        {
        }
        protected override void OnDeserialized()
        {
        }
        public Parser Clone()
        {
            // MemberwiseClone is shallow, so reference members stay shared with the original.
            Parser parser = (Parser)this.MemberwiseClone();
            return parser;
        }
        public void Run()
        {
            // Fields are looked up in ItemsStore by owner id. Their values and has_been_run flags
            // are reset so that nothing carries over from the previous email.
            List<Field> all_fields = ItemsStore.fields.Where(x => x.belongs_to_the_parser_id == id).ToList();
            foreach (Field field in all_fields)
            {
                if (field.field_values != null)
                    field.field_values.Clear();
                else
                    field.field_values = new List<string>();
                field.has_been_run = false;
            }
            if (EmailProcessor.email_being_processed.fields == null)
                EmailProcessor.email_being_processed.fields = new FieldValueList();
            // Fields with blank names are excluded from every pass and only produce this notice.
            int count = all_fields.Count(L => L.name.Trim().Length == 0);
            if (count == 1)
            {
                ulong dummy = OutputHandler.SendMessage("Search criteria found that would never return a result and was therefore not executed.", OutputHandler.MessageType.general);
            }
            else if (count > 1)
            {
                ulong dummy = OutputHandler.SendMessage("Search criteria found that would never return a result and were therefore not executed.", OutputHandler.MessageType.general);
            }
            // Each pass tries every unrun named field. A field whose source is not ready yet stays
            // unrun and is retried next pass. For example, B reads A and A reads email field
            // "body", listed as B then A. Pass 1 runs A only (1 > 0, so repeat), pass 2 runs B (2
            // > 1), and pass 3 adds none (2 = 2), so the loop stops.
            int num_fields_to_be_run, num_fields_that_have_been_run = 0;
            do
            {
                num_fields_to_be_run = all_fields.Count(L => L.has_been_run);
                foreach (Field field in all_fields.Where(L => L.has_been_run == false && L.name.Trim().Length > 0))
                {
                    // Disabled fields never run. They keep no values until the empty-string fill
                    // after the loop.
                    if (!field.enabled)
                        continue;
                    // A source name found on the email takes precedence over a field with the same
                    // name.
                    if (EmailProcessor.email_being_processed != null && EmailProcessor.email_being_processed.fields != null && EmailProcessor.email_being_processed.fields.ContainsFieldName(field.get_field_from))
                    {
                        if (field is FieldAttachmentReader)
                        {
                            // The attachment reader ignores the source value, so it parses once
                            // with "" and reads the attachments directly.
                            FieldParsingResults results = field.Parse("", EmailProcessor.email_being_processed.mailbee_email.Attachments);
                            field.field_values.AddRange(results.field_values.Select(L => L.captured_text));
                            if (results.result_type == FieldParsingResults.ResultType.Error)
                            {
                                ulong dummy = OutputHandler.SendMessage("Encountered the following error when trying to process field \"" + field.name, OutputHandler.MessageType.error);
                                foreach (string line in results.error_message.Split(new char[] { '\r', '\n' }))
                                {
                                    dummy = OutputHandler.SendMessage(line, OutputHandler.MessageType.error);
                                }
                            }
                        }
                        else
                        {
                            // An email field may hold several values. Each value is parsed, and
                            // every result is appended in order.
                            foreach (string field_value in EmailProcessor.email_being_processed.fields.GetValues(field.get_field_from))
                            {
                                FieldParsingResults results = field.Parse(field_value, EmailProcessor.email_being_processed.mailbee_email.Attachments);
                                field.field_values.AddRange(results.field_values.Select(L => L.captured_text));
                                if (results.result_type == FieldParsingResults.ResultType.Error)
                                {
                                    ulong dummy = OutputHandler.SendMessage("Encountered the following error when trying to process field \"" + field.name, OutputHandler.MessageType.error);
                                    foreach (string line in results.error_message.Split(new char[] { '\r', '\n' }))
                                    {
                                        dummy = OutputHandler.SendMessage(line, OutputHandler.MessageType.error);
                                    }
                                }
                            }
                        }
                        field.has_been_run = true;
                        continue;
                    }
                    // This is true only when a field named get_field_from already holds at least
                    // one value. An empty or not-yet-run source defers this field to a later pass.
                    bool field_exists_that_has_not_been_run = all_fields.Exists(L => (L.name == field.get_field_from) && (L.field_values != null && L.field_values.Count() > 0));
                    if (field_exists_that_has_not_been_run)
                    {
                        Field source_field = all_fields.FirstOrDefault(L => L.name == field.get_field_from);
                        if (source_field != null)
                        {
                            foreach (string field_value in source_field.field_values)
                            {
                                FieldParsingResults results = field.Parse(field_value, EmailProcessor.email_being_processed.mailbee_email.Attachments);
                                switch (results.result_type)
                                {
                                    case FieldParsingResults.ResultType.NoMatches:
                                        // An empty string is stored for each non-matching source
                                        // value. For example, three source values with one miss
                                        // still give three entries.
                                        field.field_values.Add("");
                                        break;
                                    case FieldParsingResults.ResultType.SingleMatch:
                                        field.field_values.AddRange(results.field_values.Select(L => L.captured_text));
                                        break;
                                    case FieldParsingResults.ResultType.MultipleMatches:
                                        field.field_values.AddRange(results.field_values.Select(L => L.captured_text));
                                        break;
                                    // Error results add no value, so this field can end up with
                                    // fewer entries than its source.
                                    case FieldParsingResults.ResultType.Error:
                                        OutputHandler.SendMessage("Encountered the following error when trying to process field \"" + field.name + "\": " + results.error_message, OutputHandler.MessageType.error);
                                        break;
                                }
                            }
                        }
                        field.has_been_run = true;
                    }
                    else
                    {
                        // Leaving the flag false makes the do-while retry this field, but only
                        // while the previous pass made progress.
                        field.has_been_run = false;
                    }
                }
                num_fields_that_have_been_run = all_fields.Count(L => L.has_been_run == true);
            }
            while (num_fields_that_have_been_run > num_fields_to_be_run);
            // Fields still empty, whether disabled, unresolved or never matched, get a single ""
            // so every named field has a value.
            foreach (Field field in all_fields.Where(L => L.field_values.Count == 0 && L.name.Trim().Length > 0))
            {
                field.field_values.Add("");
            }
            if (all_fields.Where(L => L.name.Trim().Length > 0).Count() > 0)
            {
                ulong dummy = OutputHandler.SendMessage("Extracted fields:", OutputHandler.MessageType.general);
                // The table lists each of this parser's fields once per value, rebuilt from
                // ItemsStore.
                dummy = OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, Clone_fields_without_activescan(all_fields), null, EmailProcessor.email_being_processed);
            }
            else
            {
                ulong dummy = OutputHandler.SendMessage("No fields extracted.", OutputHandler.MessageType.general);
            }
            foreach (Field field in all_fields)
            {
                // Values are stored on the email under each field name. Blank-named fields are
                // included with their empty lists.
                EmailProcessor.email_being_processed.fields.SetValues(field.name, field.field_values);
            }
            has_been_run = true;
        }
        private FieldValueList Clone_fields_without_activescan(List<Field> all_fields)
        {
            FieldValueList fvl = new FieldValueList();
            foreach (Field field in ItemsStore.fields.Where(L => L.belongs_to_the_parser_id == id).ToList())
            {
                foreach (string val in field.field_values)
                {
                    fvl.AddValue(field.name, val);
                }
            }
            return fvl;
        }
        public override void OnFinishedProcessingABatchOfEmails()
        {
        }
        public override void OnFinishedProcessingAnEmail()
        {
            has_been_run = false;
        }
        public override List<Item> GetDirectDescendants()
        {
            // Descendants are the actions whose own ascendant lists contain this parser's id.
            return ItemsStore.actions.Where(L => L.GetDirectAscendants().Exists(x => x.id == id)).Cast<Item>().ToList();
        }
        public override List<Item> GetDirectAscendants()
        {
            List<Item> item_tuple = new List<Item>();

            // The result list holds at most one item, and it is empty when the id is not found.
            Item item = ItemsStore.GetItemFromId(Math.Abs(applied_to_emails_from_emailsource_or_filter_id));
            if (item != null)
            {
                item_tuple.Add(item);
            }
            return item_tuple;
        }
        public override void Dispose()
        {
        }
    }
}
