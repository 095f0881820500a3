using EmailParserBackendApi.Model.Sources;
using EmailParserBackendApi.InternalServices;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EmailParserBackendApi.Model.Actions
{
    /// <summary>Moves the email being processed to another folder (or label) of its email source</summary>
    [Serializable]
    [DataContract]
    public class ActionMoveEmail : Action
    {
        /// <summary>Folder or label the email is moved to; it can contain placeholders for extracted fields</summary>
        [DataMember]
        public string destination_folder { get; set; } = "";

        public ActionMoveEmail() : base()
        {
        }

        // any code after this point will be executed after the action has been deserialized from XML:
        protected override void OnDeserializedSpecific()
        {
            if (destination_folder == null)
                destination_folder = "";
        }

        protected override void RunSpecific()
        {
            string destination_folder_processed = ReplacePlaceHoldersWithFieldValues(destination_folder, EmailProcessor.email_being_processed.fields);
            if (destination_folder_processed.Trim().Length == 0)
                throw new Exception("Must supply the folder the email is moved to.");
            OutputHandler.SendMessage("Moving email to the folder " + destination_folder_processed);
            Item associated_email_source = ItemsStore.GetItemFromId(EmailProcessor.email_being_processed.associated_email_source_id);
            if (associated_email_source == null || (associated_email_source is Source) == false)
                throw new Exception("It looks like the configuration has a problem and this action is being executed without having an email source associated.");
            (associated_email_source as Source).MoveEmailTo(EmailProcessor.email_being_processed, destination_folder_processed);
        }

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

        override protected void DisposeSpecific()
        {
        }
    }
}
