/*
 * Sets or clears the label on the email being processed. When add_label is set, label_text has its
 * placeholders filled from the email's fields, is cut to 250 characters and is stored with
 * label_color; otherwise the label text is emptied and the color reset to Default.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model.Conditions;

namespace EmailParserBackendApi.Model.Actions
{
    [Serializable]
    [DataContract]
    public class ActionEmailLabel : Action
    {

        public ActionEmailLabel() : base()
        {

        }

#region Serialized Props
        [DataMember]
        public string label_text { get; set; }
        [DataMember]
        public Email.LabelColor label_color { get; set; }
        [DataMember]
        public bool add_label { get; set; }
#endregion

        protected override void RunSpecific()
        {
            // A missing label is treated as empty, so Trim below cannot fail on null.
            if (label_text == null)
                label_text = "";

            if(add_label)
            {
                // The text is trimmed before placeholders are replaced, and field values are
                // inserted without any encoding.
                string prepared_text = ReplacePlaceHoldersWithFieldValues(label_text.Trim(), 
                    EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);

                // The limit applies after substitution: a 300-character result keeps only its
                // first 250 characters.
                if (prepared_text.Length > 250)
                    prepared_text = prepared_text.Substring(0, 250);

                if (prepared_text.Length == 0)
                    OutputHandler.SendMessage($"Setting new label content to empty", OutputHandler.MessageType.general);
                else
                {
                    OutputHandler.SendMessage($"Setting new label content to", OutputHandler.MessageType.general);
                    OutputHandler.SendMessage($"{prepared_text}", OutputHandler.MessageType.general);
                }

                EmailProcessor.email_being_processed.label_text = prepared_text;
                EmailProcessor.email_being_processed.label_color = label_color;
            }
            else
            {
                OutputHandler.SendMessage($"Removing current label", OutputHandler.MessageType.general);
                // Removing a label ignores label_text and label_color and resets the email to an
                // empty text with the Default color.
                EmailProcessor.email_being_processed.label_text = "";
                EmailProcessor.email_being_processed.label_color = Email.LabelColor.Default;
            }
        }

        public override List<string> ActionGetAddedFields()
        {
            return new List<string>();
        }

        protected override void OnDeserializedSpecific()
        {
            // Restores the empty-string default when deserialized data holds no label text.
            if (label_text == null)
                label_text = "";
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
