/*
 * An action that does nothing when run and adds no fields; its only behaviour is naming its direct
 * ascendants, the items whose IDs are stored in run_after_these_items.
 */
using EmailParserBackendApi.InternalServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

namespace EmailParserBackendApi.Model.Actions
{
    [DataContract]
    [Serializable]
    public class ActionHub : Action
    {
        public ActionHub() : base()
        {
        }

        [DataMember]
        public List<int> run_after_these_items { get; set; }

        protected override void OnDeserializedSpecific()
        {
            // Data contract deserialization skips the constructor, so an absent list would stay
            // null without this.
            if (run_after_these_items == null) { run_after_these_items = new List<int>(); }
        }

        protected override void RunSpecific()
        {
        }

        public override List<string> ActionGetAddedFields()
        {
            return new List<string>();
        }

        public override void OnFinishedProcessingABatchOfEmailsSpecific()
        {
        }

        public override List<Item> GetDirectAscendants()
        {
            // Covers a hub made by the constructor, which never sets the list.
            if (run_after_these_items != null)
            {
                // IDs that ItemsStore resolves to null are dropped, so [3, 7] with no item 7 gives
                // only item 3.
                return run_after_these_items.Select(x => ItemsStore.GetItemFromId(x)).Where(x => x != null).ToList();
            }
            else
            {
                return new List<Item>();
            }
        }

        public override void OnFinishedProcessingAnEmailSpecific()
        {
        }

        protected override void DisposeSpecific()
        {
        }
    }
}
