/*
 * Saves the email being processed to disk as EML or MSG, in a folder built from field placeholders
 * and under a name taken from the subject. RunSpecific builds the path and writes the file through
 * MailBee; for MSG it first saves EML to a temporary file and converts that. It then stores the
 * file name and full path in two fields and shows them as a table through OutputHandler.
 * ActionGetAddedFields reports the same two field names.
 */
using EmailParserBackendApi.Model.Items;
using EmailParserBackendApi.Model.Sources;
using EmailParserBackendApi.Model.Sources.Inboxes;
using EmailParserBackendApi.InternalServices;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
using System.Xml.Serialization;


using System.Text.RegularExpressions;

namespace EmailParserBackendApi.Model.Actions
{
    [Serializable]
    [DataContract]
    public class ActionEmailSaver : Action
    {
        public ActionEmailSaver() : base()
        {
        }

        [DataMember]
        public string save_emails_to { get; set; }

        /// <summary>
        /// Any value other than MSG is saved as EML.
        /// </summary>
        [DataMember]
        public EmailFormat save_as_format { get; set; }

        public enum EmailFormat
        {
            EML,
            MSG
        }

        // any code after this point will be executed after the action has been deserialized from XML:
        protected override void OnDeserializedSpecific()
        {
            // DataContract deserialization skips constructors and initializers, so a missing
            // element would leave this null.
            if (save_emails_to == null)
                save_emails_to = "";
        }

        protected override void RunSpecific()
        {
            // Placeholders in save_emails_to are filled with field values as returned by
            // ActionAttachmentSaver.get_field_values_as_folder_names.
            string path = ReplacePlaceHoldersWithFieldValues(save_emails_to, ActionAttachmentSaver.get_field_values_as_folder_names(EmailProcessor.email_being_processed.fields));

            string EXPRESSION = @"[<>:""/\\|?*]";

            string replacement = "";

            // Characters Windows forbids in file names are removed from the subject, so 'Re:
            // Invoice?' becomes 'Re Invoice' and the file becomes 'Re Invoice.eml' inside the
            // folder; an empty subject leaves only the extension as the name.
            string filenameWithoutSubject = Regex.Replace(EmailProcessor.email_being_processed.fields.GetValue(FieldNames.EMAIL_SUBJECT), EXPRESSION, replacement);

            string path_without_extension = path + Path.DirectorySeparatorChar + filenameWithoutSubject;

            FieldValueList new_fields = new FieldValueList();
            if (save_as_format == EmailFormat.MSG)
            {
                string saved_file_path = path_without_extension + ".msg";
                // MailBee writes EML to this temporary file first, and MsgConvert then turns it
                // into the MSG target.
                string temp_eml_path = Path.GetTempFileName();

                OutputHandler.SendMessage("Saving email to file: " + saved_file_path);

                EmailProcessor.email_being_processed.mailbee_email.SaveMessage(temp_eml_path);

                // now, convert the file to MSG format
                MailBee.Outlook.MsgConvert converter = new MailBee.Outlook.MsgConvert();

                // delete previous file, if any
                if (File.Exists(saved_file_path))
                    File.Delete(saved_file_path);

                // The target was deleted just above if it existed, so an earlier file of the same
                // name is replaced.
                converter.EmlToMsg(temp_eml_path, saved_file_path);

                // delete temp file
                File.Delete(temp_eml_path);

                // The file name and full path are set on the email's own fields, while new_fields
                // holds the same pair only for the display table.
                EmailProcessor.email_being_processed.fields.SetValue(FieldNames.EMAIL_EXTRACTED_FILES, Path.GetFileName(saved_file_path));
                EmailProcessor.email_being_processed.fields.SetValue(FieldNames.EMAIL_EXTRACTED_FILES_FULLPATH, saved_file_path);

                new_fields.AddValue(FieldNames.EMAIL_EXTRACTED_FILES, Path.GetFileName(saved_file_path));
                new_fields.AddValue(FieldNames.EMAIL_EXTRACTED_FILES_FULLPATH, saved_file_path);
            }
            else // assume EML
            {
                string saved_file_path = path_without_extension + ".eml";

                OutputHandler.SendMessage("Saving email to file: " + saved_file_path);

                EmailProcessor.email_being_processed.mailbee_email.SaveMessage(saved_file_path);

                EmailProcessor.email_being_processed.fields.SetValue(FieldNames.EMAIL_EXTRACTED_FILES, Path.GetFileName(saved_file_path));
                EmailProcessor.email_being_processed.fields.SetValue(FieldNames.EMAIL_EXTRACTED_FILES_FULLPATH, saved_file_path);

                new_fields.AddValue(FieldNames.EMAIL_EXTRACTED_FILES, Path.GetFileName(saved_file_path));
                new_fields.AddValue(FieldNames.EMAIL_EXTRACTED_FILES_FULLPATH, saved_file_path);
            }



            OutputHandler.SendMessage("");

            OutputHandler.SendMessage("<b>Email Saved:</b> ", OutputHandler.MessageType.general);
            // The table lists just the two new values, and the email itself is passed along for
            // display.
            OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, field_value_list: new_fields, email_to_show: EmailProcessor.email_being_processed);





        }

        public override List<string> ActionGetAddedFields()
        {
            // Lists the two fields RunSpecific sets, which are the same for either format.
            return new List<string>() { FieldNames.EMAIL_EXTRACTED_FILES, FieldNames.EMAIL_EXTRACTED_FILES_FULLPATH };
        }

        public override void OnFinishedProcessingABatchOfEmailsSpecific()
        {
        }

        public override void OnFinishedProcessingAnEmailSpecific()
        {
        }

        override protected void DisposeSpecific()
        {
        }
    }

}
