/*
 * Implements a source whose operations in this file have no mailbox behind them: the periodic
 * check, delete, move, dispose, deserialization and the processing hooks do nothing, and every
 * fetch or listing returns null, zero or an empty list. Its only working logic is the
 * essential-parameter check, which builds a path under the user's application data folder. This
 * class never sets a status containing Authenticated, yet GetSupportedFeatures still reports
 * searching, sorting, listing and deleting as available.
 */
using LogicNP.CryptoLicensing;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model.Filters;

namespace EmailParserBackendApi.Model.Sources
{
    /// <summary>
    /// Has no fields of its own, so only the data held by the base classes is serialized for it.
    /// </summary>
    [Serializable()]
    [DataContract]
    public class SourceWebAppMailbox : Source
    {

        // ------------------------------------------------------------
        // 
        ///Ctor
        ///
        /// The default constructor  
        /// 
        // ------------------------------------------------------------
        public SourceWebAppMailbox()
        {
        }


        // ------------------------------------------------------------
        // 
        ///CheckForNewEmailsAndUpdateStatusIfRequiredSpecific
        ///
        /// Will be called periodically
        /// 
        // ------------------------------------------------------------
        protected override void CheckForNewEmailsAndUpdateStatusIfRequiredSpecific()
        {
        }

        // ------------------------------------------------------------
        // 
        ///GetEmailFromUidSpecific
        ///
        /// Returns no email
        /// 
        // ------------------------------------------------------------
        protected override Email GetEmailFromUidSpecific(string uid)
        {
            // The base GetEmailFromUid and the attachment and eml methods receive this null as the
            // email.
            return null;
        }


        // ------------------------------------------------------------
        // 
        ///CheckThatWeHaveTheEssentialParametersSpecific
        ///
        /// Throws an exception if something is missing 
        /// 
        // ------------------------------------------------------------
        protected override void CheckThatWeHaveTheEssentialParametersSpecific()
        {
            // The path is the roaming application data folder plus a WebAppMailbox subfolder. It
            // is only built and tested here, not created on disk or stored.
            string app_data_folder = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "\\WebAppMailbox";

            if (app_data_folder == null || string.IsNullOrWhiteSpace(app_data_folder))
                throw new Exception("Missing the application data folder");

        }//CheckThatWeHaveTheEssentialParametersSpecific


        // ------------------------------------------------------------
        // 
        ///OnDeserializedSpecific
        ///
        /// 
        /// 
        /// 
        // ------------------------------------------------------------
        protected override void OnDeserializedSpecific()
        {
        }

        // ------------------------------------------------------------
        // 
        ///OnFinishedProcessingABatchOfEmails
        ///
        /// 
        /// 
        /// 
        // ------------------------------------------------------------
        protected override void OnFinishedProcessingABatchOfEmailsSpecific()
        {
        }//OnFinishedProcessingABatchOfEmails


        // ------------------------------------------------------------
        // 
        ///OnFinishedProcessingAnEmail
        ///
        /// 
        /// 
        /// 
        // ------------------------------------------------------------
        protected override void OnFinishedProcessingAnEmailSpecific()
        {
        }//OnFinishedProcessingAnEmail


        // ------------------------------------------------------------
        // 
        ///DisposeSpecific
        ///
        /// prepare for stop
        /// 
        // ------------------------------------------------------------
        protected override void DisposeSpecific()
        {
        }


        // ------------------------------------------------------------
        // 
        ///TakeOtherEmailSourceSettingsSpecific
        ///
        /// get specific settings
        /// 
        // ------------------------------------------------------------
        protected override void TakeOtherEmailSourceSettingsSpecific(Source old_email_source)
        {

 

        }


        // ------------------------------------------------------------
        // 
        ///GetListOfEmailUids
        ///
        ///
        ///This function is run in the UI thread
        /// 
        // ------------------------------------------------------------
        public override Tuple<List<string>, int> GetListOfEmailUidsSpecific(string search_query,
                                                                            EmailSortOrder sort_order,
                                                                            int page_number, int emails_per_page,
                                                                            ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct)
        {
            // The base GetListOfEmailUids passes this null unchanged to its caller.
            return null;
        }//GetListOfEmailUids


        // ------------------------------------------------------------
        // 
        ///GetListOfBriefEmailsSpecific
        ///
        /// This function is run in the UI thread
        /// 
        // ------------------------------------------------------------
        public override List<BriefEmail> GetListOfBriefEmailsSpecific(List<string> uids, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct)
        {

            // No brief emails are produced for any uid list.
            return null;


        }//GetListOfBriefEmailsSpecific


        /// <summary>
        /// This functions returns the giver email's page number. 
        /// This function is called from a UI background task
        /// </summary>
        /// <param name="search_query">Query used for searching in the source specific email store</param>
        /// <param name="sort_order">How the emails were sorted</param>
        /// <param name="email_uid">Uid of email we are looking for </param>
        /// <returns>Page number</returns>
        public override int GetPageNumberForEmailSpecific(string search_query,  EmailSortOrder sort_order, string email_uid)
        {

            // Every email reports page 0, whatever the query, sort order or uid.
            return 0;
        }




        // ------------------------------------------------------------
        // 
        ///GetSupportedFeatures
        ///
        ///Searching, sorting, listing and deleting.
        /// 
        // ------------------------------------------------------------
        public override SourceFeatureSet GetSupportedFeatures()
        {
            // These four flags are set to true; any other members of SourceFeatureSet keep their
            // default values.
            return new SourceFeatureSet { searching = true, sorting = true, listing = true, deleting=true };
        }


  

        // ------------------------------------------------------------
        // 
        ///DeleteEmail
        ///
        /// 
        // ------------------------------------------------------------
        public override void DeleteEmail(string email_uid)
        {

        }



        // ------------------------------------------------------------
        // 
        ///MoveEmailTo
        ///
        /// 
        // ------------------------------------------------------------
        public override void MoveEmailTo(Email email_being_moved, string label_or_folder_name)
        {

        }



        // ------------------------------------------------------------
        // 
        ///GetEmailUidsSince
        ///
        ///We call the file name the sync state
        /// 
        // ------------------------------------------------------------
        public override List<string> GetEmailUidsSince(string file_name)
        {
            // Returns an empty list for every file name, so no sync state ever yields new uids.
            return new List<string>();
      


        }



    }//SourceWebAppMailbox
}//EmailParserBackendApi.Model.Sources
