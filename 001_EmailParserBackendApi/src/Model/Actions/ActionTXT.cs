/*
 * Appends one rendered piece of text to a text file each time a rule action runs. The file path
 * and the text are both templates whose placeholders are filled from fields of the email held in
 * EmailProcessor.email_being_processed, and the path is also expanded for environment variables.
 * The settings are data-contract members restored by deserialization, after which null strings
 * become empty. The batch, per-email and dispose hooks do nothing here.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Xml;
using System.Net;

using EmailParserBackendApi.InternalServices;

namespace EmailParserBackendApi.Model.Actions
{
    /// <summary>
    /// Only the four public properties are serialized; the two stream fields hold per-run state and
    /// are excluded from both XML and data-contract serialization.
    /// </summary>
    [Serializable()]
    [DataContract]
    public class ActionTXT : Action
    {
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        [IgnoreDataMember]
        private System.IO.StreamWriter stream_writer;

        [IgnoreDataMember]
        [System.Xml.Serialization.XmlIgnoreAttribute()]
        private System.IO.FileStream file_stream;

        /// <summary>
        /// Defaults are an empty path and template, a trailing line break, and encoding index 1,
        /// which RunSpecific maps to UTF-8.
        /// </summary>
        public ActionTXT()
        {
            this.TXT_file_path = "";
            this.text_template = "";

            this.insert_line_break = true;
            this.text_file_encoding_index = 1;
        }

        [DataMember]
        public string TXT_file_path { get; set; }

        [DataMember]
        public string text_template { get; set; }

        [DataMember]
        public bool insert_line_break { get; set; }

        /// <summary>
        /// 0 selects ASCII; any other value, including negatives, selects UTF-8.
        /// </summary>
        [DataMember]
        public int text_file_encoding_index { get; set; }

        /// <summary>
        /// Turns null path or template values from deserialized data into empty strings, so
        /// RunSpecific can safely Trim the path and fill the template.
        /// </summary>
        protected override void OnDeserializedSpecific()
        {
            if (this.TXT_file_path == null)
            {
                this.TXT_file_path = "";
            }

            if (this.text_template == null)
            {
                this.text_template = "";
            }
        }

        protected override void RunSpecific()
        {
            Encoding text_file_encoding;

            if (this.text_file_encoding_index == 0)
            {
                // ASCII
                text_file_encoding = System.Text.Encoding.ASCII;
            }
            else
            {
                // UTF8
                text_file_encoding = System.Text.Encoding.UTF8;
            }

            // Path placeholders use the field values converted by
            // get_field_values_as_folder_names, while the text written below uses the raw field
            // values.
            string TXT_file_path_altered = Environment.ExpandEnvironmentVariables(this.ReplacePlaceHoldersWithFieldValues(this.TXT_file_path, ActionAttachmentSaver.get_field_values_as_folder_names(EmailProcessor.email_being_processed.fields), FieldValueEncodeType.None));

            // A path that is empty or only whitespace after expansion aborts the action with an
            // exception before any file is opened.
            if (TXT_file_path_altered.Trim().Length == 0)
            {
                throw new Exception("No File Path was specified for a text file to write, in an action within a rule.");
            }

            OutputHandler.SendMessage("Preparing the File Path for the .txt file to write. Starting with the raw value from the Rule file which is a template: " + System.Net.WebUtility.UrlEncode(TXT_file_path_altered) + " but rendered nicer at: " + System.Net.WebUtility.HtmlEncode(TXT_file_path_altered), OutputHandler.MessageType.general, null, null, null, -1, "", true);

            // An existing file is opened in append mode; otherwise File.Create makes it and the
            // writer wraps that new stream.
            if (System.IO.File.Exists(TXT_file_path_altered))
            {
                // Open the file to append to it
                stream_writer = new System.IO.StreamWriter(TXT_file_path_altered, true, text_file_encoding);
            }
            else
            {
                // Create the file
                file_stream = System.IO.File.Create(TXT_file_path_altered);
                stream_writer = new System.IO.StreamWriter(file_stream, text_file_encoding);
            }

            OutputHandler.SendMessage("Writing the text.", OutputHandler.MessageType.general, null, null, null, -1);

            string tmp_text_to_write = this.ReplacePlaceHoldersWithFieldValues(this.text_template, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);
            // A single '\n' is appended rather than Environment.NewLine, so the line ending is LF
            // on every platform.
            if (this.insert_line_break) tmp_text_to_write += '\n';

            stream_writer.Write(tmp_text_to_write);

            OutputHandler.SendMessage("Completed writing of the text.", OutputHandler.MessageType.general, null, null, null, -1);

            // Clean up
            stream_writer.Close();
        }

        /// <summary>
        /// This action adds no fields to the email.
        /// </summary>
        public override List<string> ActionGetAddedFields()
        {
            return new List<string>();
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
