using System;
using System.Runtime.Serialization;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model.Fields;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace EmailParserBackendApi.Model.Actions
{
    /// <summary>This is an action for parsing a field</summary>
    [Serializable]
    [DataContract]
    public class ActionParseField : Action
    {

        /// <summary>Field to parse</summary>
        [DataMember] public Model.Fields.Field field { get; set; }

        /// <summary>Default constructor</summary>
        public ActionParseField() { }

        /// <summary>This function is automatically called after the action object has been deserialized</summary>
        protected override void OnDeserializedSpecific()
        {
            // An empty field object keeps later reads of field.name and field.field_values from
            // hitting null.
            if (this.field == null)
                this.field = new EmailParserBackendApi.Model.Fields.FieldEmpty();
        }

        /// <summary>This function is ran when the action should be executed</summary>
        protected override void RunSpecific()
        {
            try
            {
                if (this.field == null)
                    return;
                // OnFinishedProcessingAnEmailSpecific sets the list to null after each email, so
                // each email starts with a new empty list here.
                if (this.field.field_values == null)
                    this.field.field_values = new List<string>();
                // When the source field is missing no parsing is done, and the field below is
                // still written, with no values.
                if (EmailProcessor.email_being_processed.fields.ContainsFieldName(this.field.get_field_from))
                {
                    foreach (string value_of_field_to_parse_from in EmailProcessor.email_being_processed.fields.GetValues(this.field.get_field_from))
                    {
                        // Attachment reader fields are never parsed from a field value here.
                        if (this.field is FieldAttachmentReader)
                            continue;
                        FieldParsingResults parsing_results = this.field.Parse(value_of_field_to_parse_from, null);
                        // A parse error is reported but does not stop the loop, and whatever
                        // values the result holds are still added.
                        if(parsing_results.result_type == FieldParsingResults.ResultType.Error)
                        {
                            OutputHandler.SendMessage("Parsing of field " + this.field.name + " generated error:", OutputHandler.MessageType.error);
                            // Splitting on both characters turns "\r\n" into an empty line:
                            // "a\r\nb" is sent as "a", "" and "b".
                            string[] error_lines = parsing_results.error_message.Split(new char[] { '\r', '\n' });
                            foreach (string error_line in error_lines)
                                OutputHandler.SendMessage(error_line, OutputHandler.MessageType.error);
                        }
                        // Values from every source value accumulate in one list, in source order.
                        this.field.field_values.AddRange(parsing_results.field_values.Select(result => result.captured_text));
                    }
                    this.field.has_been_run = true;
                }
                if (this.field.field_values.Count > 0)
                {
                    FieldValueList field_values_to_extract = new FieldValueList();
                    foreach (string got_value in this.field.field_values)
                        field_values_to_extract.AddValue(this.field.name, got_value);
                    OutputHandler.SendMessage("Entity list of extracted fields:");
                    OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, field_values_to_extract, null, EmailProcessor.email_being_processed);
                }
                else
                    OutputHandler.SendMessage("Nothing was extracted");
                // This runs even when nothing was extracted, so the field is written for later
                // actions even with an empty list.
                EmailProcessor.email_being_processed.fields.SetValues(this.field.name, this.field.field_values);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// This function needs to return a list that contains all the fields that are added
        /// by the action.
        /// </summary>
        public override List<string> ActionGetAddedFields()
        {
            List<string> return_list = new List<string>();
            if( this.field.name.Trim().Length > 0 )
                return_list.Add(this.field.name);
            return return_list;
        }

        /// <summary>This function is called when the action has finished being used as part of all currently found emails in an mailbox folder</summary>
        public override void OnFinishedProcessingABatchOfEmailsSpecific() { }

        /// <summary>This function is called when the action has finished being used as part of the processing of an entire email</summary>
        public override void OnFinishedProcessingAnEmailSpecific() {
            // Clearing the list makes the next email's run start from a new empty list rather than
            // adding to this email's values.
            if (this.field != null)
                if (this.field.field_values != null)
                    this.field.field_values = null;
        }

        /// <summary>This function is called by the .Dispose() function dependent on which type the object has.
        /// This Specific type handles any cleanup needed for a specific type</summary>
        protected override void DisposeSpecific() { }
    }
}
