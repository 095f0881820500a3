using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using EmailParserFrontendApp.Settings;

namespace EmailParserFrontendApp.ApiClient
{
    /// <summary>
    /// The backend's service contract (class Api.Service in the backend, whose [ServiceContract] gives no
    /// name or namespace: so contract name "Service" in WCF's default namespace). Each operation has the
    /// backend's name and parameter names; lists travel as ObservableCollection. Parameters with a default
    /// value in the backend (AddItems position, LoadEPSettingsFile disable_sources) must always be passed.
    /// </summary>
    [ServiceContract(Name = "Service", Namespace = "http://tempuri.org/")]
    public interface IService
    {
        [OperationContract]
        ObservableCollection<EmailParserFrontendApp.ApiClient.Model.LambdaFunctionInfo> ListAvailableAwsLambdaFunctions(int aws_lambda_action_id);

        [OperationContract]
        int BeginTaskGetImapFolders(int email_source_id);

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.TaskResultOfArrayOfstring GetTaskResultGetImapFolders(int task_id);

        [OperationContract]
        int BeginTaskCheckOAuthState(int item_id);

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.TaskResultOfOAuthState GetTaskRestultCheckOAuthState(int task_id);

        [OperationContract]
        string StartOAuthFlow(string account_email_address, EmailParserFrontendApp.ApiClient.Model.OAuthServiceType service_type);

        [OperationContract]
        void CancelOAuthWaitingForAuthorization();

        [OperationContract]
        int BeginTaskGetOffice365Folders(int source_id);

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.TaskResultOfArrayOfOffice365FolderInfo GetTaskResultGetOffice365Folders(int task_id);

        [OperationContract]
        int BeginTaskGetDriveItems(int action_google_sheets_id);

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.TaskResultOfArrayOfGoogleDriveItemInfo GetTaskResultGetDriveItems(int task_id);

        [OperationContract]
        void CreateNewSpreadSheet(EmailParserFrontendApp.ApiClient.Model.Actions.ActionInsertToGoogleSheet action_google_sheet);

        [OperationContract]
        void RenameSpreadSheet(EmailParserFrontendApp.ApiClient.Model.Actions.ActionInsertToGoogleSheet action_google_sheet, string drive_file_id, string new_name);

        [OperationContract]
        void DeleteSpreadSheet(EmailParserFrontendApp.ApiClient.Model.Actions.ActionInsertToGoogleSheet action_google_sheet, string drive_file_id);

        [OperationContract]
        ulong SetGroupList(ObservableCollection<EmailParserFrontendApp.ApiClient.Model.ItemGroup> groups_list);

        [OperationContract]
        ObservableCollection<EmailParserFrontendApp.ApiClient.Model.ItemGroup> GetGroupsList();

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.LicenseInfo GetLicenseStatus();

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.ValidateLicenseKeyResult ValidateLicenseKey(string key);

        [OperationContract]
        string GetSettingsPath();

        [OperationContract]
        int BeginTaskGetExchangeFolders(int exchange_source_id);

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.TaskResultOfArrayOfstring GetTaskResultGetExchangeFolders(int task_id);

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.FieldParsingResults TestField(int field_id);

        [OperationContract]
        bool IsTestFieldAttachedFileAvailable(string file_checksum);

        [OperationContract]
        void UploadTestFieldAttachedFile(byte[] data, long offset, long size, long total_size, string file_checksum, string file_name);

        [OperationContract]
        int BeginTaskGetGmailLabels(int gmail_source_id);

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.TaskResultOfArrayOfstring GetTaskResultGetGmailLabels(int task_id);

        [OperationContract]
        int GetNewId();

        [OperationContract]
        string GetSourceStatus(int item_id);

        [OperationContract]
        ObservableCollection<EmailParserFrontendApp.ApiClient.Model.ItemIdStatusPair> GetItemsStatus(ObservableCollection<int> items_id);

        [OperationContract]
        ObservableCollection<EmailParserFrontendApp.ApiClient.Model.FieldNameList> GetFieldNamesGeneratedByPreviousItems(int id);

