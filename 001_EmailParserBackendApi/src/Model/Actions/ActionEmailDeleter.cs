/*
 * Deletes the email currently being processed from the mail server it came from. RunSpecific reads
 * the shared EmailProcessor.email_being_processed, resolves its associated_email_source_id through
 * ItemsStore, and asks that Source to delete the message identified by the email's UID field. The
 * action adds no fields and has no work to do after an email or a batch finishes, or on disposal.
 */
using EmailParserBackendApi.Model.Items;
using EmailParserBackendApi.Model.Sources;
using EmailParserBackendApi.Model.Sources.Inboxes;
using EmailParserBackendApi.InternalServices;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.Xml.Serialization;

namespace EmailParserBackendApi.Model.Actions
{
    [Serializable]
    [DataContract]
    public class ActionEmailDeleter : Action
    {
        public ActionEmailDeleter() : base()
        {
        }

        // any code after this point will be executed after the action has been deserialized from XML:
        protected override void OnDeserializedSpecific()
        {
        }

        protected override void RunSpecific()
        {
            // The subject is logged before the source lookup, so it appears even when the lookup
            // below fails.
            OutputHandler.SendMessage("Deleting email from mail server, with subject " + EmailProcessor.email_being_processed.fields.GetValue(FieldNames.EMAIL_SUBJECT));
            Item associated_email_source = EmailParserBackendApi.InternalServices.ItemsStore.GetItemFromId(EmailProcessor.email_being_processed.associated_email_source_id);
            // An id that resolves to nothing, or to an item that is not a Source, stops the action
            // with an exception, so DeleteEmail is reached only with a real Source.
            if (associated_email_source == null || (associated_email_source is EmailParserBackendApi.Model.Sources.Source) == false)
                throw new Exception("It looks like the configuration has a problem and this action is being executed without having an email source associated.");
            (associated_email_source as Source).DeleteEmail(EmailProcessor.email_being_processed.fields.GetValue(Email.UID_FIELD));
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
