/*
 * Stands in as the field type when none has been chosen: parsing adds no captured values and only
 * sets an error message asking the user to pick a field type.
 */
using System.Runtime.Serialization;
using MailBee.Mime;
using EmailParserBackendApi.Services;

namespace EmailParserBackendApi.Model.Fields
{
    /// <summary>
    /// A field which always returns an error when asked to run.
    /// </summary>
    [DataContract]
    [System.Serializable]
    public class FieldEmpty : Field
    {
        public FieldEmpty()
            : base()
        { }

        protected override void OnDeserializedSpecific()
        { }

        protected override FieldParsingResults ParseSpecific(string input_text, AttachmentCollection attachments)
        {
            // Only error_message is assigned here; result_type is not set, and field_values stays
            // empty.
            return new FieldParsingResults() { error_message = "No field type has been selected, please change the field type." };
        }


        public override void OnFinishedProcessingABatchOfEmailsSpecific()
        { }

        protected override void DisposeSpecific()
        {

        }
    }
}
