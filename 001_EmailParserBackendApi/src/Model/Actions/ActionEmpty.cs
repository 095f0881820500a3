/*
 * An action that, when run, only reports through OutputHandler that it does nothing; it adds no
 * fields and leaves every lifecycle hook empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using EmailParserBackendApi.InternalServices;

using OfficeOpenXml;

namespace EmailParserBackendApi.Model.Actions
{
    [DataContract]
    [Serializable]
    public class ActionEmpty : Action
    {
        public ActionEmpty() : base()
        {

        }

        protected override void RunSpecific()
        {
            // The general message is the only visible effect of running this item.
            OutputHandler.SendMessage("Do nothing item does nothing.", OutputHandler.MessageType.general);
        }

        public override List<string> ActionGetAddedFields()
        {
            // A new empty list on each call, so callers see no added fields.
            return new List<string>();
        }

        protected override void OnDeserializedSpecific()
        {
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
