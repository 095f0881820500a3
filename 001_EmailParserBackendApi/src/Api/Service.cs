/*
 * Exposes the backend's WCF operations to a client, as one service instance shared by every call.
 * The operations manage the source, filter, parser, field and action lists held in ItemsStore, run
 * OAuth checks, check licenses, and browse and queue emails. Slow lookups use a begin/poll/cancel
 * pattern: a BeginTask method checks its arguments and gets a task id from a TaskManager, the
 * matching GetTaskResult method polls that id, and a private underscore method or inline delegate
 * does the work. Most operations hold mutex_operation_in_progress for their whole body. Every
 * change sets settings_not_saved_flag and returns OutputHandler event history ids, which the
 * client can match against GetOutputAndEvents. Settings files travel in chunks: UploadSettingsFile
 * then LoadEPSettingsFile, or SaveToEPSettingsFile then DownloadEPSettingsFile.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Actions;
using EmailParserBackendApi.Model.Sources;
using EmailParserBackendApi.Model.Fields;
using EmailParserBackendApi.Model.Filters;
using EmailParserBackendApi.Model.Parsers;
using EmailParserBackendApi.InternalServices;
using System.Threading;
using System.IO;
using System.Reflection;
using Action = EmailParserBackendApi.Model.Actions.Action;

namespace EmailParserBackendApi.Api
{
    // Instansiate a single instance of our Service object. Various resource will be accessed, so a single instance
    // makes it easier to manage them. If an additional layer of rest endpoints is implemented, for manage an account,
    // for example, it may make sense to switch to PerCall allocation, to make sure that each call has its own instance
    // of the Service object. And allocation for objects that require access to a large amount of data, and it probably
    // wouldn't scale well if allocated on a PerCall basis.
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    [ServiceContract]
    public class Service
    {
        /// <summary>
        /// Background worker for IMAP folder listings. Its input is an IMAP source id and its
        /// result is that source's folder names. Its body is the inline delegate built in the
        /// constructor. BeginTaskGetImapFolders starts its tasks and GetTaskResultGetImapFolders
        /// reads them, both looking ids up in this worker only.
        /// </summary>
        private TaskManager<int, List<string>> get_imap_folders_thread_worker;
        /// <summary>
        /// Background worker for OAuth state checks on Gmail sources, Office 365 sources and Google
        /// Sheets actions. Its inline body can sleep several seconds between polls, so
        /// BeginTaskCheckOAuthState returns a task id instead of the state, and the client reads
        /// the answer through GetTaskRestultCheckOAuthState.
        /// </summary>
        private TaskManager<int, OAuthState> oauth_state_worker;
        /// <summary>
        /// Background worker whose body is _get_office365_folders. Its result is the folder info
        /// list of one Office 365 source.
        /// </summary>
        private TaskManager<int, List<Office365FolderInfo>> get_office365_folders_worker;
        /// <summary>
        /// Background worker whose body is _get_drive_items. Its input is the id of an
        /// ActionInsertToGoogleSheet, not a source id.
        /// </summary>
        private TaskManager<int, List<GoogleDriveItemInfo>> get_drive_items_worker;

        // Even though there're multiple threads we will only have a single command handled at a time.
        public ManualResetEvent settings_not_saved_flag;

        /// <summary>
        /// Shared lock that serialises operations touching ItemsStore and the temp settings paths.
        /// A few methods do not take it: CancelOAuthWaitingForAuthorization, GetLicenseStatus,
        /// GetSourceStatus, GetItemsStatus, the log snapshot calls, GetUpTime, Exit, the output and
        /// event polling calls, the debug mode calls and DebugClearFinishedTasks. Those can run
        /// while a locked operation is in progress. Task bodies run by the TaskManagers do not take
        /// this lock either.
        /// </summary>
        public object mutex_operation_in_progress;


        /// <summary>
        /// Local wall-clock time at construction. GetUpTime subtracts it from DateTime.Now, so both
        /// ends use local time.
        /// </summary>
        public DateTime start_time;

        /// <summary>
        /// Builds all nine TaskManagers, binding two to inline delegates and seven to the private
        /// underscore methods further down. It also creates the lock, records the start time and
        /// blanks both temp settings paths. settings_not_saved_flag is not assigned here. Every
        /// mutating operation calls Set on it, so the owner of this object must assign it before
        /// such calls arrive. If it is still null, those calls end in a FaultException.
        /// </summary>
        public Service()
        {
            // Task body for IMAP folders. It repeats the checks that BeginTaskGetImapFolders
            // already made because it looks the item up again when the task runs, and the item may
            // have been deleted or replaced by then. report_progress_func and is_task_cancelled
            // are accepted to match the TaskManager delegate shape but are not used here.
            get_imap_folders_thread_worker = new TaskManager<int, List<string>>(
                delegate(int email_source_id, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled)
                {
                    // Any failure, including the FaultExceptions thrown inside this block, is
                    // logged as debug output with its stack trace and rethrown as a new
                    // FaultException carrying only the message text.
                    try
                    {
                        // Check parameters
                        var item = ItemsStore.GetItemFromId(email_source_id);
                        // An id can disappear between BeginTaskGetImapFolders and the run, for
                        // example after DeleteItems. This gives a message for that case instead of
                        // a null dereference.
                        if (item == null)
                        {
                            throw new FaultException("Item with id (" + email_source_id + @") was not found.");
                        }

                        // The type test also catches an id that now belongs to a different kind of
                        // item, for instance after SetList replaced the list.
                        if (!(item is SourceIMAP))
                        {
                            throw new FaultException(
                                "Item with id (" + email_source_id + @") is not an IMAP source.");
                        }

                        // Get list of folders
                        return (item as SourceIMAP).GetFolders();
                    }
                    catch (Exception e)
                    {
                        OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                        OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                        throw new FaultException(e.Message);
                    }
                }
            );

            // Task body for OAuth state. It first maps the item to the email address and service
            // type that identify its stored credentials. A Gmail source gives name and GMail, an
            // Office 365 source gives name and MicrosoftGraph, and a Google Sheets action gives
            // email_address and GoogleSheets. It then polls the item's own authorization-state
            // method.
            oauth_state_worker = new TaskManager<int, OAuthState>(
                delegate(int item_id, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled)
                {
                    try
                    {
                        // Check parameters
                        var item = ItemsStore.GetItemFromId(item_id);
                        if (item == null)
                        {
                            throw new FaultException("Item with id (" + item_id + @") was not found.");
                        }

                        // Filled by the type branches below and used only to find the matching
                        // stored token container.
                        string email_address;
                        OAuthServiceType service_type;
                        // The same type order is used again inside the polling loop. Both chains
                        // must list the same three types, or the loop reaches its throwing branch.
                        if (item is SourceGmail)
                        {
                            email_address = (item as SourceGmail).name;
                            service_type = OAuthServiceType.GMail;
                        }
                        else if (item is SourceOffice365)
                        {
                            email_address = (item as SourceOffice365).name;
                            service_type = OAuthServiceType.MicrosoftGraph;
                        }
                        else if (item is ActionInsertToGoogleSheet)
                        {
                            email_address = (item as ActionInsertToGoogleSheet).email_address;
                            service_type = OAuthServiceType.GoogleSheets;
                        }
                        else
                        {
                            throw new FaultException(
                                "Item with id (" + item_id + @") is not an email insertion source.");
                        }

                        // No stored-token lookup and no polling happen on this path. The answer is
                        // waiting_from_authorization_in_browser for as long as the handler's
                        // worker reports busy, which is the state after StartOAuthFlow until the
                        // flow ends or CancelOAuthWaitingForAuthorization cancels it.
                        if (OAuthHandler.IsWorkerBusy())
                        {
                            // This passes the work of updating the apiGraph state to the code that waits for the OAuth code.
                            return OAuthState.waiting_from_authorization_in_browser;
                        }

                        // Matches on both address and service type, so one address can hold
                        // separate credentials for GMail and for GoogleSheets. string.Equals here
                        // is ordinal and case-sensitive, so a different capitalisation of the same
                        // address does not match. Containers with a null address are skipped
                        // instead of throwing.
                        var token_container = ItemsStore.oauth_credentials.FirstOrDefault(
                            v => v.email_address != null && v.email_address.Equals(email_address)
                                                         && v.service_type == service_type);
                        // With no stored credentials the item's own state method is never called,
                        // so not_authorized comes back at once without any sleep.
                        if (token_container == null)
                        {
                            return OAuthState.not_authorized;
                        }

                        // Counts sleeps. A trace with a fresh token that stays unauthorized:
                        // query, sleep, num_iter 1; query, sleep, 2; query, sleep, 3; query,
                        // sleep, 4. At 4 the loop returns the state from the fourth query. That is
                        // four queries and about 16 seconds of sleeping at most.
                        int num_iter = 0;
                        while (true)
                        {
                            OAuthState ans;
                            // The state is asked again on every pass, so a token that becomes
                            // authorized during the wait ends the loop on the next pass.
                            if (item is SourceGmail)
                            {
                                ans = (item as SourceGmail).GetGmailApiAuthorizationState();
                            }
                            else if (item is SourceOffice365)
                            {
                                ans = (item as SourceOffice365).GetOffice365ApiAuthorizationState();
                            }
                            else if (item is ActionInsertToGoogleSheet)
                            {
                                ans = (item as ActionInsertToGoogleSheet).GetSheetsApiAuthorizationState();
                            }
                            else
                            {
                                // The type checks before the loop already limit the item to these
                                // three types, so this branch throws only if the two type chains
                                // drift apart.
                                throw new Exception("Unknown service type in OAuthHandler");
                            }

                            // A not-authorized answer is treated as final only once the token is
                            // two minutes old or older. Inside that window the state is asked
                            // again after a pause. The issue time is compared with
                            // DateTime.UtcNow, so it is read as a UTC time. Example: a token
                            // issued 30 seconds ago with state not_authorized leads to a sleep,
                            // while one issued 5 minutes ago is returned at once.
                            bool sleep = ans != OAuthState.authorized &&
                                         DateTime.UtcNow - token_container.access_token_issue_time <
                                         TimeSpan.FromMinutes(2);

                            // Authorized answers and answers for tokens two minutes old or older
                            // leave here on the first pass without any sleep.
                            if(!sleep)
                            {
                                return ans;
                            }

                            // Four seconds between state queries. Together with the limit below
                            // this bounds the task's wait to roughly four pauses.
                            Thread.Sleep(4000);
                            ++num_iter;

                            // The check comes after the sleep, so the last answer returned is the
                            // one fetched before the fourth pause; no fifth query is made.
                            if (num_iter > 3)
                            {
                                return ans;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Same logging and conversion as the IMAP body. Only the message text
                        // survives in the FaultException.
                        OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                        OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                        throw new FaultException(e.Message);
                    }
                }
            );

            // The remaining workers bind private methods instead of inline delegates. Each method
            // has the same three-parameter shape: input, progress reporter, cancellation probe.
            get_office365_folders_worker = new TaskManager<int, List<Office365FolderInfo>>(
                _get_office365_folders
            );

            get_drive_items_worker = new TaskManager<int, List<GoogleDriveItemInfo>>(
                _get_drive_items);

            // Created once for the life of the instance. Every locked operation uses this same
            // object, which is what serialises them.
            mutex_operation_in_progress = new Object();
            start_time = DateTime.Now;

            // Exchange folder names come back as plain strings, like the IMAP ones.
            get_exchange_folders_worker = new TaskManager<int, List<string>>(
                _get_exchange_folders);

            // Gmail labels are fetched through SourceGmail.GetLabels in _get_gmail_labels.
            get_gmail_labels_worker = new TaskManager<int, List<string>>(
                _get_gmail_labels);


            // A TaskManager takes a single input value, so the five paging arguments travel
            // together in the private GetEmailUidsArguments class.
            get_email_uids_worker = new TaskManager<GetEmailUidsArguments, EmailUidsSubset>(
                _get_email_uids);


            // Input pairs the source id with one email uid. _get_email unpacks it as Item1 and
            // Item2.
            get_email_worker = new TaskManager<Tuple<int, string>, Email>(
                _get_email);

            // Input pairs the source id with the list of uids whose brief records are wanted.
            get_list_of_brief_emails_worker = new TaskManager<Tuple<int, List<string>>, List<BriefEmail>>(
                _get_list_of_brief_emails);

            // Both paths start blank. DownloadEPSettingsFile rejects a blank save path with a
            // fault, and the upload path is set only by an UploadSettingsFile call at offset 0.
            temp_path_to_saved_config_to_send_to_client = "";
            temp_path_to_saved_config_from_the_client = "";
        }

        /// <summary>
        /// Background worker for Exchange folder names. Its body is _get_exchange_folders.
        /// </summary>
        private TaskManager<int, List<string>> get_exchange_folders_worker;

        /// <summary>
        /// Background worker for Gmail labels. Its body is _get_gmail_labels.
        /// </summary>
        private TaskManager<int, List<string>> get_gmail_labels_worker;


        /// <summary>
        /// Background worker for one page of email uids plus a count. It is the only worker besides
        /// the brief-email one with a cancel operation.
        /// </summary>
        private TaskManager<GetEmailUidsArguments, EmailUidsSubset> get_email_uids_worker;


        /// <summary>
        /// Background worker that fetches a single Email by uid. Its body is _get_email.
        /// </summary>
        private TaskManager<Tuple<int, string>, Email> get_email_worker;

        /// <summary>
        /// Background worker for brief email records. Its body is _get_list_of_brief_emails, which
        /// passes progress and cancellation through to the source.
        /// </summary>
        private TaskManager<Tuple<int, List<string>>, List<BriefEmail>> get_list_of_brief_emails_worker;

        /// <summary>
        /// Temp file written by SaveToEPSettingsFile and read chunk by chunk by
        /// DownloadEPSettingsFile. Each save points it at a new temp file name.
        /// </summary>
        private string temp_path_to_saved_config_to_send_to_client;

        /// <summary>
        /// Temp file created by the offset-0 call of UploadSettingsFile, filled by later chunks and
        /// read by LoadEPSettingsFile. A new upload starting at offset 0 switches it to a new file.
        /// </summary>
        private string temp_path_to_saved_config_from_the_client;

        /// <summary>
        /// Lists the functions an AWS Lambda action can reach. It runs synchronously under the
        /// lock, so other locked operations wait until GetAvailableFunctions returns.
        /// </summary>
        [OperationContract]
        public List<LambdaFunctionInfo> ListAvailableAwsLambdaFunctions(int aws_lambda_action_id)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    var item = ItemsStore.GetItemFromId(aws_lambda_action_id);
                    if (item == null)
                    {
                        // A plain FaultException: Mono's WCF has no WebFaultException<T>, and the
                        // catch below passes on only the message anyway.
                        throw new FaultException("Item with id " + aws_lambda_action_id + " was not found.");
                    }

                    if (!(item is ActionAwsLambda))
                    {
                        throw new FaultException("Item with id " + aws_lambda_action_id + " is not a AWS lambda action");
                    }

                    // The as-cast cannot yield null here because the type test above already
                    // passed.
                    return (item as ActionAwsLambda).GetAvailableFunctions();
                }
                catch (Exception e)
                {
                    // Every failure, including the FaultExceptions above, is logged with its stack
                    // trace and replaced by a new FaultException that holds only the message, so
                    // the client never sees the stack trace.
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Checks the id under the lock before queuing, so a wrong id or type fails this call at
        /// once instead of producing a failed task later. It returns the task id that
        /// GetTaskResultGetImapFolders expects.
        /// </summary>
        [OperationContract]
        public int BeginTaskGetImapFolders(int email_source_id)
        {
            OutputHandler.SendMessage("BeginTaskGetImapFolders called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    // Check parameters
                    var item = ItemsStore.GetItemFromId(email_source_id);
                    if (item == null)
                    {
                        throw new FaultException("Item with id (" + email_source_id + @") was not found.");
                    }

                    if (!(item is SourceIMAP))
                    {
                        throw new FaultException(
                            "Item with id (" + email_source_id + @") is not an IMAP source.");
                    }

                    // The id is issued by the IMAP worker alone and is meaningful only to the IMAP
                    // result method.
                    return get_imap_folders_thread_worker.CreateNewTask(email_source_id);
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Polls the IMAP worker for a task's result. An id unknown to this worker gives a fault
        /// instead of an empty result, even if another worker knows the same number.
        /// </summary>
        [OperationContract]
        public TaskResult<List<string>> GetTaskResultGetImapFolders(int task_id)
        {
            OutputHandler.SendMessage("GetTaskResultGetImapFolders called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    if (!get_imap_folders_thread_worker.DoesTaskExist(task_id))
                    {
                        throw new FaultException("Task (" + task_id + @") was not found.");
                    }

                    // The TaskResult wrapper comes straight from the TaskManager, and so does
                    // whatever it reports while the task is still running.
                    return get_imap_folders_thread_worker.GetTaskResult(task_id);
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }


        /// <summary>
        /// Starts an OAuth state check for the three item types the task body can handle. The type
        /// test here mirrors that body's type chain, so an unsupported item is refused before any
        /// task is created.
        /// </summary>
        [OperationContract]
        public int BeginTaskCheckOAuthState(int item_id)
        {
            OutputHandler.SendMessage("BeginTaskCheckOAuthState called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    // Check parameters
                    var item = ItemsStore.GetItemFromId(item_id);
                    if (item == null)
                    {
                        throw new FaultException("Item with id (" + item_id + @") was not found.");
                    }

                    if (!(item is SourceGmail) && !(item is SourceOffice365) && !(item is ActionInsertToGoogleSheet))
                    {
                        throw new FaultException(
                            "Item with id (" + item_id + @") is not an email insertion source.");
                    }

                    // The caller polls GetTaskRestultCheckOAuthState with this id. The answer may
                    // take several seconds while the task body sleeps between checks.
                    return oauth_state_worker.CreateNewTask(item_id);
                }
                catch (Exception e)
                {
                    // Unlike most handlers in this class, this catch writes nothing to the debug
                    // output before converting the error.
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Polls the OAuth state worker. Only ids created by BeginTaskCheckOAuthState are found
        /// here.
        /// </summary>
        [OperationContract]
        public TaskResult<OAuthState> GetTaskRestultCheckOAuthState(int task_id)
        {
            OutputHandler.SendMessage("GetTaskRestultCheckOAuthState called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    if (!oauth_state_worker.DoesTaskExist(task_id))
                    {
                        throw new FaultException("Task (" + task_id + @") was not found.");
                    }

                    return oauth_state_worker.GetTaskResult(task_id);
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }


        /// <summary>
        /// Starts an OAuth flow for one account and service and returns whatever string
        /// OAuthHandler's matching start method gives back. While that flow waits, OAuth state
        /// tasks report waiting_from_authorization_in_browser without reading the token store.
        /// </summary>
        [OperationContract]
        public string StartOAuthFlow(string account_email_address, OAuthServiceType service_type)
        {
            OutputHandler.SendMessage("StartOAuthFlow called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    switch (service_type)
                    {
                        case OAuthServiceType.GMail:
                            return OAuthHandler.StartOAuthGmail(account_email_address);
                        case OAuthServiceType.GoogleSheets:
                            return OAuthHandler.StartOAuthGoogleSheets(account_email_address);
                        case OAuthServiceType.MicrosoftGraph:
                            return OAuthHandler.StartOAuthOffice365(account_email_address);
                        default:
                            // An enum value outside the three handled ones, which a client can
                            // send as a raw number, ends here and reaches the client as a
                            // FaultException.
                            throw new Exception("Unknown service in StartOAuthFlow");
                    }
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Cancels a pending OAuth wait. It takes no lock, so it can run while another operation
        /// holds the mutex. When no OAuth worker is busy it does nothing and reports no error.
        /// </summary>
        [OperationContract]
        public void CancelOAuthWaitingForAuthorization()
        {
            try
            {
                OutputHandler.SendMessage("CancelOAuthWaitingForAuthorization called",
                    OutputHandler.MessageType.debug);
                if (OAuthHandler.IsWorkerBusy())
                {
                    OAuthHandler.CancelWorker();
                }
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }


        /// <summary>
        /// Starts an Office 365 folder listing. This method searches ItemsStore.sources directly
        /// instead of calling GetItemFromId, so only items in the sources list are found.
        /// </summary>
        [OperationContract]
        public int BeginTaskGetOffice365Folders(int source_id)
        {
            OutputHandler.SendMessage("BeginTaskGetOffice365Folders called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    // Check parameters
                    if (ItemsStore.sources.FirstOrDefault(source => source.id == source_id) == null)
                    {
                        throw new FaultException("Item with id (" + source_id + @") was not found.");
                    }

                    // The list is searched a second time for the type test. A null here could not
                    // pass anyway, because the check above already faulted for that case.
                    if (!(ItemsStore.sources.FirstOrDefault(source => source.id == source_id) is SourceOffice365))
                    {
                        throw new FaultException(
                            "Item with id (" + source_id + @") is not an Office365 mailbox source.");
                    }

                    // The id goes to the Office 365 worker. _get_office365_folders repeats both
                    // checks when the task runs.
                    return get_office365_folders_worker.CreateNewTask(source_id);
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Polls the Office 365 folder worker for a task started by BeginTaskGetOffice365Folders.
        /// </summary>
        [OperationContract]
        public TaskResult<List<Office365FolderInfo>> GetTaskResultGetOffice365Folders(int task_id)
        {
            OutputHandler.SendMessage("GetTaskResultGetOffice365Folders called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    if (!get_office365_folders_worker.DoesTaskExist(task_id))
                    {
                        throw new FaultException("Task (" + task_id + @") was not found.");
                    }

                    return get_office365_folders_worker.GetTaskResult(task_id);
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Task body for Office 365 folders. The source is looked up again when the task runs, so
        /// one deleted since BeginTaskGetOffice365Folders yields a fault in the task instead of a
        /// stale listing. The progress and cancel arguments are unused.
        /// </summary>
        private List<Office365FolderInfo> _get_office365_folders(int source_id,
            ReportProgressFunc report_progress_func,
            IsTaskCancelled is_task_cancelled)
        {
            try
            {
                var source = ItemsStore.sources.FirstOrDefault(item => item.id == source_id);
                if (source == null)
                {
                    throw new FaultException("Source with id (" + source_id + @") was not found.");
                }

                if (!(source is SourceOffice365))
                {
                    throw new FaultException(
                        "Source with id (" + source_id + @") is not an Office 365 email insertion source.");
                }

                // The as-cast is safe after the type test, and GetFolders is the only remote call
                // in this body.
                return (source as SourceOffice365).GetFolders();
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }


        // Gets the folders of a drive
        [OperationContract]
        public int BeginTaskGetDriveItems(int action_google_sheets_id)
        {
            // Starts a listing of Google Drive items for an ActionInsertToGoogleSheet. The id
            // names the action, not a source, because the action holds the account used for
            // Sheets.
            OutputHandler.SendMessage("BeginTaskGetDriveItems called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    // Check parameters
                    var item = ItemsStore.GetItemFromId(action_google_sheets_id);
                    if (item == null)
                    {
                        throw new FaultException("Item with id (" + action_google_sheets_id + @") was not found.");
                    }

                    if (!(item is ActionInsertToGoogleSheet))
                    {
                        throw new FaultException(
                            "Item with id (" + action_google_sheets_id + @") is not an Google Sheets action.");
                    }

                    // _get_drive_items repeats the checks when the worker runs the task.
                    return get_drive_items_worker.CreateNewTask(action_google_sheets_id);
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Polls the Drive item worker. Ids from other Begin methods are looked up only in this
        /// worker.
        /// </summary>
        [OperationContract]
        public TaskResult<List<GoogleDriveItemInfo>> GetTaskResultGetDriveItems(int task_id)
        {
            OutputHandler.SendMessage("GetTaskResultGetDriveItems called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    if (!get_drive_items_worker.DoesTaskExist(task_id))
                    {
                        throw new FaultException("Task (" + task_id + @") was not found.");
                    }

                    return get_drive_items_worker.GetTaskResult(task_id);
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Task body for Drive items. It looks the action up again at run time and calls its
        /// GetDriveItems. Progress and cancellation are not passed on.
        /// </summary>
        private List<GoogleDriveItemInfo> _get_drive_items(int action_google_sheets_id,
            ReportProgressFunc report_progress_func,
            IsTaskCancelled is_task_cancelled)
        {
            try
            {
                var item = ItemsStore.GetItemFromId(action_google_sheets_id);
                if (item == null)
                {
                    throw new FaultException("Item with id (" + action_google_sheets_id + @") was not found.");
                }

                if (!(item is ActionInsertToGoogleSheet))
                {
                    throw new FaultException(
                        "Item with id (" + action_google_sheets_id + @") is not a Google Sheets action.");
                }
                return (item as ActionInsertToGoogleSheet).GetDriveItems();
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Creates a spreadsheet through the action object sent in the request. That object is not
        /// looked up in ItemsStore or written back to it, and nothing is returned, so the client
        /// must fetch any resulting changes another way.
        /// </summary>
        [OperationContract]
        public void CreateNewSpreadSheet(ActionInsertToGoogleSheet action_google_sheet)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    action_google_sheet.CreateNewSpreadSheet();
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Renames a Drive file through the action sent in the request. drive_file_id and new_name
        /// are passed on as given.
        /// </summary>
        [OperationContract]
        public void RenameSpreadSheet(ActionInsertToGoogleSheet action_google_sheet, string drive_file_id,
            string new_name)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    action_google_sheet.RenameSpreadSheet(drive_file_id, new_name);
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Deletes a Drive file through the action sent in the request, using the action's
        /// DeleteSepreadSheet method.
        /// </summary>
        [OperationContract]
        public void DeleteSpreadSheet(ActionInsertToGoogleSheet action_google_sheet, string drive_file_id)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    action_google_sheet.DeleteSepreadSheet(drive_file_id);
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }


        /// <summary>
        /// Replaces every group with the list sent in. It rejects the whole list when two groups
        /// share a number and returns the history id of a panel_list_changed event. A null list or
        /// a null element throws inside the loops and becomes a FaultException.
        /// </summary>
        [OperationContract]
        public UInt64 SetGroupList(List<ItemGroup> groups_list)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("ItemsStore::SetGroupList called", OutputHandler.MessageType.debug);

                    // Make sure name's aren't null
                    foreach (var group in groups_list)
                    {
                        if (group.name == null)
                        {
                            group.name = "";
                        }
                    }

                    // Check that the numbers are unique
                    var numbers = new List<int>();
                    // Quadratic duplicate scan. Example: numbers 1, 2, 1 add 1, then 2, then fail
                    // on the third group. Because this runs before Clear, a rejected list leaves
                    // the stored groups untouched.
                    foreach (var group in groups_list)
                    {
                        if (!numbers.Exists(group_number => group_number == group.number))
                        {
                            numbers.Add(group.number);
                        }
                        else
                        {
                            throw new FaultException("Found group with duplicate number");
                        }
                    }

                    // The existing list object is emptied and refilled rather than replaced, so
                    // every reference to ItemsStore.groups sees the new contents.
                    ItemsStore.groups.Clear();
                    foreach (var group in groups_list)
                    {
                        ItemsStore.groups.Add(group);
                    }

                    // Marks the in-memory settings as differing from the saved file before the
                    // client is told about the change.
                    settings_not_saved_flag.Set();
                    UInt64 event_history_id = OutputHandler.SendEvent(new Event
                        {event_type = EventType.panel_list_changed});

                    return event_history_id;
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Returns the stored groups under the lock. ToList gives the caller a new list, but the
        /// group objects in it are the stored ones.
        /// </summary>
        [OperationContract]
        public List<ItemGroup> GetGroupsList()
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("ItemsStore::GetGroupsList called", OutputHandler.MessageType.debug);
                    return ItemsStore.groups.ToList();
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Reports license data without taking the lock. Four separate License calls fill the
        /// answer. Any failure among them is swallowed without logging, and the client receives a
        /// fallback.
        /// </summary>
        [OperationContract]
        public LicenseInfo GetLicenseStatus()
        {
            OutputHandler.SendMessage("GetLicenseStatus called", OutputHandler.MessageType.debug);

            try
            {
                LicenseStatus ls = License.GetLicenseStatus();
                string licensed_to = License.GetLicensedTo();
                int trial_days_left = License.GetEvaluationDaysLeft();

                var issue_expiration_date = License.GetLicenseIssuingAndExpirationDate();
                return new LicenseInfo
                {
                    license_status = ls,
                    licensed_to = licensed_to,
                    trial_days_left = trial_days_left,
                    license_issued_on = issue_expiration_date.Item1,
                    license_expires_on = issue_expiration_date.Item2
                };
            }
            catch
            {
                // Fallback: expired evaluation, no licensee, zero days left and issue date
                // DateTime.MinValue. license_expires_on is not set, so it keeps LicenseInfo's
                // default value.
                return new LicenseInfo
                {
                    license_status = LicenseStatus.evaluation_expired,
                    licensed_to = "",
                    trial_days_left = 0,
                    license_issued_on = DateTime.MinValue
                };
            }
        }

        /// <summary>
        /// Checks a key without storing anything here. The issue date comes back through the out
        /// parameter together with the validation result.
        /// </summary>
        [OperationContract]
        public ValidateLicenseKeyResult ValidateLicenseKey(string key)
        {
            OutputHandler.SendMessage("ValidateLicenseKey called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    DateTime issue_date;
                    var validation_result = License.ValidateLicense(key, out issue_date);
                    return new ValidateLicenseKeyResult
                    {
                        validation_result = validation_result, license_date = issue_date
                    };
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Returns the settings folder path as a string; it does not check whether the folder
        /// exists.
        /// </summary>
        [OperationContract]
        public string GetSettingsPath()
        {
            // path: "%AppData%\EmailParser\current_version", the folder of settings.xml
            lock (mutex_operation_in_progress)
            {
                try
                {
                    // Joined with a literal backslash, so the separator is Windows-style on every
                    // platform. The last part is the entry assembly's full version string, so each
                    // build version gets its own folder. If GetEntryAssembly returns null, the
                    // dereference throws and the client gets a fault.
                    return Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData)
                           + @"\EmailParser\" + Assembly.GetEntryAssembly().GetName().Version;
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        // This is a debug function.
        public void DebugClearFinishedTasks()
        {
            // Clears finished tasks in all nine workers. This method has no OperationContract
            // attribute, so it is not part of the WCF contract and can only be called in-process.
            // It takes no lock.
            get_list_of_brief_emails_worker.DebugClearFinishedTasks();
            get_drive_items_worker.DebugClearFinishedTasks();
            get_email_worker.DebugClearFinishedTasks();
            get_exchange_folders_worker.DebugClearFinishedTasks();
            get_gmail_labels_worker.DebugClearFinishedTasks();
            get_imap_folders_thread_worker.DebugClearFinishedTasks();
            oauth_state_worker.DebugClearFinishedTasks();
            get_office365_folders_worker.DebugClearFinishedTasks();
            get_email_uids_worker.DebugClearFinishedTasks();
        }


        /// <summary>
        /// Starts an Exchange folder listing after checking that the id names a SourceExchange.
        /// </summary>
        [OperationContract]
        public int BeginTaskGetExchangeFolders(int exchange_source_id)
        {
            OutputHandler.SendMessage("BeginTaskGetExchangeFolders called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    // Check parameters
                    var item = ItemsStore.GetItemFromId(exchange_source_id);
                    if (item == null)
                    {
                        throw new FaultException("Item with id (" + exchange_source_id + @") was not found.");
                    }

                    if (!(item is SourceExchange))
                    {
                        throw new FaultException(
                            "Item with id (" + exchange_source_id + @") is not an Exchange source.");
                    }

                    // _get_exchange_folders repeats the lookup when the task runs.
                    return get_exchange_folders_worker.CreateNewTask(exchange_source_id);
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Polls the Exchange folder worker. An unknown id faults instead of returning an empty
        /// list.
        /// </summary>
        [OperationContract]
        public TaskResult<List<string>> GetTaskResultGetExchangeFolders(int task_id)
        {
            OutputHandler.SendMessage("GetTaskResultGetExchangeFolders called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    if (!get_exchange_folders_worker.DoesTaskExist(task_id))
                    {
                        throw new FaultException("Task (" + task_id + @") was not found.");
                    }

                    return get_exchange_folders_worker.GetTaskResult(task_id);
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Task body for Exchange folders. It looks the source up again at run time and returns its
        /// folder names; the progress and cancel arguments are unused.
        /// </summary>
        private List<string> _get_exchange_folders(
            int exchange_source_id,
            ReportProgressFunc report_progress_func,
            IsTaskCancelled is_task_cancelled)
        {
            try
            {
                // Check parameters
                var item = ItemsStore.GetItemFromId(exchange_source_id);
                if (item == null)
                {
                    throw new FaultException("Item with id (" + exchange_source_id + @") was not found.");
                }

                if (!(item is SourceExchange))
                {
                    throw new FaultException(
                        "Item with id (" + exchange_source_id + @") is not an Exchange source.");
                }

                return (item as SourceExchange).GetFolders();
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }

        //* Fields Manual Testers *//

        [OperationContract]
        public FieldParsingResults TestField(int field_id)
        {
            // Runs one field's parser on its test data and returns the parsing results. It runs
            // under the lock on the stored field object itself. Errors here start as plain
            // Exceptions but still reach the client as FaultExceptions through the catch below.
            OutputHandler.SendMessage("Tester called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    // Check parameters
                    var item = ItemsStore.GetItemFromId(field_id);
                    if (item == null)
                    {
                        throw new Exception("Item with id (" + field_id + @") was not found.");
                    }

                    if (!(item is Field))
                    {
                        throw new Exception(
                            "Item with id (" + field_id + @") is not an Field object.");
                    }

                    var the_field = (item as Field);
                    FieldParsingResults parsing_results;
                    // Attachment reader fields parse a stored test file, identified by the
                    // checksum on the field, instead of text.
                    if (the_field is FieldAttachmentReader)
                    {
                        // Checks availability first so that a missing upload gives a clear message
                        // instead of a failure from inside GetAttachment.
                        if (
                            !TestingAttachmentsFileStore.IsFileAvailable(
                                (the_field as FieldAttachmentReader).test_file_checksum))
                        {
                            throw new Exception("File pointed by test_file_checksum is not available to be tested");
                        }

                        var attachment =
                            TestingAttachmentsFileStore.GetAttachment(
                                (the_field as FieldAttachmentReader).test_file_checksum);
                        // Attachment fields get a null text argument, and text fields below get a
                        // null attachment, so Parse always receives exactly one of the two inputs.
                        parsing_results = the_field.Parse(null, attachment);
                    }
                    else
                    {
                        parsing_results = the_field.Parse(the_field.test_input_text, null);
                    }

                    // Both hooks run after Parse, first per email and then per batch, so the test
                    // covers a batch of a single email on the stored field.
                    the_field.OnFinishedProcessingAnEmail();
                    the_field.OnFinishedProcessingABatchOfEmails();


                    return parsing_results;
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }


        /// <summary>
        /// Lets the client ask whether a test attachment with this checksum is already stored
        /// before uploading it again through UploadTestFieldAttachedFile.
        /// </summary>
        [OperationContract]
        public bool IsTestFieldAttachedFileAvailable(string file_checksum)
        {
            OutputHandler.SendMessage("IsTestFieldAttachedFileAvailable called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    return TestingAttachmentsFileStore.IsFileAvailable(file_checksum);
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Stores one chunk of a test attachment. The chunk arguments go to
        /// TestingAttachmentsFileStore.StoreAttachment as given. TestField later finds the file
        /// through the checksum held on a FieldAttachmentReader.
        /// </summary>
        [OperationContract]
        public void UploadTestFieldAttachedFile(byte[] data, long offset, long size, long total_size,
            string file_checksum, string file_name)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("UploadTestFieldAttachedFile called", OutputHandler.MessageType.debug);
                    TestingAttachmentsFileStore.StoreAttachment(data, offset, size, total_size,
                        file_checksum, file_name);
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }
        // < / Fields Manual Testers > //

        [OperationContract]
        public int BeginTaskGetGmailLabels(int gmail_source_id)
        {
            // Starts a Gmail label listing after checking that the id names a SourceGmail.
            OutputHandler.SendMessage("BeginTaskGetGmailLabels called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    // Check parameters
                    var item = ItemsStore.GetItemFromId(gmail_source_id);
                    if (item == null)
                    {
                        throw new FaultException("Item with id (" + gmail_source_id + @") was not found.");
                    }

                    if (!(item is SourceGmail))
                    {
                        throw new FaultException(
                            "Item with id (" + gmail_source_id + @") is not a GMail source.");
                    }

                    // The task id belongs to the Gmail labels worker and is read back with
                    // GetTaskResultGetGmailLabels.
                    return get_gmail_labels_worker.CreateNewTask(gmail_source_id);
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Polls the Gmail labels worker for the label names of a task started above.
        /// </summary>
        [OperationContract]
        public TaskResult<List<string>> GetTaskResultGetGmailLabels(int task_id)
        {
            OutputHandler.SendMessage("GetTaskResultGetGmailLabels called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    if (!get_gmail_labels_worker.DoesTaskExist(task_id))
                    {
                        throw new FaultException("Task (" + task_id + @") was not found.");
                    }

                    return get_gmail_labels_worker.GetTaskResult(task_id);
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Task body for Gmail labels. It looks the source up again at run time and returns
        /// GetLabels; progress and cancellation are not passed on.
        /// </summary>
        private List<string> _get_gmail_labels(int gmail_source_id,
            ReportProgressFunc report_progress_func,
            IsTaskCancelled is_task_cancelled)
        {
            try
            {
                // Check parameters
                var item = ItemsStore.GetItemFromId(gmail_source_id);
                if (item == null)
                {
                    throw new FaultException("Item with id (" + gmail_source_id + @") was not found.");
                }

                if (!(item is SourceGmail))
                {
                    throw new FaultException(
                        "Item with id (" + gmail_source_id + @") is not a GMail source.");
                }

                return (item as SourceGmail).GetLabels();
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }


        /// <summary>
        /// Hands out an id from ItemsStore under the lock, so concurrent calls to this method reach
        /// ItemsStore.GetNewId one at a time. AddItems refuses items whose id is already in the
        /// store.
        /// </summary>
        [OperationContract]
        public int GetNewId()
        {
            lock (mutex_operation_in_progress)
            {
                OutputHandler.SendMessage("GetNewId called", OutputHandler.MessageType.debug);
                try
                {
                    return ItemsStore.GetNewId();
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Returns one source's status string. It takes no lock, so it can answer while a long
        /// locked operation is running.
        /// </summary>
        [OperationContract]
        public string GetSourceStatus(int item_id)
        {
            try
            {
                OutputHandler.SendMessage("GetSourceStatus called", OutputHandler.MessageType.debug);
                var item = ItemsStore.GetItemFromId(item_id);
                if (item == null)
                {
                    throw new FaultException("Item (" + item_id + @") was not found.");
                }

                if (!(item is Source))
                {
                    throw new FaultException("Item (" + item_id + @") is not a source.");
                }

                return (item as Source).GetStatus();
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Returns statuses for many items at once without taking the lock. Unknown ids and items
        /// that are not sources are skipped silently, so the answer can be shorter than the input.
        /// Each pair carries its id for matching. Example: ids 3, 7 and 9 with 7 unknown give two
        /// pairs, for 3 and 9.
        /// </summary>
        [OperationContract]
        public List<ItemIdStatusPair> GetItemsStatus(List<int> items_id)
        {
            try
            {
                OutputHandler.SendMessage("GetItemsStatus called", OutputHandler.MessageType.debug);
                var ans = new List<ItemIdStatusPair>();
                foreach (var id in items_id)
                {
                    var item = ItemsStore.GetItemFromId(id);
                    if (item != null)
                    {
                        if (item is Source)
                        {
                            ans.Add(new ItemIdStatusPair {id = id, status = (item as Source).GetStatus()});
                        }
                    }
                }

                return ans;
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }


        /// <summary>
        /// Returns the field names an item expects from earlier items, as computed by ItemsStore.
        /// An unknown id gives an empty list, not a fault.
        /// </summary>
        [OperationContract]
        public List<FieldNameList> GetFieldNamesGeneratedByPreviousItems(int id)
        {
            OutputHandler.SendMessage("GetFieldNamesGeneratedByPreviousItems called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    // Check parameters
                    var item = ItemsStore.GetItemFromId(id);
                    if (item != null)
                    {
                        return ItemsStore.GetFieldNamesThatAnActionExpects(item);
                    }

                    return new List<FieldNameList>();
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Adds items to one list and returns one event history id per item actually added. With
        /// position -1 items are appended. Any other position is used as an Insert index for every
        /// item, so items A then B at position 2 end up as B before A. A position beyond the list
        /// size, or below -1, makes Insert throw, which ends in a fault.
        /// </summary>
        [OperationContract]
        public List<UInt64> AddItems(ListType list_type, List<Item> new_items,
            int position = -1)
        {
            lock (mutex_operation_in_progress)
            {
                UInt64 event_history_id1;
                OutputHandler.SendMessage("AddItems called", OutputHandler.MessageType.debug);
                var ans = new List<UInt64>();
                try
                {
                    // Checks and inserts happen item by item. If a later item fails, the earlier
                    // ones stay added and their events stay sent, but the caller receives a fault
                    // instead of their history ids.
                    foreach (var item in new_items)
                    {
                        // The same id sent twice in one batch is caught here as well, because the
                        // first copy is already in the store when the second is checked.
                        var item_is_already_in_the_list = ItemsStore.GetItemFromId(item.id);
                        if (item_is_already_in_the_list != null)
                        {
                            throw new Exception("Item with id (" + item.id + ") already in the list");
                        }

                        // Each list type only accepts its own item kind. A list_type matching none
                        // of the five checks, such as none, passes them all, then falls through
                        // the switch below and adds nothing.
                        if (list_type == ListType.sources && !(item is Source))
                        {
                            throw new FaultException("List type doesn't match item type");
                        }

                        // Check if item has the correct type
                        if (list_type == ListType.filters && !(item is Filter))
                        {
                            throw new FaultException("List type doesn't match item type");
                        }

                        if (list_type == ListType.parsers && !(item is Parser))
                        {
                            throw new FaultException("List type doesn't match item type");
                        }

                        if (list_type == ListType.fields && !(item is Field))
                        {
                            throw new FaultException("List type doesn't match item type");
                        }

                        if (list_type == ListType.actions && !(item is Action))
                        {
                            throw new FaultException("List type doesn't match item type");
                        }

                        ulong event_history_id;
                        switch (list_type)
                        {
                            case ListType.sources:
                                // If the id is already in this list the item is skipped with no
                                // event and no entry in the answer.
                                if (ItemsStore.sources.FirstOrDefault(source => source.id == item.id) == null)
                                {
                                    // The type check above guarantees this cast is non-null.
                                    var to_add = item as Source;
                                    if (position == -1)
                                    {
                                        ItemsStore.sources.Add(to_add);
                                    }
                                    else
                                    {
                                        ItemsStore.sources.Insert(position, to_add);
                                    }

                                    event_history_id1 = OutputHandler.SendEvent(new Event
                                    {
                                        ep_item_id = to_add.id, event_type = EventType.item_added
                                    });
                                    event_history_id = event_history_id1;
                                    ans.Add(event_history_id);
                                }

                                break;

                            case ListType.filters:
                                if (ItemsStore.filters.FirstOrDefault(filter => filter.id == item.id) == null)
                                {
                                    var to_add = (Filter) item;
                                    if (position == -1)
                                    {
                                        ItemsStore.filters.Add(to_add);
                                    }
                                    else
                                    {
                                        ItemsStore.filters.Insert(position, to_add);
                                    }

                                    event_history_id = OutputHandler.SendEvent(new Event
                                    {
                                        ep_item_id = to_add.id, event_type = EventType.item_added
                                    });
                                    ans.Add(event_history_id);
                                }

                                break;

                            case ListType.parsers:
                                if (ItemsStore.parsers.FirstOrDefault(parser => parser.id == item.id) == null)
                                {
                                    var to_add = item as Parser;
                                    if (position == -1)
                                    {
                                        ItemsStore.parsers.Add(item as Parser);
                                    }
                                    else
                                    {
                                        ItemsStore.parsers.Insert(position, item as Parser);
                                    }

                                    event_history_id1 = OutputHandler.SendEvent(new Event
                                    {
                                        ep_item_id = to_add.id, event_type = EventType.item_added
                                    });
                                    event_history_id = event_history_id1;
                                    ans.Add(event_history_id);
                                }

                                break;

                            case ListType.fields:
                                if (ItemsStore.fields.FirstOrDefault(field => field.id == item.id) == null)
                                {
                                    var to_add = item as Field;
                                    if (position == -1)
                                    {
                                        ItemsStore.fields.Add(to_add);
                                    }
                                    else
                                    {
                                        ItemsStore.fields.Insert(position, to_add);
                                    }

                                    event_history_id = OutputHandler.SendEvent(new Event
                                    {
                                        ep_item_id = to_add.id, event_type = EventType.item_added
                                    });
                                    ans.Add(event_history_id);
                                }

                                break;

                            // Here the event is sent before the insert, while the other branches
                            // insert first. Both happen under the lock, and the id returned is the
                            // same either way.
                            case ListType.actions:
                                if (ItemsStore.actions.FirstOrDefault(action => action.id == item.id) == null)
                                {
                                    var to_add = item as Action;
                                    event_history_id1 = OutputHandler.SendEvent(new Event
                                    {
                                        ep_item_id = to_add.id, event_type = EventType.item_added
                                    });
                                    event_history_id = event_history_id1;
                                    if (position == -1)
                                    {
                                        ItemsStore.actions.Add(to_add);
                                    }
                                    else
                                    {
                                        ItemsStore.actions.Insert(position, to_add);
                                    }

                                    ans.Add(event_history_id);
                                }

                                break;
                        }

                        // Set once per item inside the loop, even when the switch added nothing
                        // for that item.
                        settings_not_saved_flag.Set();
                    }

                    return ans;
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Returns the stored item, or null for an unknown id. A missing id is not turned into a
        /// fault here.
        /// </summary>
        [OperationContract]
        public Item GetItem(int id)
        {
            lock (mutex_operation_in_progress)
            {
                OutputHandler.SendMessage("GetItem called", OutputHandler.MessageType.debug);
                try
                {
                    // Get item from the correct store list
                    var item = ItemsStore.GetItemFromId(id);

                    return item;
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }


        /// <summary>
        /// Deletes items by id from whichever list holds them and returns one event history id per
        /// item deleted. Sources also have their saved state removed through
        /// EmailSourcesStateKeeper before disposal. Example: ids 4 and 99 with 99 unknown. Item 4
        /// is removed, disposed and announced, then 99 raises a fault. The settings flag below is
        /// skipped because the throw bypasses it.
        /// </summary>
        [OperationContract]
        public List<UInt64> DeleteItems(List<int> ids)

        {
            lock (mutex_operation_in_progress)
            {
                OutputHandler.SendMessage("DeleteItems called", OutputHandler.MessageType.debug);
                var ans = new List<UInt64>();
                try
                {
                    foreach (var id in ids)
                    {
                        var item = ItemsStore.GetItemFromId(id);
                        var removed_from_list = false;

                        ulong event_history_id;
                        // The order for sources is: leave the list, drop the kept state, dispose,
                        // then announce. The event is sent even if Remove returned false; the
                        // check below then throws.
                        if (item is Source cast_item)
                        {
                            removed_from_list = ItemsStore.sources.Remove(cast_item);

                            EmailSourcesStateKeeper.RemoveData(cast_item);

                            cast_item.Dispose();

                            event_history_id = OutputHandler.SendEvent(new Event
                            {
                                ep_item_id = cast_item.id, event_type = EventType.item_removed
                            });
                            ans.Add(event_history_id);
                        }
                        else if (item is Filter filter)
                        {
                            removed_from_list = ItemsStore.filters.Remove(filter);
                            filter.Dispose();
                            event_history_id = OutputHandler.SendEvent(new Event
                                {ep_item_id = filter.id, event_type = EventType.item_removed});
                            ans.Add(event_history_id);
                        }
                        else if (item is Parser parser)
                        {
                            removed_from_list = ItemsStore.parsers.Remove(parser);
                            parser.Dispose();
                            event_history_id = OutputHandler.SendEvent(new Event
                                {ep_item_id = parser.id, event_type = EventType.item_removed});
                            ans.Add(event_history_id);
                        }
                        else if (item is Field field)
                        {
                            removed_from_list = ItemsStore.fields.Remove(field);
                            field.Dispose();
                            event_history_id = OutputHandler.SendEvent(new Event
                                {ep_item_id = field.id, event_type = EventType.item_removed});
                            ans.Add(event_history_id);
                        }
                        else if (item is Action action)
                        {
                            removed_from_list = ItemsStore.actions.Remove(action);
                            action.Dispose();
                            event_history_id = OutputHandler.SendEvent(new Event
                                {ep_item_id = action.id, event_type = EventType.item_removed});
                            ans.Add(event_history_id);
                        }
                        
                        // An unknown id matches no branch and leaves this false. So does an item
                        // that GetItemFromId found but its list did not contain. Either way the
                        // batch stops with a fault.
                        if (!removed_from_list)
                        {
                            throw new FaultException("Item with id " + id + " not found. Was not deleted.");
                        }
                    }

                    // Reached only when every id was deleted, so a partly failed batch does not
                    // set the flag.
                    settings_not_saved_flag.Set();
                    return ans;
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Replaces stored items with the incoming objects, matched by id, at the same list index
        /// so the order is kept. The old instance is disposed and an item_updated event is sent per
        /// item. Items of none of the five kinds are ignored silently.
        /// </summary>
        [OperationContract]
        public List<UInt64> UpdateItems(List<Item> new_items)

        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("UpdateItems called", OutputHandler.MessageType.debug);
                    var ans = new List<UInt64>();
                    foreach (var item in new_items)
                    {
                        // Check if it has the correct type and update it
                        var source = item as Source;
                        // For sources the old object is disposed before the new one takes its
                        // slot; the other branches swap first and dispose after.
                        if (source != null)
                        {
                            var index_of_source_to_change = ItemsStore.sources.FirstOrDefault(
                                source_on_list => source_on_list.id == source.id);
                            // An unknown id aborts the batch. Items earlier in the same call stay
                            // replaced and disposed, but the settings flag at the end is not set.
                            if (index_of_source_to_change == null)
                            {
                                throw new FaultException("Item with id (" + source.id + @") was not found.");
                            }

                            int index = ItemsStore.sources.IndexOf(index_of_source_to_change);
                            index_of_source_to_change.Dispose();
                            ItemsStore.sources[index] = source;
                            var event_history_id = OutputHandler.SendEvent(new Event
                                {ep_item_id = source.id, event_type = EventType.item_updated});
                            ans.Add(event_history_id);
                        }
                        else if (item is Filter cast_item)
                        {
                            var index_of_source_to_change = ItemsStore.filters.FirstOrDefault(
                                source_on_list => source_on_list.id == cast_item.id);
                            if (index_of_source_to_change == null)
                            {
                                throw new FaultException("Item with id (" + cast_item.id + @") was not found.");
                            }

                            int index = ItemsStore.filters.IndexOf(index_of_source_to_change);
                            ItemsStore.filters[index] = cast_item;
                            index_of_source_to_change.Dispose();
                            var event_history_id = OutputHandler.SendEvent(new Event
                                {ep_item_id = cast_item.id, event_type = EventType.item_updated});
                            ans.Add(event_history_id);
                        }
                        else if (item is Parser cast_item1)
                        {
                            var index_of_source_to_change = ItemsStore.parsers.FirstOrDefault(
                                item_on_list => item_on_list.id == cast_item1.id);
                            if (index_of_source_to_change == null)
                            {
                                throw new FaultException("Item with id (" + cast_item1.id + @") was not found.");
                            }

                            int index = ItemsStore.parsers.IndexOf(index_of_source_to_change);
                            ItemsStore.parsers[index] = cast_item1;
                            index_of_source_to_change.Dispose();
                            var event_history_id = OutputHandler.SendEvent(new Event
                                {ep_item_id = cast_item1.id, event_type = EventType.item_updated});
                            ans.Add(event_history_id);
                        }
                        else if (item is Field cast_item2)
                        {
                            var index_of_source_to_change = ItemsStore.fields.FirstOrDefault(
                                item_on_list => item_on_list.id == cast_item2.id);
                            if (index_of_source_to_change == null)
                            {
                                throw new FaultException("Item with id (" + cast_item2.id + @") was not found.");
                            }

                            int index = ItemsStore.fields.IndexOf(index_of_source_to_change);
                            ItemsStore.fields[index] = cast_item2;
                            index_of_source_to_change.Dispose();
                            var event_history_id = OutputHandler.SendEvent(new Event
                                {ep_item_id = cast_item2.id, event_type = EventType.item_updated});
                            ans.Add(event_history_id);
                        }
                        else if (item is Action cast_item3)
                        {
                            var index_of_source_to_change = ItemsStore.actions.FirstOrDefault(
                                item_on_list => item_on_list.id == cast_item3.id);
                            if (index_of_source_to_change == null)
                            {
                                throw new FaultException("Item with id (" + cast_item3.id + @") was not found.");
                            }

                            int index = ItemsStore.actions.IndexOf(index_of_source_to_change);
                            ItemsStore.actions[index] = cast_item3;
                            index_of_source_to_change.Dispose();
                            var event_history_id = OutputHandler.SendEvent(new Event
                                {ep_item_id = cast_item3.id, event_type = EventType.item_updated});
                            ans.Add(event_history_id);
                        }
                    }

                    // Flag that now the settings file is out of sync with the program
                    settings_not_saved_flag.Set();

                    return ans;
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Applies single-item moves one after another and returns one event history id per applied
        /// move. Each move is read against the list as earlier moves left it. Example: list A, B,
        /// C, D with old 0 and new 2 removes A to give B, C, D, then inserts at 2 to give B, C, A,
        /// D, so new_index is the item's final position.
        /// </summary>
        [OperationContract]
        public List<UInt64> MoveItems(ListType list_type, List<MovePair> moves)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("MoveItems called", OutputHandler.MessageType.debug);
                    var ans = new List<UInt64>();
                    // An empty request or ListType.none returns at once without touching any list
                    // or the settings flag.
                    if (moves == null || moves.Count == 0 || list_type == ListType.none)
                    {
                        return ans;
                    }

                    switch (list_type)
                    {
                        case ListType.sources:
                        {
                            // Computed once before the loop. Each move removes one item and
                            // inserts one, so the count, and with it this bound, stays the same.
                            var max_valid_index = ItemsStore.sources.Count - 1;
                            foreach (var move in moves)
                            {
                                // Moves with an index outside 0 to Count-1 are skipped silently,
                                // with no event and no error.
                                if (move.new_index < 0 || move.new_index > max_valid_index || move.old_index < 0
                                    || move.old_index > max_valid_index)
                                {
                                    continue;
                                }

                                var source = ItemsStore.sources[move.old_index];

                                ItemsStore.sources.RemoveAt(move.old_index);
                                ItemsStore.sources.Insert(move.new_index, source);

                                ans.Add(OutputHandler.SendEvent(new Event
                                {
                                    ep_item_id = source.id, event_type = EventType.item_moved,
                                    item_moved_new_index = move.new_index
                                }));
                            }

                            break;
                        }
                        case ListType.filters:
                        {
                            var max_valid_index = ItemsStore.filters.Count - 1;
                            foreach (var move in moves)
                            {
                                if (move.new_index < 0 || move.new_index > max_valid_index || move.old_index < 0
                                    || move.old_index > max_valid_index)
                                {
                                    continue;
                                }

                                var filter = ItemsStore.filters[move.old_index];

                                ItemsStore.filters.RemoveAt(move.old_index);
                                ItemsStore.filters.Insert(move.new_index, filter);

                                ans.Add(OutputHandler.SendEvent(new Event
                                {
                                    ep_item_id = filter.id, event_type = EventType.item_moved,
                                    item_moved_new_index = move.new_index
                                }));
                            }

                            break;
                        }
                        case ListType.parsers:
                        {
                            var max_valid_index = ItemsStore.parsers.Count - 1;
                            foreach (var move in moves)
                            {
                                if (move.new_index < 0 || move.new_index > max_valid_index || move.old_index < 0
                                    || move.old_index > max_valid_index)
                                {
                                    continue;
                                }

                                var parser = ItemsStore.parsers[move.old_index];

                                ItemsStore.parsers.RemoveAt(move.old_index);
                                ItemsStore.parsers.Insert(move.new_index, parser);

                                ans.Add(OutputHandler.SendEvent(new Event
                                {
                                    ep_item_id = parser.id, event_type = EventType.item_moved,
                                    item_moved_new_index = move.new_index
                                }));
                            }

                            break;
                        }
                        case ListType.fields:
                        {
                            var max_valid_index = ItemsStore.fields.Count - 1;
                            foreach (var move in moves)
                            {
                                if (move.new_index < 0 || move.new_index > max_valid_index || move.old_index < 0
                                    || move.old_index > max_valid_index)
                                {
                                    continue;
                                }

                                var field = ItemsStore.fields[move.old_index];

                                ItemsStore.fields.RemoveAt(move.old_index);
                                ItemsStore.fields.Insert(move.new_index, field);

                                ans.Add(OutputHandler.SendEvent(new Event
                                {
                                    ep_item_id = field.id, event_type = EventType.item_moved,
                                    item_moved_new_index = move.new_index
                                }));
                            }

                            break;
                        }
                        case ListType.actions:
                        {
                            var max_valid_index = ItemsStore.actions.Count - 1;
                            foreach (var move in moves)
                            {
                                if (move.new_index < 0 || move.new_index > max_valid_index || move.old_index < 0
                                    || move.old_index > max_valid_index)
                                {
                                    continue;
                                }

                                var action = ItemsStore.actions[move.old_index];

                                ItemsStore.actions.RemoveAt(move.old_index);
                                ItemsStore.actions.Insert(move.new_index, action);

                                ans.Add(OutputHandler.SendEvent(new Event
                                {
                                    ep_item_id = action.id, event_type = EventType.item_moved,
                                    item_moved_new_index = move.new_index
                                }));
                            }

                            break;
                        }
                    }

                    // The settings flag is set only if at least one move was applied. This is the
                    // same rule SwapItems and MoveItems2 use.
                    if (ans.Count > 0)
                    {
                        settings_not_saved_flag.Set();
                    }

                    return ans;
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Swaps pairs of positions in one list, one pair after another, and sends two item_moved
        /// events per applied swap. Out-of-range pairs are skipped silently. A pair with index_a
        /// equal to index_b leaves the list unchanged but still sends two events for the same item.
        /// </summary>
        [OperationContract]
        public List<UInt64> SwapItems(ListType list_type, List<SwapPair> swaps)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("SwapItems called", OutputHandler.MessageType.debug);
                    var ans = new List<UInt64>();
                    if (swaps == null || swaps.Count == 0 || list_type == ListType.none)
                    {
                        return ans;
                    }

                    switch (list_type)
                    {
                        case ListType.sources:
                        {
                            // The count does not change during swaps, so this bound holds for
                            // every pair in the batch.
                            var max_valid_index = ItemsStore.sources.Count - 1;
                            foreach (var swap_item in swaps)
                            {
                                if (swap_item.index_a < 0 || swap_item.index_a > max_valid_index || swap_item.index_b < 0
                                    || swap_item.index_b > max_valid_index)
                                {
                                    continue;
                                }

                                var source1 = ItemsStore.sources[swap_item.index_a];
                                // Three-step exchange through source1. Example: A at 0 and C at 2
                                // become C at 0 and A at 2.
                                ItemsStore.sources[swap_item.index_a] = ItemsStore.sources[swap_item.index_b];
                                ItemsStore.sources[swap_item.index_b] = source1;

                                // The events read the list after the exchange, so the event for
                                // index_a names the item that came from index_b, with its new
                                // index.
                                ans.Add(OutputHandler.SendEvent(new Event
                                {
                                    ep_item_id = ItemsStore.sources[swap_item.index_a].id,
                                    event_type = EventType.item_moved, item_moved_new_index = swap_item.index_a
                                }));
                                ans.Add(OutputHandler.SendEvent(new Event
                                {
                                    ep_item_id = ItemsStore.sources[swap_item.index_b].id,
                                    event_type = EventType.item_moved, item_moved_new_index = swap_item.index_b
                                }));
                            }

                            break;
                        }
                        case ListType.filters:
                        {
                            var max_valid_index = ItemsStore.filters.Count - 1;
                            foreach (var swap_item in swaps)
                            {
                                if (swap_item.index_a < 0 || swap_item.index_a > max_valid_index || swap_item.index_b < 0
                                    || swap_item.index_b > max_valid_index)
                                {
                                    continue;
                                }

                                var filter1 = ItemsStore.filters[swap_item.index_a];
                                ItemsStore.filters[swap_item.index_a] = ItemsStore.filters[swap_item.index_b];
                                ItemsStore.filters[swap_item.index_b] = filter1;

                                ans.Add(OutputHandler.SendEvent(new Event
                                {
                                    ep_item_id = ItemsStore.filters[swap_item.index_a].id,
                                    event_type = EventType.item_moved, item_moved_new_index = swap_item.index_a
                                }));
                                ans.Add(OutputHandler.SendEvent(new Event
                                {
                                    ep_item_id = ItemsStore.filters[swap_item.index_b].id,
                                    event_type = EventType.item_moved, item_moved_new_index = swap_item.index_b
                                }));
                            }

                            break;
                        }
                        case ListType.parsers:
                        {
                            var max_valid_index = ItemsStore.parsers.Count - 1;
                            foreach (var swap_item in swaps)
                            {
                                if (swap_item.index_a < 0 || swap_item.index_a > max_valid_index || swap_item.index_b < 0
                                    || swap_item.index_b > max_valid_index)
                                {
                                    continue;
                                }

                                var parser1 = ItemsStore.parsers[swap_item.index_a];
                                ItemsStore.parsers[swap_item.index_a] = ItemsStore.parsers[swap_item.index_b];
                                ItemsStore.parsers[swap_item.index_b] = parser1;
                                ans.Add(OutputHandler.SendEvent(new Event
                                {
                                    ep_item_id = ItemsStore.parsers[swap_item.index_a].id,
                                    event_type = EventType.item_moved, item_moved_new_index = swap_item.index_a
                                }));
                                ans.Add(OutputHandler.SendEvent(new Event
                                {
                                    ep_item_id = ItemsStore.parsers[swap_item.index_b].id,
                                    event_type = EventType.item_moved, item_moved_new_index = swap_item.index_b
                                }));
                            }

                            break;
                        }
                        case ListType.fields:
                        {
                            var max_valid_index = ItemsStore.fields.Count - 1;
                            foreach (var swap_item in swaps)
                            {
                                if (swap_item.index_a < 0 || swap_item.index_a > max_valid_index || swap_item.index_b < 0
                                    || swap_item.index_b > max_valid_index)
                                {
                                    continue;
                                }

                                var field1 = ItemsStore.fields[swap_item.index_a];
                                ItemsStore.fields[swap_item.index_a] = ItemsStore.fields[swap_item.index_b];
                                ItemsStore.fields[swap_item.index_b] = field1;

                                ans.Add(OutputHandler.SendEvent(new Event
                                {
                                    ep_item_id = ItemsStore.fields[swap_item.index_a].id,
                                    event_type = EventType.item_moved, item_moved_new_index = swap_item.index_a
                                }));
                                ans.Add(OutputHandler.SendEvent(new Event
                                {
                                    ep_item_id = ItemsStore.fields[swap_item.index_b].id,
                                    event_type = EventType.item_moved, item_moved_new_index = swap_item.index_b
                                }));
                            }

                            break;
                        }
                        case ListType.actions:
                        {
                            var max_valid_index = ItemsStore.actions.Count - 1;
                            foreach (var swap_item in swaps)
                            {
                                if (swap_item.index_a < 0 || swap_item.index_a > max_valid_index || swap_item.index_b < 0
                                    || swap_item.index_b > max_valid_index)
                                {
                                    continue;
                                }

                                var action1 = ItemsStore.actions[swap_item.index_a];
                                ItemsStore.actions[swap_item.index_a] = ItemsStore.actions[swap_item.index_b];
                                ItemsStore.actions[swap_item.index_b] = action1;
                                ans.Add(OutputHandler.SendEvent(new Event
                                {
                                    ep_item_id = ItemsStore.actions[swap_item.index_a].id,
                                    event_type = EventType.item_moved, item_moved_new_index = swap_item.index_a
                                }));
                                ans.Add(OutputHandler.SendEvent(new Event
                                {
                                    ep_item_id = ItemsStore.actions[swap_item.index_b].id,
                                    event_type = EventType.item_moved, item_moved_new_index = swap_item.index_b
                                }));
                            }

                            break;
                        }
                    }

                    // No flag when every pair was skipped, which mirrors MoveItems.
                    if (ans.Count > 0)
                    {
                        settings_not_saved_flag.Set();
                    }

                    return ans;
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Moves a group of items so they sit just before the item that is currently at new_index.
        /// It returns one event per moved item, each carrying the anchor's position after the
        /// removals. Invalid indexes in the group are dropped silently, and an invalid anchor
        /// returns an empty answer.
        /// </summary>
        [OperationContract]
        public List<UInt64> MoveItems2(ListType list_type, List<int> indexes, int new_index)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("MoveItems2 called", OutputHandler.MessageType.debug);
                    var ans = new List<UInt64>();
                    if (indexes == null || indexes.Count == 0 || list_type == ListType.none)
                    {
                        return ans;
                    }

                    // The anchor must not be one of the moved items. It would be removed below,
                    // and IndexOf would then give -1, which Insert rejects.
                    if (indexes.Exists(item => item == new_index))
                    {
                        return ans;
                    }

                    switch (list_type)
                    {
                        case ListType.sources:
                        {
                            var max_valid_index = ItemsStore.sources.Count - 1;
                            // The anchor is checked before anything is removed, so a bad new_index
                            // leaves the list unchanged.
                            if (new_index < 0 || new_index > max_valid_index)
                            {
                                return ans;
                            }

                            // Items are gathered by reference before any removal, because removing
                            // shifts every later index.
                            var to_move = new List<Source>();
                            foreach (var index in indexes)
                            {
                                if (index >= 0 && index <= max_valid_index)
                                {
                                    to_move.Add(ItemsStore.sources[index]);
                                }
                            }

                            // The anchor is held by reference so its position can be found again
                            // after the removals.
                            var source_at_new_index = ItemsStore.sources[new_index];

                            foreach (var item in to_move)
                            {
                                var removed_from_list = ItemsStore.sources.Remove(item);
                            }

                            // Worked example: A, B, C, D, E with indexes 0 and 1 and new_index 3.
                            // Removing A and B leaves C, D, E, so D is now at 1. Inserting A at 1
                            // and then B at 1 gives C, B, A, D, E. Each insert uses the same
                            // index, so the group lands before D in reverse order of the indexes
                            // list.
                            int index_of_new_place = ItemsStore.sources.IndexOf(source_at_new_index);
                            foreach (var item in to_move)
                            {
                                ItemsStore.sources.Insert(index_of_new_place, item);
                                ans.Add(OutputHandler.SendEvent(new Event { ep_item_id = item.id, event_type = EventType.item_moved, item_moved_new_index = index_of_new_place }));
                            }

                            break;
                        }
                        case ListType.filters:
                        {
                            var max_valid_index = ItemsStore.filters.Count - 1;
                            if (new_index < 0 || new_index > max_valid_index)
                            {
                                return ans;
                            }

                            var to_move = new List<Filter>();
                            foreach (var index in indexes)
                            {
                                if (index >= 0 && index <= max_valid_index)
                                {
                                    to_move.Add(ItemsStore.filters[index]);
                                }
                            }

                            // Filters follow the same anchor-by-reference steps as the sources
                            // branch above.
                            var item_at_new_index = ItemsStore.filters[new_index];

                            foreach (var item in to_move)
                            {
                                var removed_from_list = ItemsStore.filters.Remove(item);
                            }

                            int index_of_new_place = ItemsStore.filters.IndexOf(item_at_new_index);
                            foreach (var item in to_move)
                            {
                                ItemsStore.filters.Insert(index_of_new_place, item);
                                ans.Add(OutputHandler.SendEvent(new Event { ep_item_id = item.id, event_type = EventType.item_moved, item_moved_new_index = index_of_new_place }));
                            }

                            break;
                        }
                        case ListType.parsers:
                        {
                            var max_valid_index = ItemsStore.parsers.Count - 1;
                            if (new_index < 0 || new_index > max_valid_index)
                            {
                                return ans;
                            }

                            var to_move = new List<Parser>();
                            foreach (var index in indexes)
                            {
                                if (index >= 0 && index <= max_valid_index)
                                {
                                    to_move.Add(ItemsStore.parsers[index]);
                                }
                            }

                            // Parsers follow the same anchor-by-reference steps as the sources
                            // branch.
                            var item_at_new_index = ItemsStore.parsers[new_index];

                            foreach (var item in to_move)
                            {
                                var removed_from_list = ItemsStore.parsers.Remove(item);
                            }

                            int index_of_new_place = ItemsStore.parsers.IndexOf(item_at_new_index);
                            foreach (var item in to_move)
                            {
                                ItemsStore.parsers.Insert(index_of_new_place, item);
                                ans.Add(OutputHandler.SendEvent(new Event { ep_item_id = item.id, event_type = EventType.item_moved, item_moved_new_index = index_of_new_place }));
                            }

                            break;
                        }
                        case ListType.fields:
                        {
                            var max_valid_index = ItemsStore.fields.Count - 1;
                            if (new_index < 0 || new_index > max_valid_index)
                            {
                                return ans;
                            }

                            var to_move = new List<Field>();
                            foreach (var index in indexes)
                            {
                                if (index >= 0 && index <= max_valid_index)
                                {
                                    to_move.Add(ItemsStore.fields[index]);
                                }
                            }

                            // Fields follow the same anchor-by-reference steps as the sources
                            // branch.
                            var item_at_new_index = ItemsStore.fields[new_index];

                            foreach (var item in to_move)
                            {
                                var removed_from_list = ItemsStore.fields.Remove(item);
                            }

                            int index_of_new_place = ItemsStore.fields.IndexOf(item_at_new_index);
                            foreach (var item in to_move)
                            {
                                ItemsStore.fields.Insert(index_of_new_place, item);
                                ans.Add(OutputHandler.SendEvent(new Event { ep_item_id = item.id, event_type = EventType.item_moved, item_moved_new_index = index_of_new_place }));
                            }

                            break;
                        }
                        case ListType.actions:
                        {
                            var max_valid_index = ItemsStore.actions.Count - 1;
                            if (new_index < 0 || new_index > max_valid_index)
                            {
                                return ans;
                            }

                            var to_move = new List<Action>();
                            foreach (var index in indexes)
                            {
                                if (index >= 0 && index <= max_valid_index)
                                {
                                    to_move.Add(ItemsStore.actions[index]);
                                }
                            }

                            // Actions follow the same anchor-by-reference steps as the sources
                            // branch.
                            var item_at_new_index = ItemsStore.actions[new_index];

                            foreach (var item in to_move)
                            {
                                var removed_from_list = ItemsStore.actions.Remove(item);
                            }

                            int index_of_new_place = ItemsStore.actions.IndexOf(item_at_new_index);
                            foreach (var item in to_move)
                            {
                                ItemsStore.actions.Insert(index_of_new_place, item);
                                ans.Add(OutputHandler.SendEvent(new Event { ep_item_id = item.id, event_type = EventType.item_moved, item_moved_new_index = index_of_new_place }));
                            }

                            break;
                        }
                    }

                    // The flag is set only when something moved, that is when at least one valid
                    // index reached an insert.
                    if (ans.Count > 0)
                    {
                        settings_not_saved_flag.Set();
                    }

                    return ans;
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Returns a new list holding the stored items of one list type, so the caller can
        /// enumerate it after the lock is released. The items themselves are the stored objects.
        /// ListType.none or any other value gives an empty list.
        /// </summary>
        [OperationContract]
        public List<Item> GetList(ListType list_type)

        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("GetList called", OutputHandler.MessageType.debug);
                    switch (list_type)
                    {
                        case ListType.sources:
                            return new List<Item>(ItemsStore.sources);

                        case ListType.filters:
                            return new List<Item>(ItemsStore.filters);

                        case ListType.parsers:
                            return new List<Item>(ItemsStore.parsers);

                        case ListType.fields:
                            return new List<Item>(ItemsStore.fields);

                        case ListType.actions:
                            return new List<Item>(ItemsStore.actions);
                        default:
                            return new List<Item>();
                    }
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Replaces one whole list with the items from the request that have the matching kind.
        /// Items of other kinds are dropped without error. It returns the history id of a
        /// lists_reset event. A null list throws when filtered, which ends in a fault. For a
        /// list_type matching no case, nothing changes, but the event is still sent and the flag
        /// still set.
        /// </summary>
        [OperationContract]
        public UInt64 SetList(ListType list_type, List<Item> list)

        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage(
                        "ItemsStore::SetList called for list " + list_type + ".",
                        OutputHandler.MessageType.debug);
                    // Clear the list
                    switch (list_type)
                    {
                        case ListType.sources:
                            // Existing sources are disposed before the list is cleared, so they
                            // release what they hold before the new objects take their place.
                            foreach (var item in ItemsStore.sources)
                            {
                                item.Dispose();
                            }

                            ItemsStore.sources.Clear();
                            // Where filters out items of other kinds, so the cast below cannot
                            // fail.
                            foreach (var item in list.Where(item => item is Source))
                            {
                                var cast_item = (Source) item;
                                ItemsStore.sources.Add(cast_item);
                            }

                            break;

                        case ListType.filters:
                            ItemsStore.filters.Clear();
                            foreach (var item in list.Where(item => item is Filter))
                            {
                                var cast_item = (Filter) item;
                                ItemsStore.filters.Add(cast_item);
                            }

                            break;

                        case ListType.parsers:
                            ItemsStore.parsers.Clear();
                            foreach (var item in list.Where(item => item is Parser))
                            {
                                var cast_item = (Parser) item;
                                ItemsStore.parsers.Add(cast_item);
                            }

                            break;

                        case ListType.fields:
                            ItemsStore.fields.Clear();
                            foreach (var item in list.Where(item => item is Field))
                            {
                                var cast_item = (Field) item;
                                ItemsStore.fields.Add(cast_item);
                            }

                            break;
                        case ListType.actions:
                            ItemsStore.actions.Clear();
                            foreach (var item in list.Where(item => item is Action))
                            {
                                var cast_item = (Action) item;
                                ItemsStore.actions.Add(cast_item);
                            }

                            break;
                    }

                    UInt64 event_history_id = OutputHandler.SendEvent(new Event
                        {event_type = EventType.lists_reset, list_type = ListType.sources});

                    // Flag that now the settings file is out of sync with the program
                    settings_not_saved_flag.Set();

                    return event_history_id;
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Asks LogHandler for a log snapshot and returns its id, which DownloadLogSnapshot takes
        /// to read it in chunks. It takes no lock, and its catch logs only the message.
        /// </summary>
        [OperationContract]
        public int CreateLogSnapshot()
        {
            try
            {
                OutputHandler.SendMessage("CreateLogSnapshot called", OutputHandler.MessageType.debug);
                return LogHandler.CreateLogSnapshot();
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Returns one chunk of a snapshot. The id, offset and size go to LogHandler as given, and
        /// range checks, if any, are LogHandler's. No lock is taken.
        /// </summary>
        [OperationContract]
        public FileChunk DownloadLogSnapshot(int log_snapshot_id, long offset, long size)
        {
            try
            {
                OutputHandler.SendMessage("DownloadLogSnapshot called", OutputHandler.MessageType.debug);

                return LogHandler.GetLogSnapshotChunk(log_snapshot_id, offset, size);
            }
            catch (Exception e)
            {
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Uptime in fractional hours since construction. Example: 90 minutes gives 1.5. No lock is
        /// needed because start_time is only written in the constructor.
        /// </summary>
        [OperationContract]
        public double GetUpTime()
        {
            OutputHandler.SendMessage("GetUpTime called", OutputHandler.MessageType.debug);
            return (DateTime.Now - start_time).TotalHours;
        }

        /// <summary>
        /// Flushes the log first so that messages up to and including this call are written, then
        /// sets the shared exit event. The method returns right after and does not wait for
        /// anything to stop.
        /// </summary>
        [OperationContract]
        public void Exit()
        {
            OutputHandler.SendMessage("Exit called", OutputHandler.MessageType.debug);
            LogHandler.Flush();
            ExitProcessFlag.exit_process_flag.Set();
        }


        /// <summary>
        /// Starts a task that fetches one page of email uids. page_number counts from 1, and
        /// emails_per_page must be 1 to 1000. Example: page 3 with 50 per page is accepted, while 0
        /// per page or 1001 per page is refused here. The source id is not checked until the task
        /// runs.
        /// </summary>
        [OperationContract]
        public int BeginTaskGetEmailUids(string search_query, EmailSortOrder sort_order, int email_source_id,
            int page_number, int emails_per_page)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("BeginTaskGetEmailUids called", OutputHandler.MessageType.debug);
                    if (page_number <= 0)
                    {
                        throw new FaultException("Attribute page_number is invalid");
                    }

                    if (emails_per_page <= 0 || emails_per_page > 1000)
                    {
                        throw new FaultException("Attribute emails_per_page is invalid");
                    }

                    // The arguments are bundled because the TaskManager input is a single value.
                    // The ranges are already enforced at this point.
                    var task_args = new GetEmailUidsArguments
                    {
                        search_query = search_query,
                        sort_order = sort_order,
                        email_source_id = email_source_id,
                        page_number = page_number,
                        emails_per_page = emails_per_page
                    };
                    return get_email_uids_worker.CreateNewTask(task_args);
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Polls the uid page worker. Only ids from BeginTaskGetEmailUids are found.
        /// </summary>
        [OperationContract]
        public TaskResult<EmailUidsSubset> GetTaskResultGetEmailUids(int task_id)
        {
            lock (mutex_operation_in_progress)
            {
                OutputHandler.SendMessage("GetTaskResultGetEmailUids called", OutputHandler.MessageType.debug);
                try
                {
                    if (!get_email_uids_worker.DoesTaskExist(task_id))
                    {
                        throw new FaultException("Task (" + task_id + @") was not found.");
                    }

                    return get_email_uids_worker.GetTaskResult(task_id);
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Requests cancellation of a uid page task. The body hands is_task_cancelled to the
        /// source, so how soon the task stops depends on how often GetListOfEmailUids checks it.
        /// </summary>
        [OperationContract]
        public void CancelTaskGetEmailUids(int task_id)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("CancelTaskGetEmailUids called", OutputHandler.MessageType.debug);

                    if (!get_email_uids_worker.DoesTaskExist(task_id))
                    {
                        throw new FaultException("Task (" + task_id + @") was not found.");
                    }

                    get_email_uids_worker.CancelTask(task_id);
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Task body for a uid page. It reports an opening progress message, lets the source do the
        /// paged search with progress and cancellation passed through, and repacks the source's
        /// tuple into an EmailUidsSubset.
        /// </summary>
        private EmailUidsSubset _get_email_uids(GetEmailUidsArguments task_args,
            ReportProgressFunc report_progress_func,
            IsTaskCancelled is_task_cancelled)
        {
            try
            {
                var source = ItemsStore.sources.FirstOrDefault(
                    item => item.id == task_args.email_source_id);
                if (source == null)
                {
                    throw new FaultException(
                        "Source with id (" + task_args.email_source_id + @") was not found.");
                }

                var ans = new EmailUidsSubset();
                // File-system folder sources read files locally, so they get a different progress
                // text. Every other kind of source gets the download wording.
                if (source is SourceFileSystemFolder)
                {
                    report_progress_func(0, "Reading the list of files from the input folder, please wait...");
                }
                else
                {
                    report_progress_func(0, "Downloading list of UIDs from the email source...\nPlease wait until the process finishes.");
                }

                var list_and_number = source.GetListOfEmailUids(task_args.search_query,
                    task_args.sort_order,
                    task_args.page_number,
                    task_args.emails_per_page,
                    report_progress_func,
                    is_task_cancelled);
                // Item2 of the source's tuple goes to number and Item1, the uid list, goes to
                // uids.
                ans.number = list_and_number.Item2;
                ans.uids = list_and_number.Item1;
                return ans;
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Returns the page on which a given uid appears for a sort order. Unlike
        /// BeginTaskGetEmailUids, no search query is taken from the client; an empty string is
        /// passed for it. It runs synchronously under the lock.
        /// </summary>
        [OperationContract]
        public int GetEmailPageNumber(int email_source_id, string email_uid, EmailSortOrder sort_order)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("GetEmailPageNumber called", OutputHandler.MessageType.debug);
                    var source = ItemsStore.sources.FirstOrDefault(item => item.id == email_source_id);
                    if (source == null)
                    {
                        throw new FaultException(
                            "Source with id (" + email_source_id + @") was not found.");
                    }

                    return source.GetPageNumberForEmail("", sort_order, email_uid);
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Starts a task that fetches one full email. Only the source id is checked here; the uid
        /// goes to the task unchecked.
        /// </summary>
        [OperationContract]
        public int BeginTaskGetEmail(int email_source_id, string uid)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("BeginTaskGetEmail called", OutputHandler.MessageType.debug);
                    var source = ItemsStore.sources.FirstOrDefault(item => item.id == email_source_id);
                    if (source == null)
                    {
                        throw new FaultException(
                            "Source with id (" + email_source_id + @") was not found.");
                    }

                    return get_email_worker.CreateNewTask(new Tuple<int, string>(email_source_id, uid));
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Polls the single-email worker for the Email object fetched by _get_email.
        /// </summary>
        [OperationContract]
        public TaskResult<Email> GetTaskResultGetEmail(int task_id)
        {
            lock (mutex_operation_in_progress)
            {
                OutputHandler.SendMessage("GetTaskResultGetEmail called", OutputHandler.MessageType.debug);
                try
                {
                    if (!get_email_worker.DoesTaskExist(task_id))
                    {
                        throw new FaultException("Task (" + task_id + @") was not found.");
                    }

                    return get_email_worker.GetTaskResult(task_id);
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Task body for one email. It looks the source up again at run time and asks it for the
        /// email with that uid. Progress and cancellation are not used.
        /// </summary>
        private Email _get_email(
            Tuple<int, string> email_source_and_uid,
            ReportProgressFunc report_progress_func,
            IsTaskCancelled is_task_cancelled)
        {
            try
            {
                int email_source_id = email_source_and_uid.Item1;
                string uid = email_source_and_uid.Item2;

                var source = ItemsStore.sources.FirstOrDefault(item => item.id == email_source_id);
                if (source == null)
                {
                    throw new FaultException(
                        "Source with id (" + email_source_id + @") was not found.");
                }

                return source.GetEmailFromUid(uid);
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Returns the processing log stored for one email in ProcessedEmailsDB, keyed by source id
        /// and uid.
        /// </summary>
        [OperationContract]
        public string GetEmailLog(int email_source_id, string uid)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("GetEmailLog called", OutputHandler.MessageType.debug);
                    return ProcessedEmailsDB.GetProcessedEmailLog(email_source_id, uid);
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Tells whether ProcessedEmailsDB has a record for this source id and uid.
        /// </summary>
        [OperationContract]
        public bool IsEmailProcessed(int email_source_id, string uid)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("IsEmailProcessed called", OutputHandler.MessageType.debug);
                    return ProcessedEmailsDB.IsEmailProcessed(email_source_id, uid);
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Gathers processed-email label data for many uids. A uid whose lookup throws is skipped
        /// silently, so the answer can be shorter than the input and positions need not match.
        /// Example: three uids where the second fails give two entries, for the first and third.
        /// </summary>
        [OperationContract]
        public List<EmailLabelData> GetProcessedEmailLabelData(int email_source_id, List<string> list_of_uids)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    var ans = new List<EmailLabelData>();
                    OutputHandler.SendMessage("GetProcessedEmailLabelData called", OutputHandler.MessageType.debug);
                    foreach (var uid in list_of_uids)
                    {
                        try
                        {
                            var data = ProcessedEmailsDB.GetProcessedEmailLabelData(email_source_id, uid);
                            ans.Add(data);
                        }
                        catch
                        {
                        }
                    }

                    return ans;
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Starts a task that fetches brief records for a list of uids. The source must exist now,
        /// and the task looks it up again when it runs.
        /// </summary>
        [OperationContract]
        public int BeginTaskGetListOfBriefEmails(int email_source_id, List<string> uids)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("BeginTaskGetListOfBriefEmails called", OutputHandler.MessageType.debug);
                    var source = ItemsStore.sources.FirstOrDefault(item => item.id == email_source_id);
                    if (source == null)
                    {
                        throw new FaultException(
                            "Source with id (" + email_source_id + @") was not found.");
                    }

                    // Source id and uids travel together as one tuple input.
                    return get_list_of_brief_emails_worker.CreateNewTask(
                        new Tuple<int, List<string>>(email_source_id, uids));
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Polls the brief-email worker. Unlike most result pollers, this one also logs the stack
        /// trace when it fails.
        /// </summary>
        [OperationContract]
        public TaskResult<List<BriefEmail>> GetTaskResultGetListOfBriefEmails(int task_id)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("GetTaskResultGetListOfBriefEmails called", OutputHandler.MessageType.debug);
                    if (!get_list_of_brief_emails_worker.DoesTaskExist(task_id))
                    {
                        throw new FaultException("Task (" + task_id + @") was not found.");
                    }

                    return get_list_of_brief_emails_worker.GetTaskResult(task_id);
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Requests cancellation of a brief-email task. The flag reaches the source through
        /// is_task_cancelled, so it stops when GetListOfBriefEmails next checks it.
        /// </summary>
        [OperationContract]
        public void CancelTaskGetListOfBriefEmails(int task_id)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("CancelTaskGetListOfBriefEmails called", OutputHandler.MessageType.debug);

                    if (!get_list_of_brief_emails_worker.DoesTaskExist(task_id))
                    {
                        throw new FaultException("Task (" + task_id + @") was not found.");
                    }

                    get_list_of_brief_emails_worker.CancelTask(task_id);
                }
                catch (Exception e)
                {
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Task body for brief records. It posts an opening progress message, then lets the source
        /// fetch the records with progress and cancellation passed through.
        /// </summary>
        private List<BriefEmail> _get_list_of_brief_emails(
            Tuple<int, List<string>> input,
            ReportProgressFunc report_progress_func,
            IsTaskCancelled is_task_cancelled)
        {
            try
            {
                int email_source_id = input.Item1;
                List<string> uids = input.Item2;

                var source = ItemsStore.sources.FirstOrDefault(item => item.id == email_source_id);
                // A missing source fails the is-test, so the download wording is reported just
                // before the null check below throws.
                if (source is SourceFileSystemFolder)
                {
                    report_progress_func(0, "Copying input files to a temporary directory, please wait...");
                }
                else
                {
                    report_progress_func(0, "Downloading email(s) from email server, please wait...");
                }

                if (source == null)
                {
                    throw new FaultException(
                        "Source with id (" + email_source_id + @") was not found.");
                }

                return source.GetListOfBriefEmails(uids, report_progress_func, is_task_cancelled);
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Returns one chunk of an email's .eml file. On any failure it logs and returns null
        /// instead of a fault, so the client must treat a null chunk as an error. Offset and size
        /// are ints here, unlike the long ones used by the settings download.
        /// </summary>
        [OperationContract]
        public FileChunk DownloadEmailFile(string uid, int email_source_id, int offset, int size)
        {
            OutputHandler.SendMessage("DownloadEmailFile called", OutputHandler.MessageType.debug);

            lock (mutex_operation_in_progress)
            {
                try
                {
                    // Check parameters
                    var source = ItemsStore.sources.FirstOrDefault(item => item.id == email_source_id);
                    if (source == null)
                    {
                        throw new Exception(
                            "Source with id (" + email_source_id + @") was not found.");
                    }

                    return source.GetEmlFileChunk(uid, offset, size);
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns one chunk of one attachment, addressed by its index within the email. Like
        /// DownloadEmailFile, any failure is logged and answered with null instead of a fault.
        /// </summary>
        [OperationContract]
        public FileChunk DownloadEmailAttachment(int email_source_id, string uid, int attachment_index, int offset,
            int size)
        {
            OutputHandler.SendMessage("DownloadEmailAttachment called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    var source = ItemsStore.sources.FirstOrDefault(item => item.id == email_source_id);
                    if (source == null)
                    {
                        throw new Exception(
                            "Source with id (" + email_source_id + @") was not found.");
                    }

                    return source.GetAttachmentChunk(uid, attachment_index, offset, size);
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    return null;
                }
            }
        }

        /// <summary>
        /// Returns one attachment's size by fetching all of the email's attachment sizes and
        /// indexing the list. Example: with two attachments, index 2 gets the explicit not-found
        /// message, while a negative index makes the list indexer throw. Both end as faults.
        /// </summary>
        [OperationContract]
        public long GetAttachmentSize(int email_source_id, string uid, int attachment_index)
        {
            OutputHandler.SendMessage("GetAttachmentSize called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    var source = ItemsStore.sources.FirstOrDefault(item => item.id == email_source_id);

                    if (source == null)
                    {
                        throw new Exception(
                            "Source with id (" + email_source_id + @") was not found.");
                    }

                    var attachment_size_chunk = source.GetAttachmentsSize(uid);

                    if (attachment_index >= attachment_size_chunk.Count)
                    {
                        throw new Exception("Attachment with index " + attachment_index
                                                                     + " was not found in the email with uid " + uid);
                    }

                    return attachment_size_chunk[attachment_index];
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Returns the sizes of all attachments of one email, in the order the source lists them.
        /// The client can use them to plan chunked DownloadEmailAttachment calls.
        /// </summary>
        [OperationContract]
        public List<long> GetAttachmentsSize(int email_source_id, string uid)
        {
            OutputHandler.SendMessage("GetAttachmentsSize called", OutputHandler.MessageType.debug);
            lock (mutex_operation_in_progress)
            {
                try
                {
                    var source = ItemsStore.sources.FirstOrDefault(item => item.id == email_source_id);

                    if (source == null)
                    {
                        throw new Exception(
                            "Source with id (" + email_source_id + @") was not found.");
                    }

                    return source.GetAttachmentsSize(uid);
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Queues uids of one source for processing. Here the lock sits inside the try, the reverse
        /// of most methods, but the effect is the same. A null uids list throws at Count and
        /// becomes a fault.
        /// </summary>
        [OperationContract]
        public void AddEmailUidsToTheProcessingQueue(List<string> uids, int email_source_id)
        {
            try
            {
                lock (mutex_operation_in_progress)
                {
                    OutputHandler.SendMessage("AddEmailUidToTheProcessingQueue called", OutputHandler.MessageType.debug);
                    // Check parameters
                    var source = ItemsStore.sources.FirstOrDefault(item => item.id == email_source_id);
                    if (source == null)
                    {
                        throw new Exception(
                            "Source with id (" + email_source_id + @") was not found.");
                    }

                    // An empty list skips EnqueueEmails entirely. The second argument passed to
                    // EnqueueEmails is always false from this operation.
                    if (uids.Count > 0)
                    {
                        source.EnqueueEmails(uids, false);
                    }
                }
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Returns the uids a source currently holds in its processing queue, read under the lock.
        /// </summary>
        [OperationContract]
        public List<String> GetUidsInProcessingQueue(int email_source_id)
        {
            try
            {
                OutputHandler.SendMessage("GetUidsInProcessingQueue called", OutputHandler.MessageType.debug);
                lock (mutex_operation_in_progress)
                {
                    var source = ItemsStore.sources.FirstOrDefault(item => item.id == email_source_id);
                    if (source == null)
                    {
                        throw new Exception(
                            "Source with id (" + email_source_id + @") was not found.");
                    }

                    return source.GetQueueEmailUids();
                }
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Tells the client which email the processor is handling right now. It reads
        /// EmailProcessor.email_being_processed, a shared static, several times. The answer
        /// source_id -1 with an empty uid means nothing is in progress.
        /// </summary>
        [OperationContract]
        public SourceIdEmailUidPair GetSourceIdAndEmailIdOfEmailBeingProcessed()
        {
            try
            {
                lock (mutex_operation_in_progress)
                {
                    OutputHandler.SendMessage("GetSourceIdAndEmailIdOfEmailBeingProcessed called",
                        OutputHandler.MessageType.debug);
                    // An email counts as in progress only when it carries a non-blank uid field.
                    if (EmailProcessor.email_being_processed != null)
                    {
                        if (!String.IsNullOrWhiteSpace(
                            EmailProcessor.email_being_processed.fields.GetValue(Email.UID_FIELD)))
                        {
                            return new SourceIdEmailUidPair
                            {
                                source_id = EmailProcessor.email_being_processed.associated_email_source_id,
                                email_uid = EmailProcessor.email_being_processed.fields.GetValue(Email.UID_FIELD)
                            };
                        }
                    }

                    return new SourceIdEmailUidPair
                    {
                        source_id = -1,
                        email_uid = ""
                    };
                }
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Swaps a source for a fresh object over the same data files, at the same list index, so
        /// the list order is kept. No event is sent and the settings flag is not set.
        /// </summary>
        [OperationContract]
        public void ResetSource(int email_source_id)
        {
            try
            {
                OutputHandler.SendMessage("ResetSource called", OutputHandler.MessageType.debug);
                lock (mutex_operation_in_progress)
                {
                    // Check parameters
                    var source = ItemsStore.sources.FirstOrDefault(item => item.id == email_source_id);

                    if (source == null)
                    {
                        throw new Exception(
                            "Source with id (" + email_source_id + @") was not found.");
                    }

                    // Calls Dispose() and returns a new object associated with the same group of data files
                    var s2 = source.CloneAndDispose();
                    // When CloneAndDispose gives null, the list entry is left as it is.
                    if (s2 != null)
                    {
                        // Replace the source
                        int index = ItemsStore.sources.IndexOf(source);
                        ItemsStore.sources[index] = s2;
                    }
                }
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Returns the feature set of one source, as reported by that source, under the lock.
        /// </summary>
        [OperationContract]
        public SourceFeatureSet GetSourceSupportedFeatures(int email_source_id)
        {
            try
            {
                OutputHandler.SendMessage("GetSourceSupportedFeatures called", OutputHandler.MessageType.debug);
                lock (mutex_operation_in_progress)
                {
                    var source = ItemsStore.sources.FirstOrDefault(item => item.id == email_source_id);
                    if (source == null)
                    {
                        throw new Exception(
                            "Source with id (" + email_source_id + @") was not found.");
                    }

                    return source.GetSupportedFeatures();
                }
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }


        /// <summary>
        /// Returns output messages and events recorded after the history ids the client passes,
        /// pairing each with its history id so the client can send the newest ids on its next poll.
        /// The ids returned by mutating calls such as AddItems match the event history ids here. It
        /// takes no lock and writes no debug message of its own.
        /// </summary>
        [OperationContract]
        public TupleOfOutputAndEventsLists GetOutputAndEvents(UInt64 from_events_history_id,
            UInt64 from_output_history_id)
        {
            try
            {
                var ans = new TupleOfOutputAndEventsLists();
                // OutputHandler returns tuples whose Item1 is the history id and whose Item2 is
                // the content; both loops unpack them the same way.
                foreach (var output in OutputHandler.GetOutput(from_output_history_id))
                {
                    ans.output_list.Add(new OutputMessage {content = output.Item2, history_id = output.Item1});
                }

                foreach (var ev in OutputHandler.GetEvents(from_events_history_id))
                {
                    ans.event_list.Add(new EventTuple {ev = ev.Item2, history_id = ev.Item1});
                }

                return ans;
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Returns the latest event and output history ids, so a client can start polling
        /// GetOutputAndEvents from the current point instead of from the start of history.
        /// </summary>
        [OperationContract]
        public PairOfHistoryIds GetOutputAndEventsLastHistoryIds()
        {
            try
            {
                OutputHandler.SendMessage("GetOutputAndEventsLastHistoryIds called", OutputHandler.MessageType.debug);
                return new PairOfHistoryIds
                {
                    events_history_id = OutputHandler.GetLastKnownEventId(),
                    output_history_id = OutputHandler.GetLastKnownOutputId()
                };
            }
            catch (Exception e)
            {
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Switches debug output on or off for the whole process through a static flag, without the
        /// lock. It also marks the settings as unsaved.
        /// </summary>
        [OperationContract]
        public void SetDebugMode(bool is_enabled)
        {
            try
            {
                OutputHandler.SendMessage("SetDebugMode called", OutputHandler.MessageType.debug);
                OutputHandler.is_debug_mode_enabled = is_enabled;
                settings_not_saved_flag.Set();
            }
            catch (Exception e)
            {
                throw new FaultException(e.Message);
            }
        }

        /// <summary>
        /// Returns the static debug flag that SetDebugMode sets.
        /// </summary>
        [OperationContract]
        public bool GetDebugMode()
        {
            try
            {
                OutputHandler.SendMessage("GetDebugMode called", OutputHandler.MessageType.debug);
                return OutputHandler.is_debug_mode_enabled;
            }
            catch (Exception e)
            {
                throw new FaultException(e.Message);
            }
        }


        /// <summary>
        /// Receives one chunk of a settings file. The first call must use offset 0: it creates a
        /// new temp file and grows it to total_size. Later chunks open that file and write at their
        /// own offset, so they may come in any order. A non-zero chunk before any offset-0 call
        /// finds a blank path and fails.
        /// </summary>
        [OperationContract]
        public void UploadSettingsFile(byte[] data, long offset, long size, long total_size)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("UploadSettingsFile called", OutputHandler.MessageType.debug);
                    // Bounds check. offset > total_size - size is used instead of offset + size >
                    // total_size, and with both values non-negative the subtraction cannot
                    // overflow. Example: total 10000 in 4096-byte chunks gives a last chunk at
                    // offset 8192 of size 1808, and 8192 ≤ 10000 - 1808 passes. Because size is at
                    // most data.Length, the Convert.ToInt32 below cannot overflow.
                    if (data == null || size < 0 || size > data.Length || offset < 0 || total_size < 0 ||
                        offset > total_size - size)
                    {
                        throw new FaultException("Uploaded settings file chunk is out of bounds");
                    }

                    if (offset == 0)
                    {
                        // This is the first call to upload, create the file
                        temp_path_to_saved_config_from_the_client = Path.GetTempFileName() + ".epsettings";
                        var ofs = new FileStream(temp_path_to_saved_config_from_the_client,
                            FileMode.Create, FileAccess.Write);
                        // Setting the full length up front lets chunks arrive out of order; any
                        // region not yet written reads as zeros.
                        ofs.SetLength(total_size);
                        ofs.Close();
                    }

                    var fs = new FileStream(temp_path_to_saved_config_from_the_client,
                        FileMode.Open, FileAccess.Write);

                    // The seek positions the write at the chunk's offset. Its return value is not
                    // used.
                    var seek_end_pos = fs.Seek(offset, SeekOrigin.Begin);
                    fs.Write(data, 0, Convert.ToInt32(size));
                    fs.Close();
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Loads the settings file most recently uploaded through UploadSettingsFile.
        /// disable_sources is passed to ItemsStore.LoadSettingsFromFile unchanged. A lists_reset
        /// event tells clients to reload every list, and the settings are marked unsaved.
        /// </summary>
        [OperationContract]
        public void LoadEPSettingsFile(bool disable_sources = false)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("LoadEPSettingsFile called", OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage("Loading settings from file: " + temp_path_to_saved_config_from_the_client,
                        OutputHandler.MessageType.debug);
                    ItemsStore.LoadSettingsFromFile(temp_path_to_saved_config_from_the_client, disable_sources);
                    OutputHandler.SendMessage("Settings file loaded", OutputHandler.MessageType.debug);
                    OutputHandler.SendEvent(new Event {event_type = EventType.lists_reset});
                    settings_not_saved_flag.Set();
                }
                catch (System.Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    // The inner exception's message is logged too. This is the only handler in
                    // this class that does so, and the client still receives only the outer
                    // message.
                    if (e.InnerException != null)
                    {
                        OutputHandler.SendMessage(e.InnerException.Message, OutputHandler.MessageType.debug);
                    }

                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Writes the current settings, gzipped, to a new temp file and records its path for
        /// DownloadEPSettingsFile. A client saves first and then downloads in chunks until it has
        /// total_file_size bytes. Each call starts a new file, so a download running across two
        /// saves switches files.
        /// </summary>
        [OperationContract]
        public void SaveToEPSettingsFile()
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("SaveToEPSettingsFile called", OutputHandler.MessageType.debug);
                    // The path is recorded before the save runs, so it is already set even when
                    // the save fails.
                    temp_path_to_saved_config_to_send_to_client = Path.GetTempFileName();
                    // Errors from the save itself are logged and then raised, so the client
                    // sees the failure instead of downloading an empty file.
                    try
                    {
                        OutputHandler.SendMessage(
                            "Saving settings to file: " + temp_path_to_saved_config_to_send_to_client,
                            OutputHandler.MessageType.debug);
                        ItemsStore.SaveConfigToGZippedFile(temp_path_to_saved_config_to_send_to_client);
                        OutputHandler.SendMessage("Settings file saved", OutputHandler.MessageType.debug);
                    }
                    catch (Exception e)
                    {
                        OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                        OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                        throw;
                    }
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Returns one chunk of the file made by the last SaveToEPSettingsFile, together with the
        /// file's full size. An offset equal to the file size is allowed and gives an empty chunk.
        /// A negative offset or size, or one past the end, is refused.
        /// </summary>
        [OperationContract]
        public FileChunk DownloadEPSettingsFile(long offset, long size)
        {
            lock (mutex_operation_in_progress)
            {
                try
                {
                    OutputHandler.SendMessage("DownloadEPSettingsFile called", OutputHandler.MessageType.debug);

                    if (string.IsNullOrWhiteSpace(temp_path_to_saved_config_to_send_to_client) ||
                        !File.Exists(temp_path_to_saved_config_to_send_to_client))
                    {
                        throw new FaultException("Requested a saved config file, but " +
                                                 "cannot find saved config file", null);
                    }

                    var saved_config_info = new FileInfo(temp_path_to_saved_config_to_send_to_client);
                    long saved_config_file_size = saved_config_info.Length;
                    if (offset < 0 || offset > saved_config_file_size)
                    {
                        throw new FaultException("Requested offset of saved config file is out of bounds",
                            null);
                    }

                    if (size < 0)
                    {
                        throw new FaultException("Requested size of saved config file chunk is invalid",
                            null);
                    }

                    // Trims the request to what is left in the file. Example: a 10000-byte file
                    // with offset 8192 and size 4096 reads 1808 bytes. A remaining length above
                    // int.MaxValue would make Convert.ToInt32 throw, which ends in a fault.
                    long bytes_to_read = Math.Min(size, saved_config_file_size - offset);
                    byte[] dataChunk = new byte[bytes_to_read];
                    var fs = File.OpenRead(temp_path_to_saved_config_to_send_to_client);
                    var seek_end_pos = fs.Seek(offset, SeekOrigin.Begin);
                    // Read may return fewer bytes than requested, so the count it returns, not
                    // bytes_to_read, sizes the array that is sent.
                    long num_of_read_bytes = fs.Read(dataChunk, 0, Convert.ToInt32(bytes_to_read));
                    fs.Close();

                    // This seems that WCF marshalls the entire array of bytes ignorantly discarding what needs to be
                    // discarded. So we have to do the copy manually and then send it.
                    // Otherwise the other end reads a dataChunk with more bytes than needed.
                    byte[] data = new byte[num_of_read_bytes];
                    Array.Copy(dataChunk, 0, data, 0, num_of_read_bytes);

                    return new FileChunk
                        {chunk_byte_array = data, total_file_size = saved_config_file_size};
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.debug);
                    OutputHandler.SendMessage(e.StackTrace, OutputHandler.MessageType.debug);
                    throw new FaultException(e.Message);
                }
            }
        }

        /// <summary>
        /// Holds the five arguments of BeginTaskGetEmailUids for the uid page worker, whose input
        /// must be a single value. page_number and emails_per_page have already passed their range
        /// checks when an instance is built. The class is private and used only inside this
        /// service.
        /// </summary>
        private class GetEmailUidsArguments
        {
            public string search_query;
            public EmailSortOrder sort_order;
            public int email_source_id;
            public int page_number;
            public int emails_per_page;
        }
    }
}
