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
            if (save_emails_to == null)
                save_emails_to = "";
        }

        protected override void RunSpecific()
        {
            string path = ReplacePlaceHoldersWithFieldValues(save_emails_to, EmailProcessor.email_being_processed.fields);

            string EXPRESSION = @"[<>:""/\\|?*]";

            string replacement = "";

            string filenameWithoutSubject = Regex.Replace(EmailProcessor.email_being_processed.fields.GetValue(FieldNames.EMAIL_SUBJECT), EXPRESSION, replacement);

            string path3 = path + Path.DirectorySeparatorChar + filenameWithoutSubject;

            FieldValueList new_fields = new FieldValueList();
            if (save_as_format == EmailFormat.MSG)
            {
                string path5 = path3 + ".msg";
                string path4 = Path.GetTempFileName();

                OutputHandler.SendMessage("Saving email to file: " + path5);

                bool r = EmailProcessor.email_being_processed.mailbee_email.SaveMessage(path4);

                // now, convert the file to MSG format
                MailBee.Outlook.MsgConvert converter = new MailBee.Outlook.MsgConvert();

                // delete previous file, if any
                if (File.Exists(path5))
                    File.Delete(path5);

                converter.EmlToMsg(path4, path5);

                // delete temp file
                File.Delete(path4);

                EmailProcessor.email_being_processed.fields.SetValue(FieldNames.EMAIL_EXTRACTED_FILES, Path.GetFileName(path5));
                EmailProcessor.email_being_processed.fields.SetValue(FieldNames.EMAIL_EXTRACTED_FILES_FULLPATH, path5);

                new_fields.AddValue(FieldNames.EMAIL_EXTRACTED_FILES, Path.GetFileName(path5));
                new_fields.AddValue(FieldNames.EMAIL_EXTRACTED_FILES_FULLPATH, path5);
            }
            else // assume EML
            {
                string path5 = path3 + ".eml";

                OutputHandler.SendMessage("Saving email to file: " + path5);

                bool r = EmailProcessor.email_being_processed.mailbee_email.SaveMessage(path5);

                EmailProcessor.email_being_processed.fields.SetValue(FieldNames.EMAIL_EXTRACTED_FILES, Path.GetFileName(path5));
                EmailProcessor.email_being_processed.fields.SetValue(FieldNames.EMAIL_EXTRACTED_FILES_FULLPATH, path5);

                new_fields.AddValue(FieldNames.EMAIL_EXTRACTED_FILES, Path.GetFileName(path5));
                new_fields.AddValue(FieldNames.EMAIL_EXTRACTED_FILES_FULLPATH, path5);
            }



            OutputHandler.SendMessage("");

            OutputHandler.SendMessage("<b>Email Saved:</b> ", OutputHandler.MessageType.general);
            OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, field_value_list: new_fields, email_to_show: EmailProcessor.email_being_processed);





        }

        public override List<string> ActionGetAddedFields()
        {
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