        [OperationContract]
        ObservableCollection<ulong> AddItems(EmailParserFrontendApp.ApiClient.Model.ListType list_type, ObservableCollection<EmailParserFrontendApp.ApiClient.Model.Item> new_items, int position);

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.Item GetItem(int id);

        [OperationContract]
        ObservableCollection<ulong> DeleteItems(ObservableCollection<int> ids);

        [OperationContract]
        ObservableCollection<ulong> UpdateItems(ObservableCollection<EmailParserFrontendApp.ApiClient.Model.Item> new_items);

        [OperationContract]
        ObservableCollection<ulong> MoveItems(EmailParserFrontendApp.ApiClient.Model.ListType list_type, ObservableCollection<EmailParserFrontendApp.ApiClient.Model.MovePair> moves);

        [OperationContract]
        ObservableCollection<ulong> SwapItems(EmailParserFrontendApp.ApiClient.Model.ListType list_type, ObservableCollection<EmailParserFrontendApp.ApiClient.Model.SwapPair> swaps);

        [OperationContract]
        ObservableCollection<ulong> MoveItems2(EmailParserFrontendApp.ApiClient.Model.ListType list_type, ObservableCollection<int> indexes, int new_index);

        [OperationContract]
        ObservableCollection<EmailParserFrontendApp.ApiClient.Model.Item> GetList(EmailParserFrontendApp.ApiClient.Model.ListType list_type);

        [OperationContract]
        ulong SetList(EmailParserFrontendApp.ApiClient.Model.ListType list_type, ObservableCollection<EmailParserFrontendApp.ApiClient.Model.Item> list);

        [OperationContract]
        int CreateLogSnapshot();

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.FileChunk DownloadLogSnapshot(int log_snapshot_id, long offset, long size);

        [OperationContract]
        double GetUpTime();

        [OperationContract]
        void Exit();

        [OperationContract]
        int BeginTaskGetEmailUids(string search_query, EmailParserFrontendApp.ApiClient.Model.EmailSortOrder sort_order, int email_source_id, int page_number, int emails_per_page);

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.TaskResultOfEmailUidsSubset GetTaskResultGetEmailUids(int task_id);

        [OperationContract]
        void CancelTaskGetEmailUids(int task_id);

        [OperationContract]
        int GetEmailPageNumber(int email_source_id, string email_uid, EmailParserFrontendApp.ApiClient.Model.EmailSortOrder sort_order);

        [OperationContract]
        int BeginTaskGetEmail(int email_source_id, string uid);

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.TaskResultOfEmail GetTaskResultGetEmail(int task_id);

        [OperationContract]
        string GetEmailLog(int email_source_id, string uid);

        [OperationContract]
        bool IsEmailProcessed(int email_source_id, string uid);

        [OperationContract]
        ObservableCollection<EmailParserFrontendApp.ApiClient.Model.EmailLabelData> GetProcessedEmailLabelData(int email_source_id, ObservableCollection<string> list_of_uids);

        [OperationContract]
        int BeginTaskGetListOfBriefEmails(int email_source_id, ObservableCollection<string> uids);

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.TaskResultOfArrayOfBriefEmail GetTaskResultGetListOfBriefEmails(int task_id);

        [OperationContract]
        void CancelTaskGetListOfBriefEmails(int task_id);

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.FileChunk DownloadEmailFile(string uid, int email_source_id, int offset, int size);

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.FileChunk DownloadEmailAttachment(int email_source_id, string uid, int attachment_index, int offset, int size);

        [OperationContract]
        long GetAttachmentSize(int email_source_id, string uid, int attachment_index);

        [OperationContract]
        ObservableCollection<long> GetAttachmentsSize(int email_source_id, string uid);

        [OperationContract]
        void AddEmailUidsToTheProcessingQueue(ObservableCollection<string> uids, int email_source_id);

        [OperationContract]
        ObservableCollection<string> GetUidsInProcessingQueue(int email_source_id);

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.SourceIdEmailUidPair GetSourceIdAndEmailIdOfEmailBeingProcessed();

