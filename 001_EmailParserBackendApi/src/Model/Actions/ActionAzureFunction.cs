/*
 * An action whose run step only posts a general "Running Action." message through OutputHandler.
 * It adds no output fields, and its deserialization, batch-finished, email-finished and dispose
 * hooks are all empty, so any other work is left to the base Action class.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using EmailParserBackendApi.Model.Sources;
using EmailParserBackendApi.InternalServices;
using HtmlAgilityPack;
using Newtonsoft.Json;
using System.IO.Compression;

namespace EmailParserBackendApi.Model.Actions
{
    [Serializable]
    [DataContract]
    public class ActionAzureFunction : Action
    {

        public ActionAzureFunction() : base()
        {
        }

        protected override void RunSpecific()
        {
            OutputHandler.SendMessage("Running Action.", OutputHandler.MessageType.general);
        }

        public override List<string> ActionGetAddedFields()
        {
            // An empty list means this action contributes no extra fields for later steps to read.
            return new List<string>
            {
            };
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
