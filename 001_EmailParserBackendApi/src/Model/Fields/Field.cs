using System;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using System.Collections.Generic;
using MailBee.Mime;
using EmailParserBackendApi.Services;

namespace EmailParserBackendApi.Model.Fields
{
    /// <summary>
    /// Represents a email field description about what text should be extracted 
    /// from an email's body, a field also contains the method that is used to extract the text.
    /// </summary>
    [XmlInclude(typeof(FieldRegExp)), XmlInclude(typeof(FieldHTMLTag)), XmlInclude(typeof(FieldStartsWithContinuesUntil)), XmlInclude(typeof(FieldFilteringAndReplacing))]
    [XmlInclude(typeof(FieldEmpty)), XmlInclude(typeof(FieldAttachmentReader)), XmlInclude(typeof(FieldScriptCS))]
    [KnownType(typeof(FieldAttachmentReader)), KnownType(typeof(FieldEmpty))]
    [KnownType(typeof(FieldFilteringAndReplacing)), KnownType(typeof(FieldHTMLTag)), KnownType(typeof(FieldRegExp)), KnownType(typeof(FieldScriptCS)), KnownType(typeof(FieldStartsWithContinuesUntil))]
    [DataContract]
    [Serializable]
    abstract public class Field : Item
    {
        /// <summary>
        /// Indicates that this field has already been processed.
        /// If true, then after the field has been run once, 
        /// it cannot be run again for the same email message.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public bool has_been_run = false;

        #region Exposed Properties


        /// <summary>
        /// Indicates which email header the text should be taken from.
        /// Valid values are: 
        /// email_body
        /// cc
        /// to
        /// bcc
        /// from
        /// subject_line
        /// email_timestamp
        /// </summary>
        [DataMember]
        public string get_field_from { get; set; } = "";


        /// <summary>
        /// Used only for testing the field.
        /// Stores a value that should be used as both the email's body and email's subject line to do the test.
        /// </summary>
        [DataMember]
        public string test_input_text { get; set; } = "";

        /// <summary>
        /// Stores the actual text that is extracted by the field when its ran,
        /// one entry per each match if this field allows multiple matches.
        /// </summary>
        [XmlIgnore, IgnoreDataMember]
        public List<String> field_values = new List<string>();


        #endregion Exposed Properties

        #region Implementation


        /// <summary>
        /// A reference to the parser to which this field belongs to.
        /// </summary>
        [DataMember]
        public int belongs_to_the_parser_id { get; set; }

        /// <summary>
        /// Indicates that before the field is run, 
        /// all the line breaks are removed from the 
        /// text that is given as input to the field.
        /// </summary>
        [DataMember]
        public bool remove_line_breaks_from_input { get; set; }

        /// <summary>
        /// Indicates that before the field is run, 
        /// all the empty lines are removed from the
        /// text that is given as input to the field.
        /// </summary>
        [DataMember]
        public bool remove_empty_lines { get; set; }

        /// <summary>
        /// Indicates that the empty space (tabs and line breaks and empty spaces)
        /// should be trimmed when a field has been successfully run.
        /// </summary>
        [DataMember]
        public bool trim_output { get; set; }

        /// <summary>
        /// Indicates that the html should be translated to plain text.
        /// This property translates and/or strips any html codes that the 
        /// extracted/found text has before it's send to the post processing step.
        /// </summary>
        [DataMember]
        public bool convert_html_to_plain_text { get; set; }

        /// <summary>
        /// Indicates that the field should look for and return multiple matches/occurances. 
        /// </summary>
        [DataMember]
        public bool has_multiple_values { get; set; }

        /// <summary>
        /// Indicates that upper and lower case should be ignored.
        /// </summary>
        [DataMember]
        public bool ignore_case { get; set; }

        /// <summary>
        /// Init
        /// </summary>
        protected Field()
        {
        }


        /// <summary>
        /// Called after deserialization, because members left out of the stored data arrive as null
        /// and not as the initializer's value. Each null is replaced with an empty string or list,
        /// so later code can call Length, Replace or Add without checking. Subclasses then repair
        /// their own members in OnDeserializedSpecific.
        /// </summary>
        protected override void OnDeserialized()
        {
            if (this.field_values == null)
            {
                field_values = new List<string>();
            }
            if (this.name == null)
            {
                name = "";
            }
            if (this.get_field_from == null)
            {
                get_field_from = "";
            }
            if (this.test_input_text == null)
            {
                test_input_text = "";
            }
            this.OnDeserializedSpecific();
        }
        abstract protected void OnDeserializedSpecific();


