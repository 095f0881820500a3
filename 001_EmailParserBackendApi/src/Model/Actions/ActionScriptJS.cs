using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EmailParserBackendApi.Model.Actions
{
    [DataContract]
    [Serializable]
    public class ActionScriptJS : Action
    {
        [DataMember]
        public string script { get; set; } = "";

        public ActionScriptJS() : base()
        {
        }

        protected override void RunSpecific()
        {
        }

        public override List<string> ActionGetAddedFields()
        {
            return new List<string>();
        }

        protected override void OnDeserializedSpecific()
        {
            if (script == null) { script = ""; }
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
