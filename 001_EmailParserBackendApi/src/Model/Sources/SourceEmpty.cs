/*
 * A Source with nothing behind it. Each listing call yields an empty list, the page lookup and
 * total count yield zero, and a UID lookup yields null. The lifecycle hooks do nothing. It
 * advertises no searching, sorting, listing or deleting, and delete and move requests only send an
 * error message through OutputHandler instead of acting or throwing.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

using EmailParserBackendApi.InternalServices;

namespace EmailParserBackendApi.Model.Sources
{
    [DataContract]
    [Serializable]
    public class SourceEmpty : Source
    {
        public SourceEmpty() : base()
        {
        }

#region source type specific
        protected override void CheckForNewEmailsAndUpdateStatusIfRequiredSpecific()
        {
        }

        /// <summary>
        /// Returns null for any UID because there is no store to read a message from, so callers
        /// get no Email object.
        /// </summary>
        protected override Email GetEmailFromUidSpecific(string uid)
        {
            return null;
        }

        protected override void CheckThatWeHaveTheEssentialParametersSpecific()
        {
        }

        protected override void TakeOtherEmailSourceSettingsSpecific(Source old_email_source)
        {
        }

        protected override void OnDeserializedSpecific()
        {
        }

        /// <summary>
        /// Returns an empty UID list with a total count of 0, so a caller paging through this
        /// source sees no pages at all.
        /// </summary>
        public override Tuple<List<string>, int> GetListOfEmailUidsSpecific(string search_query, EmailSortOrder sort_order, int page_number, int emails_per_page, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct)
        {
            return new Tuple<List<string>, int>(new List<string>(), 0);
        }

        public override List<BriefEmail> GetListOfBriefEmailsSpecific(List<string> uids, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct)
        {
            return new List<BriefEmail>();
        }

        public override int GetPageNumberForEmailSpecific(string search_query, EmailSortOrder sort_order, string email_uid)
        {
            return 0;
        }

        /// <summary>
        /// Every flag is false, telling callers that listing, search, sort and delete have no
        /// effect on this source.
        /// </summary>
        public override SourceFeatureSet GetSupportedFeatures()
        {
            return new SourceFeatureSet() { 
                searching = false, 
                sorting = false, 
                listing = false,
                deleting = false
            };
        }

        /// <summary>
        /// Reports the unsupported operation as an error message and returns normally rather than
        /// throwing, so the calling flow continues; MoveEmailTo below behaves the same way.
        /// </summary>
        public override void DeleteEmail(string email_uid)
        {
            OutputHandler.SendMessage("Type or mode isn't supported", OutputHandler.MessageType.error);
        }

        public override void MoveEmailTo(Email email_being_moved, string label_or_folder_name)
        {
            OutputHandler.SendMessage("Type or mode isn't supported", OutputHandler.MessageType.error);
        }

        public override List<string> GetEmailUidsSince(string sync_state)
        {
            return new List<string>();
        }

        protected override void OnFinishedProcessingABatchOfEmailsSpecific()
        {
        }

        protected override void OnFinishedProcessingAnEmailSpecific()
        {
        }

        protected override void DisposeSpecific()
        {
        }
#endregion source type specific
    }
}