        /// <summary>
        /// Runs the field on the given text and returns the captured values.
        /// </summary>
        public FieldParsingResults Parse(string source_text, AttachmentCollection attachments)
        {
            // Every path returns a result object. An authorization failure becomes an Error result
            // and is not thrown to the caller.
            FieldParsingResults result;

            try
            {
                this.ThrowExceptionIfThisItemIsNotAuthorizedToRun();
            }
            catch (Exception e)
            {
                result = new FieldParsingResults() { error_message = e.Message, result_type = FieldParsingResults.ResultType.Error };
                return result;
            }


            // The input cleanup below works on this copy, so source_text is never changed. HTML
            // tag, script and attachment fields always get the text as it came in, and their
            // cleanup flags are ignored.
            string text = source_text;


            // Is this an html tag field?
            if (!(this is FieldHTMLTag))
            {
                // The script engine does not want any modifications (this is a no no)
                if ((!(this is FieldScriptCS)) && !(this is FieldAttachmentReader))
                {
                    /*
                     * Regular field - do its thing on a modified version of the original email text:
                    */
                    // Did the user specify that all the line breaks should be removed from the email text?
                    if (remove_line_breaks_from_input)
                    {
                        // Change all the different line break endings (for Windows, for Unix and for Mac) to empty space
                        text = text.Replace("\r\n", " ").Replace("\n", " ").Replace("\r", " ");
                    }
                    // Did the user specify that all the empty lines should be removed from the email text?
                    if (remove_empty_lines)
                    {
                        // Collapse each run of 2 or more line breaks (CRLF or LF) into its first one
                        text = System.Text.RegularExpressions.Regex.Replace(text, @"(\r?\n)(\r?\n)+", "$1", System.Text.RegularExpressions.RegexOptions.Multiline);
                    }
                }
            }


            // This runs even when both cleanup steps were skipped. Each subclass decides its own
            // result_type and error text.
            result = this.ParseSpecific(text, attachments);

            
            // Should the captured values be post-processed?
            if ((trim_output) || (convert_html_to_plain_text))
            {
                // Post-processing builds a new list and does not edit result.field_values in
                // place. Trimming happens before HTML conversion, but the conversion reads
                // old_value.captured_text, so when both flags are set the HTML output is built
                // from the untrimmed text and the trim has no effect. Removing only tab, CR, LF
                // and space leaves other whitespace, such as non-breaking spaces, in place.
                var new_values = new List<FieldParsingResults.TupleOfCapturedTextAndTextRanges>();
                foreach (var old_value in result.field_values)
                {
                    // If the tuple type is a struct, this assignment makes a copy, and changing it
                    // leaves old_value as it was. If it is a class, both names point to the same
                    // object.
                    var new_value = old_value;
                    // should we do the trimming?
                    if (trim_output)
                    {
                        new_value.captured_text = old_value.captured_text.Trim(new char[] { '\r', '\n', '\t', ' ' });
                    }
                    // should we do the html conversion?
                    if (convert_html_to_plain_text)
                    {
                        HtmlToText converter = new HtmlToText();
                        new_value.captured_text = converter.ConvertHtml(old_value.captured_text);
                    }
                    new_values.Add(new_value);
                }
                // Use the post-processed values
                result.field_values = new_values;
            }
            return result;
        }


        abstract protected FieldParsingResults ParseSpecific(string input_text, AttachmentCollection attachments);


        /// <summary>
        /// A batch hook that only forwards to the subclass. Per-email state is reset in
        /// OnFinishedProcessingAnEmail instead.
        /// </summary>
        public override void OnFinishedProcessingABatchOfEmails()
        {
            this.OnFinishedProcessingABatchOfEmailsSpecific();
        }

        abstract public void OnFinishedProcessingABatchOfEmailsSpecific();


        /// <summary>
        /// Clears the per-email state so the same field instance can run again on the next message.
        /// Without this, has_been_run would stay true and block the field, and field_values would
        /// keep growing across emails.
        /// </summary>
        public override void OnFinishedProcessingAnEmail()
        {
            has_been_run = false;
            this.field_values = new List<string>();
        }


        /// <summary>
        /// A field is a leaf item with no descendants and no ascendants, so it always returns new
        /// empty lists.
        /// </summary>
        override public List<Item> GetDirectDescendants()
        {
            return new List<Item>();
        }


        override public List<Item> GetDirectAscendants()
        {
            return new List<Item>();
        }

        override public void Dispose()
        {
            DisposeSpecific();
        }

        abstract protected void DisposeSpecific();

        #endregion Implementation
    }
}
