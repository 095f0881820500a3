using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Xml.Serialization;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Support;
using MailBee.Mime;
using Exception = System.Exception;
using Microsoft.Graph;
using Task = System.Threading.Tasks.Task;
using System.Web;

    namespace EmailParserBackendApi.Model.Sources
    {
        [Serializable]
        [DataContract]
        public partial class SourceOffice365 : Source
        {
            [DataMember]
            public string inbox_folder_display_name { get; set; } = "";
            [DataMember]
            public string inbox_folder_entity_id { get; set; } = "";
            [DataMember]
            public bool access_a_shared_mailbox { get; set; }
            [DataMember]
            public string shared_mailbox_email_address { get; set; } = "";

            /// <summary>
            /// Not serialized; it is rebuilt from the stored OAuth credentials when needed.
            /// </summary>
            [NonSerialized]
            [IgnoreDataMember]
            [XmlIgnore]
            private GraphServiceClient cached_graph_client;

            [IgnoreDataMember]
            [XmlIgnore]
            private object mutex_using_cached_graph_client = new object();

            /// <summary>
            /// Caches the destination folder name and its id for moves. It is cleared after each
            /// batch, so a renamed or removed folder is looked up again next batch.
            /// </summary>
            [XmlIgnore]
            [IgnoreDataMember]
            private Tuple<string, string> destination_folder_name_and_id_when_moving_emails;

            /// <summary>
            /// Microsoft only supports an "end of mail" token, not "start of" or "page of" as Gmail does.
            /// </summary>
            [XmlIgnore]
            [IgnoreDataMember]
            private string delta_token { get; set; } = null;

            public SourceOffice365() :
                base()
            {

            }

            protected override void CheckForNewEmailsAndUpdateStatusIfRequiredSpecific()
            {
                // The mutex has no DataMember, so it can be null after deserialization. It is
                // recreated here and in OnDeserializedSpecific before anyone locks on it.
                if (mutex_using_cached_graph_client == null) mutex_using_cached_graph_client = new object();
                lock (mutex_using_cached_graph_client)
                {
                    try
                    {
                        GraphServiceClient office365 = GetOffice365ApiGraphServiceClient();
                        if (office365 == null)
                        {
                            SetStatus(L.Get("C_15")); // "Missing credentials");
                            return;
                        }

                        // Once a delta token is had, the status says "Authenticated" (the email
                        // list calls need it) and starts with "SUCCESS" (the frontend reads it).
                        if (delta_token == null)
                        {
                            SetStatus(L.Get("SRC_5")); // "Checking whether we have a recent persisted sync token for this email source"
                            System.Threading.Thread.Sleep(1000);
                            EmailSourcesStateKeeper.EmailSourceState email_source_state = EmailSourcesStateKeeper.GetLastSavedEmailSourceState(this);
                            DateTime now = DateTime.Now;
                            // Reuse the persisted sync token only if it is non-empty, its time
                            // stamp is in the past, and it is less than 30 minutes old. A saved
                            // state with a future time stamp is ignored.
                            if (email_source_state != null && now > email_source_state.time_stamp && now - email_source_state.time_stamp < TimeSpan.FromMinutes(30) && !string.IsNullOrEmpty(email_source_state.sync_state_or_last_known_email))
                            {
                                OutputHandler.SendMessage(L.Get("EM_104"), OutputHandler.MessageType.debug);
                                // The stored token is tried against the delta endpoint first. A
                                // rejected token (bad request, unauthorized or invalid delta
                                // token) makes this branch fetch a new token instead.
                                if (query_delta_verify_if_token_is_valid_and_returns_it_not_requesting_delta(email_source_state.sync_state_or_last_known_email))
                                {
                                    delta_token = email_source_state.sync_state_or_last_known_email;
                                    SetStatus("SUCCESS: Authenticated. " + L.Get("SRC_36")); // "Waiting for source verification sync request..."
                                }
                                else
                                {
                                    OutputHandler.SendMessage(L.Get("EI_11"), OutputHandler.MessageType.debug); // "Requesting a sync token (user account '" + name + "')...");                                
                                    delta_token = request_a_delta_link(event_handler_case_1);
                                    SetStatus("SUCCESS: Authenticated. " + L.Get("SRC_36")); // "Waiting for source verification sync request"
                                    EmailSourcesStateKeeper.Report(this, delta_token);
                                }
                            }
                            else
                            {
                                delta_token = request_a_delta_link(event_handler_case_2);
                                SetStatus("SUCCESS: Authenticated. " + L.Get("SRC_36")); // "Waiting for source verification sync request"
                                EmailSourcesStateKeeper.Report(this, delta_token);
                            }


                        }
                        else
                        {
                            // Each check returns a new token that replaces the old one. It is
                            // stored and reported before the emails are queued, so the next cycle
                            // starts from this position even if queueing throws.
                            var new_emails_info = query_delta_and_return_list_of_ids_of_new_emails(delta_token);
                            delta_token = new_emails_info.Item2;
                            var new_email_ids = new_emails_info.Item1;

                            EmailSourcesStateKeeper.Report(this, delta_token);

                            if (new_email_ids.Count > 0)
                            {
                                // Distinct keeps an id that shows up more than once in the delta
                                // result from being queued twice.
                                EnqueueEmails(new_email_ids.Distinct().ToList(), true);
                                OutputHandler.SendEvent(new Event() { event_type = EventType.inbox_email_list_changed, ep_item_id = id });
                            }
                        }
                    }
                    catch (Exception exc)
                    {
                        // Clearing the token makes the next cycle go back through the
                        // persisted-token check or request a fresh token, instead of reusing a
                        // token that may be what failed.
                        SetStatus(L.Get("C_16") + get_exception_message_info(exc).Message); // "Error: " + get_exception_message_info(exc).Message);
                        delta_token = null;
                        consecutive_check_for_new_email_errors.Increment();
                    }
                }
            }

            protected override Email GetEmailFromUidSpecific(string uid)
            {
                try
                {
                    lock (mutex_using_cached_graph_client) // two different threads geting different emails from the same source end up reading the same email; hence the mutex
                    {
                        Task<System.IO.Stream> task = GetOffice365ApiGraphServiceClient().Me.Messages[uid].Content.Request().GetAsync(); //on email , get the body content
                        task.Wait();

                        MailBee.Mime.MailMessage body = new MailMessage();
                        bool is_ok_for_body_download = body.LoadMessage(task.Result);

                        return new Email(body, uid, this);
                    }
                }
                catch                                
                {
                    throw;
                }
            }

            protected override void CheckThatWeHaveTheEssentialParametersSpecific()
            {
                // The name must be a plain email address: local part of letters, digits,
                // underscore, dash or dot, then one or more domain labels and a top-level part of
                // at least two letters.
                if (string.IsNullOrEmpty(name) || !Regex.IsMatch(name, @"^([a-zA-Z0-9_\-\.]+)@(([a-zA-Z0-9_\-]+)\.)+[a-zA-Z]{2,}$"))
                {
                    //"Missing email address");
                    throw new Exception(L.Get("C_17")); 
                }

                // Only checks that stored credentials exist for this address; it does not test
                // whether they still work.
                if (GetOffice365ApiAuthorizationInfo() == null)
                {
                    throw new Exception(L.Get("C_12")); // "Missing Office 365 credentials");
                }
            }

            protected override void OnFinishedProcessingABatchOfEmailsSpecific()
            {
                // Forces MoveEmailTo to look the destination folder up again in the next batch.
                destination_folder_name_and_id_when_moving_emails = null;
            }

            protected override void OnFinishedProcessingAnEmailSpecific()
            {
            }

            protected override void DisposeSpecific()
            {
                try
                {
                    delta_token = null;
                    // After disposal, the next use starts without a sync token and builds a new
                    // client.
                    cached_graph_client = null;
                }
                catch
                {
                }
            }
            protected override void TakeOtherEmailSourceSettingsSpecific(Source old_email_source)
            {
                // Settings are copied only from a source of exactly the same runtime type, so the
                // cast below cannot yield null.
                if (this.GetType() == old_email_source.GetType())
                {
                    SourceOffice365 other_source = old_email_source as SourceOffice365;
                    inbox_folder_display_name = other_source.inbox_folder_display_name;
                    inbox_folder_entity_id = other_source.inbox_folder_entity_id;
                    access_a_shared_mailbox = other_source.access_a_shared_mailbox;
                    shared_mailbox_email_address = other_source.shared_mailbox_email_address;
                }

            }

            protected override void OnDeserializedSpecific()
            {
                // Same rule as in the new-email check: every lock in this class needs a non-null
                // mutex object.
                if (mutex_using_cached_graph_client == null) mutex_using_cached_graph_client = new object();
            }

            private delegate void download_progress_event_function(long percent);

            public override Tuple<List<string>, int> GetListOfEmailUidsSpecific(string search_query, EmailSortOrder sort_order, int page_number, int emails_per_page, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct)
            {
                report_progress_func(0, L.Get("SRC_14"));// "Checking credentials");
                lock (mutex_using_cached_graph_client)
                {
                    report_progress_func(0, L.Get("SRC_16")); // "Requesting list of emails");

                    try
                    {
                        // Pages are 1-based; page_number 1 is the first page.
                        if (page_number <= 0) throw new Exception(L.Get("SRC_17"));// "Bad 'page_number' value");
                        // Accepted range is 1 to 1000 emails per page.
                        if (emails_per_page <= 0 || emails_per_page > 1000) throw new Exception(L.Get("SRC_18"));// "Bad 'emails_per_page' value (should be between 1 and 100)");

                        GraphServiceClient cached_client = GetOffice365ApiGraphServiceClient();
                        List<string> uids = new List<string>();

                        List<Option> options = new List<Option>();
                        options.Add(new QueryOption("select", "id,sentDateTime"));
                        // One page of emails_per_page; Graph takes each option once, and gives the
                        // total only when asked for it.
                        options.Add(new QueryOption("top", emails_per_page.ToString()));
                        options.Add(new QueryOption("count", "true"));

                        // Sorting is applied only without a search query. With a search query the
                        // server's own order is kept.
                        if (string.IsNullOrWhiteSpace(search_query))
                        {
                            switch (sort_order)
                            {
                                case EmailSortOrder.by_date_ascending:
                                    options.Add(new QueryOption("orderBy", "sentDateTime asc"));
                                    break;
                                case EmailSortOrder.by_date_descending:
                                    options.Add(new QueryOption("orderBy", "sentDateTime desc"));
                                    break;
                                case EmailSortOrder.by_sender_address_ascending:
                                    options.Add(new QueryOption("orderBy", "from/emailAddress/address asc"));
                                    break;
                                case EmailSortOrder.by_sender_address_descending:
                                    options.Add(new QueryOption("orderBy", "from/emailAddress/address desc"));
                                    break;
                            }
                        }

                        Task<IMailFolderMessagesCollectionPage> task;


                        IMailFolderRequestBuilder request_builder_to_use;
                        // Both the folder name and the folder id must be set to use a custom
                        // folder. If either is empty, the Inbox is used.
                        if (string.IsNullOrEmpty(this.inbox_folder_display_name) || string.IsNullOrEmpty(this.inbox_folder_entity_id))
                        {
                            request_builder_to_use = cached_client.Me.MailFolders.Inbox;
                        }
                        else
                        {
                            // We check whether the folder is really an inbox folder
                            try
                            {
                                // Fetching the folder confirms it still exists. Any failure falls
                                // back to the Inbox rather than failing the listing.
                                Task<MailFolder> folder_task = cached_client.Me.MailFolders[inbox_folder_entity_id].Request().GetAsync();
                                folder_task.Wait();
                                request_builder_to_use = cached_client.Me.MailFolders[inbox_folder_entity_id];
                            }
                            catch
                            {
                                // Tipically, this occurs when the selected folder was removed
                                request_builder_to_use = cached_client.Me.MailFolders.Inbox;
                            }
                        }

                        // -1 means the total is unknown. It is returned as the total count when
                        // the server sends no @odata.count.
                        long odata_count_value = -1;
                        long count_for_downloaded_uids = 0;
                        if (!string.IsNullOrWhiteSpace(search_query))
                        {
                            options.Add(new QueryOption("$search", search_query));
                            List<string> all_email_uids = new List<string>();

                            task = request_builder_to_use.Messages.Request(options).GetAsync();
                            task.Wait();

                            foreach (Message m in task.Result)
                            {
                                all_email_uids.Add(m.Id);
                            }

                            report_progress_func(50, L.Get("SRC_16")); // "Requesting list of emails");

                            // If cancelled during a search, an empty uid list is returned, because
                            // paging is applied only after all results are gathered.
                            if (is_task_cancelled_funct()) return new Tuple<List<string>, int>(uids, (int)odata_count_value);

                            while (task.Result.NextPageRequest != null)
                            {
                                task = task.Result.NextPageRequest.GetAsync();
                                task.Wait();
                                if (is_task_cancelled_funct()) return new Tuple<List<string>, int>(uids, (int)odata_count_value);

                                foreach (Message m in task.Result)
                                {
                                    all_email_uids.Add(m.Id);
                                }
                                report_progress_func(50, L.Get("SRC_16") + " " + all_email_uids.Count.ToString() + L.Get("SRC_19"));// "Requesting list of emails (" + all_email_uids.Count.ToString() + " found)");
                            }

                            // The search path fetches every match and then pages locally. Example:
                            // page 3 with 20 per page starts at index 40 and takes up to items 40
                            // to 59.
                            int offset_index_in_email_array = (page_number - 1) * emails_per_page;

                            while (uids.Count < emails_per_page && offset_index_in_email_array < all_email_uids.Count)
                            {
                                uids.Add(all_email_uids[offset_index_in_email_array]);
                                offset_index_in_email_array++;
                            }

                            // For a search, the total is the number of ids actually gathered, not
                            // a server count.
                            odata_count_value = all_email_uids.Count;
                        }
                        else
                        {
                            options.Add(new QueryOption("skip", ((page_number - 1) * emails_per_page).ToString()));
                            task = request_builder_to_use.Messages.Request(options).GetAsync();
                            task.Wait();

                            // @odata.count may arrive as a long or in another form, so it is
                            // parsed from its text. A failed parse leaves the value at 0, which
                            // turns off percent-based progress.
                            if (task.Result.AdditionalData.ContainsKey("@odata.count"))
                            {
                                if (task.Result.AdditionalData["@odata.count"] is long)
                                {
                                    odata_count_value = (long)task.Result.AdditionalData["@odata.count"];
                                }
                                else
                                {
                                    long.TryParse(task.Result.AdditionalData["@odata.count"].ToString(), out odata_count_value);
                                }
                            }

                            foreach (Message m in task.Result)
                            {
                                uids.Add(m.Id);
                            }

                            count_for_downloaded_uids = count_for_downloaded_uids + uids.Count;
                            // Progress is a percentage only when a positive total is known;
                            // otherwise a fixed 50 is reported.
                            if (odata_count_value > 0)
                            {
                                report_progress_func((int)(count_for_downloaded_uids * 100 / odata_count_value), L.Get("SRC_16") + (count_for_downloaded_uids * 100 / emails_per_page).ToString("0.0") + L.Get("SRC_20")); // "Requesting email list (" + (count_for_downloaded_uids * 100 / emails_per_page).ToString("0.0") + " found)");
                            }
                            else
                            {
                                report_progress_func(50, L.Get("SRC_16")); // "Requesting list of emails ...");

                            }

                            if (is_task_cancelled_funct())  return new Tuple<List<string>, int>(uids, (int)odata_count_value);
                            // Further server pages are read only until the page is full, and the
                            // check inside the loop stops uids from growing past emails_per_page.
                            while (count_for_downloaded_uids < emails_per_page && task.Result.NextPageRequest != null)
                            {
                                task = task.Result.NextPageRequest.GetAsync();
                                task.Wait();
                                if (is_task_cancelled_funct()) return new Tuple<List<string>, int>(uids, (int)odata_count_value);
                                foreach (Message m in task.Result)
                                {
                                    if (uids.Count < emails_per_page)
                                    {
                                        uids.Add(m.Id);
                                    }
                                }
                                count_for_downloaded_uids = count_for_downloaded_uids + uids.Count;


                                if (odata_count_value > 0)
                                {
                                    report_progress_func((int)(count_for_downloaded_uids * 100 / odata_count_value), L.Get("SRC_16") + (count_for_downloaded_uids * 100 / emails_per_page).ToString("0.0") + L.Get("SRC_20")); // "Requesting email list (" + (count_for_downloaded_uids * 100 / emails_per_page).ToString("0.0") + " found)");
                                }
                                else
                                {
                                    report_progress_func(50, L.Get("SRC_16")); // "Requesting list of emails ...");
                                }
                            }
                        }

                        // The int cast assumes the total fits in an int.
                        return new Tuple<List<string>, int>(uids, (int)odata_count_value);
                    }
                    catch (Exception err)
                    {
                        throw get_exception_message_info(err);
                    }
                }

            }

            /// <summary>
            /// One request is made per uid, in order. On cancellation the emails gathered so far
            /// are returned, not an error.
            /// </summary>
            public override List<BriefEmail> GetListOfBriefEmailsSpecific(List<string> uids, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct)
            {
                lock (mutex_using_cached_graph_client)
                {
                    try
                    {
                        List<BriefEmail> output_list_of_brief_emails = new List<BriefEmail>();
                        GraphServiceClient cached_client = GetOffice365ApiGraphServiceClient();

                        int count = 1;
                        int total = uids.Count;
                        foreach (string uid in uids)
                        {
                            if (is_task_cancelled_funct())
                                return output_list_of_brief_emails;

                            // Example: email 3 of 12 reports 25 percent. An empty uid list never
                            // enters the loop, so total is never divided by zero.
                            report_progress_func(count * 100 / total, L.Get("SRC_21") + count.ToString() + L.Get("SRC_22") + total.ToString() + L.Get("SRC_23"));// "Obtaining information for email " + count.ToString() + " of " + total.ToString());

                            Task<Message> task = cached_client.Me.Messages[uid].Request().GetAsync();
                            task.Wait();

                            DateTime sent_date_time = DateTime.MinValue;
                            // A message with no sent date gets DateTime.MinValue. Otherwise the
                            // time is converted to the local time zone.
                            if (task.Result.SentDateTime.HasValue) sent_date_time = task.Result.SentDateTime.Value.LocalDateTime;

                            string to_string = "";

                            foreach (Recipient to in task.Result.ToRecipients)
                            {
                                // Every recipient is followed by the separator, including the last
                                // one.
                                to_string = to_string + get_recipient_address_string(to) + L.Get("SRC_24"); // ", ";
                            }

                            string from_string = get_recipient_address_string(task.Result.From);

                            output_list_of_brief_emails.Add(new BriefEmail()
                            {
                                uid = uid,
                                subject = task.Result.Subject,
                                from = from_string,
                                to = to_string,
                                sent_date_time = sent_date_time,
                                email_source_id = id,
                            });
                            count++;
                        }
                        return output_list_of_brief_emails;
                    }
                    catch (Exception err)
                    {
                        throw get_exception_message_info(err);
                    }
                }
            }

            private string get_recipient_address_string(Recipient recipient)
            {
                // A display name that is blank or equal to the address yields the bare address.
                // Otherwise the result has the form "Name" <address>.
                if (string.IsNullOrWhiteSpace(recipient.EmailAddress.Name) || recipient.EmailAddress.Name.Equals(recipient.EmailAddress.Address))
                {
                    return recipient.EmailAddress.Address;
                }
                else
                {
                    return "\"" + recipient.EmailAddress.Name + "\" <" + recipient.EmailAddress.Address + ">";
                }
            }

            public override int GetPageNumberForEmailSpecific(string search_query, EmailSortOrder sort_order, string email_uid)
            {
                // Always page 1, whatever the query, order or uid.
                return 1;
            }

            public override SourceFeatureSet GetSupportedFeatures()
            {
                return new SourceFeatureSet()
                {
                    searching = true,
                    sorting = true,
                    listing = true,
                    deleting = true
                };
            }

            /// <summary>
            /// The client is obtained outside the lock; only the delete request itself is
            /// serialized.
            /// </summary>
            public override void DeleteEmail(string email_uid)
            {
                try
                {
                    GraphServiceClient cached_client = GetOffice365ApiGraphServiceClient();
                    lock (mutex_using_cached_graph_client)
                    {
                        cached_client.Me.Messages[email_uid].Request().DeleteAsync().Wait();
                    }
                }
                catch (Exception err)
                {
                    throw get_exception_message_info(err);
                }
            }


            public override void MoveEmailTo(Email email_being_moved, string label_or_folder_name)
            {
                string folder_name = label_or_folder_name;

                try
                {
                    if (folder_name.Trim().Length == 0) throw new Exception(L.Get("SRC_34")); //"Folder name can not be empty, MoveEmailTo");

                    GraphServiceClient cached_client = GetOffice365ApiGraphServiceClient();

                    lock (mutex_using_cached_graph_client)
                    {
                        // The cached folder is reused only when the requested name matches
                        // exactly, case-sensitively. The lookup below ignores case, so a name
                        // differing only in case triggers a new folder listing.
                        if (destination_folder_name_and_id_when_moving_emails == null ||
                            !destination_folder_name_and_id_when_moving_emails.Item1.Equals(folder_name))
                        {
                            // Takes the first folder whose display name matches ignoring case.
                            // GetFolders takes the same mutex, which is allowed here because locks
                            // in C# are re-entrant on the same thread.
                            Office365FolderInfo folder_in_destination =
                                this.GetFolders().FirstOrDefault(folder => folder.display_name.Equals(folder_name, StringComparison.OrdinalIgnoreCase));
                            if (folder_in_destination != null)
                            {
                                destination_folder_name_and_id_when_moving_emails = new Tuple<string, string>(folder_name, folder_in_destination.entity_id);
                            }
                            else
                            {
                                throw new Exception(L.Get("SRC_29") + folder_name + L.Get("SRC_30")); // "Folder " + folder_name + " not found in this  Office 365 account" + " while MoveEmailTo");
                            }
                        }

                        // The message to move is identified by the email's uid field, not by a
                        // uid argument.
                        cached_client.Me.Messages[email_being_moved.fields.GetValue(Email.UID_FIELD)].Move(destination_folder_name_and_id_when_moving_emails.Item2).Request().PostAsync().Wait();
                    }
                }
                catch (Exception err)
                {
                    throw get_exception_message_info(err);
                }
            }

            /// <summary>
            /// Returns false if the token is not valid
            /// </summary>
            /// <param name="delta_token"></param>
            /// <returns></returns>
            private bool query_delta_verify_if_token_is_valid_and_returns_it_not_requesting_delta(string delta_token)
            {

                GraphServiceClient cached_client = GetOffice365ApiGraphServiceClient();
                List<Option> options = new List<Option>();
                options.Add(new QueryOption("$deltaToken", delta_token));

                Task<IMessageDeltaCollectionPage> task;

                if (string.IsNullOrEmpty(this.inbox_folder_display_name) || string.IsNullOrEmpty(this.inbox_folder_entity_id))
                {
                    task = cached_client.Me.MailFolders.Inbox.Messages.Delta().Request(options).GetAsync();
                }
                else
                {
                    // We check whether the folder is really an inbox folder
                    try
                    {
                        // Same folder existence check and Inbox fallback as in the listing, so the
                        // token is checked against the same folder it was issued for.
                        Task<MailFolder> folder_task = cached_client.Me.MailFolders[inbox_folder_entity_id].Request().GetAsync();
                        folder_task.Wait();
                        task = cached_client.Me.MailFolders[inbox_folder_entity_id].Messages.Delta().Request(options).GetAsync();
                    }
                    catch
                    {
                        // Tipically, this occurs when the selected folder was removed
                        task = cached_client.Me.MailFolders.Inbox.Messages.Delta().Request(options).GetAsync();
                    }
                }


                try
                {
                    task.Wait();
                }
                catch (ServiceException serv_exc)
                {


                    // A direct ServiceException is treated as an invalid token only for 400. Any
                    // other status is rethrown.
                    if (serv_exc != null && serv_exc.StatusCode == HttpStatusCode.BadRequest)
                    {
                        return false;
                    }
                    else
                    {
                        throw;
                    }
                }
                catch (AggregateException aggr_exc)
                {
                    // When wrapped by Task.Wait, a 400, a 401, or a response body naming
                    // InvalidDeltaTokenParameter all count as an invalid token, so the caller
                    // requests a new one.
                    if (aggr_exc.InnerException != null && aggr_exc.InnerException is ServiceException && (aggr_exc.InnerException as ServiceException).StatusCode == HttpStatusCode.BadRequest) return false;
                    if (aggr_exc.InnerException != null && aggr_exc.InnerException is ServiceException && (aggr_exc.InnerException as ServiceException).StatusCode == HttpStatusCode.Unauthorized) return false;
                    if (aggr_exc.InnerException != null && aggr_exc.InnerException is ServiceException && (aggr_exc.InnerException as ServiceException).RawResponseBody != null && (aggr_exc.InnerException as ServiceException).RawResponseBody.Contains("InvalidDeltaTokenParameter")) return false;

                    throw;
                }
                catch (Exception)
                {
                    throw;
                }

                return true;
            }

            /// <summary>
            /// Walks all delta pages of the chosen folder to reach the end and returns the
            /// $deltaToken from the final delta link. Messages seen along the way are counted but
            /// not kept, so no existing email is treated as new.
            /// </summary>
            private string request_a_delta_link(download_progress_event_function event_handler = null)
            {
                GraphServiceClient cached_client = GetOffice365ApiGraphServiceClient();

                IMailFolderRequestBuilder messages_collection_request_builder_to_use;
                if (string.IsNullOrEmpty(this.inbox_folder_display_name) || string.IsNullOrEmpty(this.inbox_folder_entity_id))
                {
                    messages_collection_request_builder_to_use = cached_client.Me.MailFolders.Inbox;
                }
                else
                {
                    // We check whether the folder is really an inbox folder
                    try
                    {
                        Task<MailFolder> folder_task = cached_client.Me.MailFolders[inbox_folder_entity_id].Request().GetAsync();
                        folder_task.Wait();
                        messages_collection_request_builder_to_use = cached_client.Me.MailFolders[inbox_folder_entity_id];
                    }
                    catch
                    {
                        // Tipically, this occurs when the selected folder was removed
                        messages_collection_request_builder_to_use = cached_client.Me.MailFolders.Inbox;
                    }
                }

                long number_of_messages_in_folder = -1;
                long number_of_downloaded_messages = 0;

                // The extra count request runs only when a progress handler is given. The handler
                // is then needed for percent reporting below.
                if (event_handler != null)
                {
                    IMailFolderMessagesCollectionPage task_1_result;

                    List<Option> options_1 = new List<Option>();
                    options_1.Add(new QueryOption("top", "1"));
                    options_1.Add(new QueryOption("select", "subject"));
                    // The Prefer odata.track-changes header asks Graph for change tracking on this
                    // request.
                    options_1.Add(new HeaderOption("Prefer", "odata.track-changes"));
                    Task<IMailFolderMessagesCollectionPage> task1 = messages_collection_request_builder_to_use.Messages.Request(options_1).GetAsync();
                    task1.Wait();
                    task_1_result = task1.Result;
                    if (task_1_result.AdditionalData.ContainsKey("@odata.count"))
                    {
                        if (task_1_result.AdditionalData["@odata.count"] is long)
                        {
                            number_of_messages_in_folder = (long)task_1_result.AdditionalData["@odata.count"];
                        }
                        else
                        {
                            long.TryParse(task_1_result.AdditionalData["@odata.count"].ToString(), out number_of_messages_in_folder);
                        }
                    }
                }

                List<Option> options = new List<Option>();
                options.Add(new QueryOption("select", "subject"));
                options.Add(new HeaderOption("Prefer", "odata.track-changes"));
                Task<IMessageDeltaCollectionPage> task = messages_collection_request_builder_to_use.Messages.Delta().Request(options).GetAsync();

                task.Wait();


                // We process the first page

                IMessageDeltaCollectionPage page = task.Result;
                number_of_downloaded_messages = number_of_downloaded_messages + page.Count;

                while (page.NextPageRequest != null)
                {
                    // Example: 250 of 1000 messages read reports 25 percent. Without a positive
                    // count no progress is reported.
                    if (number_of_messages_in_folder > 0)
                    {
                        event_handler((long)(number_of_downloaded_messages * 100 / number_of_messages_in_folder));
                    }

                    // We move to the next page
                    page.NextPageRequest.QueryOptions.Add(new QueryOption("select", "subject"));
                    page.NextPageRequest.Headers.Add(new HeaderOption("Prefer", "odata.track-changes"));

                    Task<IMessageDeltaCollectionPage> page_next_task;
                    bool is_waiting_for_retrying_again;
                    do
                    {
                        // A new request each time: a failed task stays failed.
                        page_next_task = page.NextPageRequest.GetAsync();
                        try
                        {
                            is_waiting_for_retrying_again = false;
                            page_next_task.Wait();
                        }
                        catch (AggregateException exc)
                        {
                            // Only HTTP 429 (too many requests) is considered for waiting. Any
                            // other failure propagates.
                            is_waiting_for_retrying_again = (exc.InnerException != null && exc.InnerException is ServiceException && (exc.InnerException as ServiceException).StatusCode == (HttpStatusCode)429);
                            if (!is_waiting_for_retrying_again) throw;
                        }
                        catch (ServiceException exc)
                        {
                            is_waiting_for_retrying_again = (exc.StatusCode == (HttpStatusCode)429);
                            if (!is_waiting_for_retrying_again)
                                throw;
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                        if (is_waiting_for_retrying_again)
                        {
                            System.Threading.Thread.Sleep(500);
                        }
                    } while (is_waiting_for_retrying_again);

                    page = page_next_task.Result;
                    number_of_downloaded_messages = number_of_downloaded_messages + page.Count;
                }

                object delta_link;
                // Only the last delta page carries @odata.deltaLink. Its absence means the sync
                // cannot be resumed, so it is an error.
                if (!page.AdditionalData.TryGetValue("@odata.deltaLink", out delta_link))
                {
                    throw new Exception(L.Get("C_-1"));
                }

                Uri delta_link_uri = new Uri(delta_link.ToString());
                // Only the $deltaToken query value is kept, not the whole link. The delta request
                // is rebuilt from it later with the same folder rules.
                string delta_token = HttpUtility.ParseQueryString(delta_link_uri.Query).Get("$deltaToken");
                if (delta_token == null) throw new Exception(L.Get("C_18")); //"Couldn't figure out a valid delta link. 'delta_token' not returned");
                return delta_token;
            }

            /// <summary>
            /// For Graph service errors, the new exception's message is just the HTTP status code
            /// name. Other wrapped errors are unwrapped by one level.
            /// </summary>
            private Exception get_exception_message_info(Exception err)
            {
                if (err.InnerException != null && err.InnerException is ServiceException)
                {
                    return new Exception((err.InnerException as ServiceException).StatusCode.ToString());
                }
                else
                {
                    if (err.InnerException != null) return err.InnerException;
                    return err;
                }
            }

            private GraphServiceClient GetOffice365ApiGraphServiceClient()
            {
                // A cached client is returned as is, without checking whether its token has
                // expired.
                if (cached_graph_client != null) return cached_graph_client;
                OAuthStoreElement oauth_data = GetOffice365ApiAuthorizationInfo();

                if (oauth_data == null) return null;

                // After a renewal, the credentials are read again, because the object read before
                // the renewal still holds the old token.
                if (OAuthHandler.IsAccessTokenExpired(name, OAuthServiceType.MicrosoftGraph))
                {
                    OAuthHandler.RenewAccessToken(name, OAuthServiceType.MicrosoftGraph);

                    // We need to get the new token
                    oauth_data = GetOffice365ApiAuthorizationInfo();
                    if (oauth_data == null) return null;
                }

                // The handler captures this oauth_data, so every request made by this client sends
                // the same bearer token.
                DelegateAuthenticationProvider authenticationProvider = new DelegateAuthenticationProvider(async (requestMessage) =>
                {
                    requestMessage.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", oauth_data.access_token);
                });

                return new GraphServiceClient(System.Configuration.ConfigurationManager.AppSettings["GraphApiBaseUri"] ?? "https://graph.microsoft.com/v1.0", authenticationProvider);
            }

            public OAuthState GetOffice365ApiAuthorizationState()
            {
                OAuthStoreElement office365_info = GetOffice365ApiAuthorizationInfo();
                if (office365_info == null)
                {
                    cached_graph_client = null;
                    return OAuthState.not_authorized;
                }
                GraphServiceClient cached_client = GetOffice365ApiGraphServiceClient();

                // When the token was issued less than 4 seconds ago, the test call waits 4 seconds
                // before making its request.
                if (DateTime.UtcNow - office365_info.access_token_issue_time < TimeSpan.FromSeconds(4))
                {
                    System.Threading.Thread.Sleep(4000);
                }


                try
                {
                    // Listing folders serves as the authorization probe. Any failure counts as not
                    // authorized and drops the cached client.
                    var task = cached_client.Me.MailFolders.Request().GetAsync();
                    task.Wait();
                    return OAuthState.authorized;
                }
                catch
                {
                    cached_graph_client = null;
                    return OAuthState.not_authorized;
                }
            }

            private OAuthStoreElement GetOffice365ApiAuthorizationInfo()
            {
                try
                {
                    // Credentials match only on an exact, case-sensitive address equal to the name
                    // and the Microsoft Graph service type. Any exception while searching is
                    // treated as "no credentials".
                    if (ItemsStore.oauth_credentials.FirstOrDefault(credential => credential.email_address != null && credential.email_address.Equals(name) && credential.service_type == OAuthServiceType.MicrosoftGraph) != null)
                    {
                        return ItemsStore.oauth_credentials.FirstOrDefault(credential => credential.email_address != null && credential.email_address.Equals(name) && credential.service_type == OAuthServiceType.MicrosoftGraph);
                    }
                    return null;
                }
                catch
                {
                    return null;
                }
            }

            /// <summary>
            /// Returns null if it is not authorized.
            /// </summary>
            /// <returns></returns>
            public List<Office365FolderInfo> GetFolders()
            {
                // All folder pages are followed, so the list includes every folder the first page
                // links on to.
                lock (mutex_using_cached_graph_client)
                {
                    GraphServiceClient cached_client = null;
                    try
                    {
                        cached_client = GetOffice365ApiGraphServiceClient();
                        List<Office365FolderInfo> folder_info_list = new List<Office365FolderInfo>();

                        // Iterates over the pagination
                        Task<IUserMailFoldersCollectionPage> task = cached_client.Me.MailFolders.Request().GetAsync();
                        task.Wait();

                        IUserMailFoldersCollectionPage page = task.Result;
                        foreach (MailFolder folder in page)
                        {
                            folder_info_list.Add(new Office365FolderInfo() { entity_id = folder.Id, display_name = folder.DisplayName, });
                        }

                        while (page.NextPageRequest != null)
                        {
                            task = page.NextPageRequest.GetAsync();
                            task.Wait();
                            page = task.Result;
                            foreach (var folder in page)
                            {
                                folder_info_list.Add(new Office365FolderInfo() { entity_id = folder.Id, display_name = folder.DisplayName, });
                            }
                        }


                        return folder_info_list;
                    }
                    catch
                    {
                        if (cached_client != null) cached_client = null;
                        throw;
                    }
                }
            }

            /// <summary>
            /// Progress callback for the case where the persisted token was rejected.
            /// </summary>
            private void event_handler_case_1(long percent)
            {
                SetStatus(L.Get("SRC_36") + percent.ToString("0.0") + L.Get("SRC_20")); // "Waiting for source verification sync request" + percent.ToString("0.0") );
            }

            /// <summary>
            /// Progress callback for the case where no usable persisted token existed.
            /// </summary>
            private void event_handler_case_2(long percent)
            {
                SetStatus(L.Get("SRC_36") + percent.ToString("0.0") + L.Get("SRC_20")); // "Waiting for source verification sync request" + percent.ToString("0.0"));
            }
        }
    }