        [OperationContract]
        void ResetSource(int email_source_id);

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.SourceFeatureSet GetSourceSupportedFeatures(int email_source_id);

        [OperationContract]
        EmailParserFrontendApp.Api.TupleOfOutputAndEventsLists GetOutputAndEvents(ulong from_events_history_id, ulong from_output_history_id);

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.PairOfHistoryIds GetOutputAndEventsLastHistoryIds();

        [OperationContract]
        void SetDebugMode(bool is_enabled);

        [OperationContract]
        bool GetDebugMode();

        [OperationContract]
        void UploadSettingsFile(byte[] data, long offset, long size, long total_size);

        [OperationContract]
        void LoadEPSettingsFile(bool disable_sources);

        [OperationContract]
        void SaveToEPSettingsFile();

        [OperationContract]
        EmailParserFrontendApp.ApiClient.Model.FileChunk DownloadEPSettingsFile(long offset, long size);
    }

    /// <summary>
    /// Holds the connection to the backend: a channel of IService over the backend's named pipe.
    /// </summary>
    public static class Proxy
    {
        /// <summary>
        /// The backend's pipe address. The backend started by the frontend (RunEmbedded) listens on it as
        /// it is; a backend running as a Windows service listens on it followed by its process id.
        /// </summary>
        public const string PIPE_ADDRESS = "net.pipe://localhost/email_parser_api";

        const string BACKEND_PROCESS_NAME = "email_parser_api";

        /// <summary>
        /// The current channel. Replaced by InitializeClient on each (re)connection.
        /// </summary>
        public static IService client;

        static readonly object mutex_client = new object();
        static ChannelFactory<IService> channel_factory;

        /// <summary>
        /// Opens a new channel to the backend for the given run mode and makes it the client, closing or
        /// aborting the previous one. Throws when the backend cannot be reached.
        /// </summary>
        public static void InitializeClient(DialogSettings.RunMode run_mode)
        {
            lock (mutex_client)
            {
                string address = PIPE_ADDRESS;
                if (run_mode != DialogSettings.RunMode.RunEmbedded)
                {
                    var backend_process = Process.GetProcessesByName(BACKEND_PROCESS_NAME).FirstOrDefault();
                    if (backend_process == null)
                    {
                        throw new EndpointNotFoundException("The backend process (" + BACKEND_PROCESS_NAME + ") is not running.");
                    }
                    address = PIPE_ADDRESS + backend_process.Id.ToString();
                }

                if (channel_factory == null)
                {
                    channel_factory = new ChannelFactory<IService>(CreateBinding());
                }

                CloseChannel(client as ICommunicationObject);
                client = null;

                IService new_client = channel_factory.CreateChannel(new EndpointAddress(address));
                try
                {
                    // Opening connects to the pipe: it throws (EndpointNotFoundException) when no
                    // backend listens there.
                    ((ICommunicationObject)new_client).Open();
                }
                catch
                {
                    ((ICommunicationObject)new_client).Abort();
                    throw;
                }
                client = new_client;
            }
        }

        /// <summary>
        /// The backend's binding (Program.cs CreateNamedPipeHost), with the receive limits raised so that
        /// file chunks and long item lists pass.
        /// </summary>
        static NetNamedPipeBinding CreateBinding()
        {
            NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            binding.OpenTimeout = new TimeSpan(0, 0, 15);
            binding.CloseTimeout = new TimeSpan(0, 0, 15);
            binding.ReaderQuotas.MaxDepth = 32;
            binding.ReaderQuotas.MaxArrayLength = 52428800;
            binding.ReaderQuotas.MaxStringContentLength = 52428800;
            binding.MaxReceivedMessageSize = 52428800L;
            binding.MaxBufferSize = 52428800;
            return binding;
        }

        static void CloseChannel(ICommunicationObject channel)
        {
            if (channel == null)
            {
                return;
            }
            try
            {
                if (channel.State == CommunicationState.Faulted)
                {
                    channel.Abort();
                }
                else
                {
                    channel.Close(TimeSpan.FromSeconds(2));
                }
            }
            catch
            {
                channel.Abort();
            }
        }
    }
}
