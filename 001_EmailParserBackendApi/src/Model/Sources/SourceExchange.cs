/*
 * Connects one configured Exchange mailbox folder to the email pipeline through Exchange Web
 * Services: it keeps a sync state, enqueues the uids of newly created messages, and fetches,
 * lists, deletes and moves messages on request. Every server call goes through GetExchangeService,
 * which builds and caches one ExchangeService after probing the server version, and most calls
 * then go through GetOrCreateFolder, which resolves and caches the watched folder.
 * CheckForNewEmailsAndUpdateStatusIfRequiredSpecific runs in two modes. While the sync state is
 * null it does a full catch-up sync plus crash recovery; afterwards it does incremental syncs that
 * skip duplicates by uid and by Internet message id. Most public operations drop the cached
 * service when they fail, so the next call reconnects with the current settings.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Exchange.WebServices.Data;
using System.Text.RegularExpressions;
using MailBee.Mime;
using MailBee.Pop3Mail;
using EmailParserBackendApi.InternalServices;
using System.Runtime.Serialization;
using System.IO;
using Newtonsoft.Json;
using System.Xml.Serialization;
using MailBee.Security;
using MailBee;

namespace EmailParserBackendApi.Model.Sources
{
    using Item = Microsoft.Exchange.WebServices.Data.Item;

    [Serializable]
    [DataContract]
    public class SourceExchange : Source
    {
        /// <summary>
        /// Parsed with Uri in GetExchangeService, so a malformed value makes every connection
        /// attempt throw.
        /// </summary>
        [DataMember]
        public string exchange_web_service_url { get; set; } = "";
        
        [DataMember]
        public string user_name { get; set; } = "";
        
        [DataMember]
        public string password { get; set; } = "";
        
        /// <summary>
        /// Empty or Source.INBOX_NAME selects the well-known Inbox; a value starting with
        /// Source.COMMON_RULES_PREFIX is looked up under the public folders root; anything else
        /// must match a direct child of the message folder root exactly.
        /// </summary>
        [DataMember]
        public string inbox_folder { get; set; } = "";

        /// <summary>
        /// Read only when access_a_shared_mailbox is true, as the mailbox owner of every well-known
        /// FolderId built here.
        /// </summary>
        [DataMember]
        public string shared_mailbox_email_address { get; set; } = "";

        /// <summary>
        /// Counts incremental check cycles since the last real check; reset to 0 each time a check
        /// proceeds.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        private int skip_counter = 0;

        /// <summary>
        /// How many cycles to wait between real checks while the status says "Waiting"; recomputed
        /// after each real check from the number of Exchange sources, and 0 disables skipping.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        private int skip_checking_email_every_n_cycles = 1;

        /// <summary>
        /// Uids already enqueued by crash recovery; the incremental sync skips any create event
        /// whose uid is in here, so a message is not queued twice.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        private List<string> email_uids_processed_due_to_a_disconnection_recovery = new List<string>();

        /// <summary>
        /// Each entry is (time seen, Internet message id, uid); entries older than five minutes are
        /// pruned at the start of each check cycle.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        private List<Tuple<DateTime, string, string>> recently_processed_emails_header_id = new List<Tuple<DateTime, string, string>>();
        public SourceExchange() : base()
        {
        }

        [DataMember]
        public bool use_default_credentials { get; set; }
        
        [DataMember]
        public bool access_a_shared_mailbox { get; set; }
        
        /// <summary>
        /// Opaque EWS sync cursor. Null means the next check must do the full catch-up branch, and
        /// any failure in a check resets it to null.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        private string exchange_server_last_sync_state { get; set; }

        /// <summary>
        /// Reused by every server call until an operation fails and clears it; GetExchangeService
        /// rebuilds it on demand.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        private ExchangeService cached_exchange_service { get; set; }

        /// <summary>
        /// Pairs the folder setting it was resolved for with the bound folder, so a change to
        /// inbox_folder misses the cache even without an explicit reset.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        private Tuple<string, Folder> cached_exchange_folder { get; set; }
        
        /// <summary>
        /// Filled once by GetExchangeServiceItemId while empty; cleared at each full sync so a
        /// changed setting repopulates it.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        private List<Folder> search_in_these_folders { get; set; }
        
        #region Methods that are Overriden by each child class

        /// <summary>
        /// Called once per polling cycle. Errors anywhere below land in the outer catch, which
        /// records the error, bumps the failure counter and drops both the sync state and the
        /// cached service, so the next cycle starts again with a full sync.
        /// </summary>
        protected override void CheckForNewEmailsAndUpdateStatusIfRequiredSpecific()
        {
            try
            {
                // WaitOne(0) only tests the shared exit signal without blocking; a set signal ends
                // the cycle before any server traffic.
                if (ExitProcessFlag.exit_process_flag.WaitOne(0))
                {
                    return;
                }
                try
                {
                    var now = DateTime.Now;
                    var max_time_pass = TimeSpan.FromMinutes(5); // If a record is more than 5 minutes old (the last 5 minutes), then the program will ignore it.
                    // Example: an entry recorded at 10:00 is kept at 10:04 and dropped at 10:05,
                    // after which a message with the same header id would be enqueued again.
                    recently_processed_emails_header_id = recently_processed_emails_header_id.Where(t => now - t.Item1 < max_time_pass).ToList();
                } catch
                {
                    // No data available
                }

                // Full catch-up mode: it runs on the first cycle and after any failure.
                if (exchange_server_last_sync_state == null)
                {
                    SetStatus("Checking emails in the given date range");

                    var ex_service = GetExchangeService(); // Creates the object to connect to exchange server

                    cached_exchange_folder = null; // This is necessary in case the user changes the inbox because the cached value must be discarded.

                    if (search_in_these_folders != null) // We need to clear this cache, just in case the user has changed the inbox or any other setting (false positives are possible without this cleanup)
                    {
                        search_in_these_folders.Clear();
                    }

                    // Resolved after both caches are cleared, so it always binds fresh from the
                    // server here.
                    var folder = GetOrCreateFolder(ex_service); 

                    SetStatus("Checking emails in the given date range.");
                    // First we'll attempt to use the exchange_server_last_sync_state returned by the last call, if it works, we can just start where we left off previously.
                    ChangeCollection<ItemChange> exchange_feed_query_results; // this object will temporarily contain the data that was pulled down by the Exchange sync query.

                    EmailSourcesStateKeeper.EmailSourceState last_state = null;
                    try
                    {
                        // A previously persisted cursor is tried first. The probe with page size 1
                        // only checks that the server still accepts it; if it throws, the catch
                        // leaves the state null and the loop below syncs from the start of the
                        // folder.
                        last_state = EmailSourcesStateKeeper.GetLastSavedEmailSourceState(this);
                        if (last_state != null)
                        {
                            if (!string.IsNullOrEmpty(last_state.sync_state_or_last_known_email))
                            {
                                ex_service.SyncFolderItems(folder.Id, new PropertySet(BasePropertySet.IdOnly), null, 1, SyncFolderItemsScope.NormalAndAssociatedItems, last_state.sync_state_or_last_known_email);
                                exchange_server_last_sync_state = last_state.sync_state_or_last_known_email;
                            }
                        }
                    } catch
                    {
                        // nothing, exchange_server_last_sync_state remains null
                        exchange_server_last_sync_state = null;
                    }
                    // Pages through the folder only to advance the cursor to "now". None of the
                    // returned items are enqueued here; messages that arrived while the program
                    // was down are handled by the recovery block below.
                    do
                    {
                        OutputHandler.SendMessage("[debug] : about to call SyncFolderItems", OutputHandler.MessageType.debug);
                        // this will eventually contain all the emails received by the box. But it's paged, this is why there's a do loop with an unlimited loop. initially the sync state is null or set to the last successful request from exchange
                        exchange_feed_query_results = ex_service.SyncFolderItems(folder.Id, new PropertySet(BasePropertySet.IdOnly), null, 512, SyncFolderItemsScope.NormalAndAssociatedItems, exchange_server_last_sync_state);
                        /*
                            NOTE: the pagesize has a max value of 512 (it seems to be 512, not 499 as the documentation claims) inclusive or else this exception gets thrown: "The length of the value exceeded the length that is specified in the MaxArrayLength property on the service or on the connection."
                            https://social.msdn.microsoft.com/Forums/exchange/en-US/6a29e4c8-c732-4b09-af3d-ec9c00dda66d/the-length-of-the-value-exceeded-the-length-that-is-specified-in-the-maxarraylength-property?forum=exchangesvrdevelopment
                            https://msdn.microsoft.com/en-us/library/office/dn915053(v=exchg.150).aspx#Anchor_0
                        */
                        exchange_server_last_sync_state = exchange_feed_query_results.SyncState;

                        // The exit check sits after the cursor assignment, so a stop in the middle
                        // of paging keeps the partial cursor in memory, but it is never reported.
                        if (ExitProcessFlag.exit_process_flag.WaitOne(0))
                        {
                            return;
                        }
                    } while (exchange_feed_query_results.Count > 0);

                    // The email list calls need "Authenticated" in the status.
                    SetStatus("SUCCESS: Authenticated. Execution completed.");


                    // This is used to recover emails when the application crashes or when the machine loses internet connection.
                    // I limited this functionality to 30 minutes
                    var last_saved_state = EmailSourcesStateKeeper.GetLastSavedEmailSourceState(this);
                    var current_time = DateTime.Now;
                    if (last_saved_state != null)
                    {
                        // Recovery only happens when the saved state is in the past and less than
                        // 30 minutes old; e.g. a state saved 12 minutes ago qualifies, one saved
                        // 45 minutes ago does not, and a future timestamp is ignored.
                        if (current_time > last_saved_state.time_stamp)
                        {
                            if (current_time - last_saved_state.time_stamp < TimeSpan.FromMinutes(30))
                            {
                                // A fresh list per full sync, so uids recovered in an earlier run
                                // stop blocking the incremental sync.
                                email_uids_processed_due_to_a_disconnection_recovery = new List<string>();
                                if (last_saved_state.email_queue != null)
                                {
                                    if (last_saved_state.email_queue.Count > 0)
                                    {
                                        OutputHandler.SendMessage("[debug] Recovering " + last_saved_state.email_queue.Count.ToString() + " email uids from queue.", OutputHandler.MessageType.debug);
                                        email_uids_processed_due_to_a_disconnection_recovery.AddRange(last_saved_state.email_queue);
                                    }
                                }
                                // Messages created since the saved cursor are fetched from the
                                // server and filtered against the processed-emails database. This
                                // only runs when the saved queue is non-null, and
                                // GetEmailUidsSince returns an empty list on failure.
                                if (last_saved_state.sync_state_or_last_known_email != null)
                                {
                                    if (last_saved_state.email_queue != null)
                                    {
                                        var emails_since_last_execution = GetEmailUidsSince(last_saved_state.sync_state_or_last_known_email);
                                        OutputHandler.SendMessage("[debug] Recovering " + emails_since_last_execution.Count.ToString() + " email uids from the last " + (current_time - last_saved_state.time_stamp).TotalMinutes.ToString() + " minutes since last successful execution.", OutputHandler.MessageType.debug);
                                        email_uids_processed_due_to_a_disconnection_recovery.AddRange(emails_since_last_execution.Where(IsEmailNotProcessed)); // extract unprocessed emails
                                    }
                                }
                                EnqueueEmails(email_uids_processed_due_to_a_disconnection_recovery.Distinct().ToList(), true); // this only enqueues emails that were not already enqueued
                            }
                        }
                    }
                    // end of crash recovery :

                    EmailSourcesStateKeeper.Report(this, exchange_server_last_sync_state);
                } else
                {
                    // exchange_server_last_sync_state is not null, we don't have to re-pull a big amount of emails
                    try
                    {
                        // Throttling: with 6 Exchange sources the interval is 6 / 2 = 3, so after
                        // a reset the calls with counter 1 and 2 return early and counter 3 runs a
                        // real check. With 1 source the interval is 1 / 2 = 0 and the guard below
                        // disables skipping.
                        skip_counter++;

                        // Skipping applies only while the status text contains "Waiting"; under
                        // any other status every cycle checks the server.
                        if (GetStatus().Contains("Waiting"))
                        {
                            if (skip_checking_email_every_n_cycles > 0)
                            {
                                if (skip_counter % skip_checking_email_every_n_cycles != 0)
                                {
                                    OutputHandler.SendMessage("[DEBUG] Skipping since skip_counter is " + skip_counter.ToString() + " and " + skip_checking_email_every_n_cycles.ToString() + " is not zero", OutputHandler.MessageType.debug);
                                    return;
                                }
                            }
                        }
                        skip_counter = 0;
                        skip_checking_email_every_n_cycles = ItemsStore.sources.Where(l => l is SourceExchange).Count() / 2;
                    } catch(Exception ex)
                    {
                        OutputHandler.SendMessage("Exception in CheckForNewEmailsAndUpdateStatusIfRequiredSpecific : " + ex.Message, OutputHandler.MessageType.debug);
                    }

                    // Normally both calls return cached objects, so an incremental cycle costs
                    // only the sync requests.
                    var ex_service = GetExchangeService(); // Creates the object to connect to exchange server

                    var folder = GetOrCreateFolder(ex_service);

                    List<String> inbox_message_uids = new List<string>();

                    // The cursor is advanced in a local variable and committed to the field only
                    // after the whole loop succeeds, so an exception mid-loop leaves the field
                    // untouched until the catch resets it.
                    string result_sync_state = exchange_server_last_sync_state; // this needs to be tracked because of the do - while loop

                    ChangeCollection<ItemChange> exchange_feed_query_results; // this object will temporarily contain the data that was pulled down by the Exchange sync query.
                    do
                    {
                        if (ExitProcessFlag.exit_process_flag.WaitOne(0))
                        {
                            return;
                        }

                        OutputHandler.SendMessage("[debug] : about to call SyncFolderItems", OutputHandler.MessageType.debug);
                        // this will eventually contain all the emails received by the box. But it's paged, this is why there's a do loop with an unlimited loop. initially the sync state is null or set to the last successful request from exchange
                        exchange_feed_query_results = ex_service.SyncFolderItems(folder.Id, new PropertySet(BasePropertySet.IdOnly, EmailMessageSchema.InternetMessageId), null, 100, SyncFolderItemsScope.NormalAndAssociatedItems, result_sync_state);
                        result_sync_state = exchange_feed_query_results.SyncState;

                        foreach (ItemChange change in exchange_feed_query_results)
                        {
                            var unique_id = change.ItemId.UniqueId;
                            // Only newly created email items count; updates, deletions, read-flag
                            // changes and non-email items are ignored.
                            if (change.Item is EmailMessage && change.ChangeType == ChangeType.Create)
                            {
                                if (change.Item is EmailMessage)
                                {
                                    // Skips uids already queued by the last crash recovery, which
                                    // would otherwise appear again as create events.
                                    if (email_uids_processed_due_to_a_disconnection_recovery.Exists(i => i.Equals(unique_id)))
                                    {
                                        OutputHandler.SendMessage("[debug] not adding " + unique_id + " to the queue to avoid duplication, it was already enqueued by the error recovery subsystem", OutputHandler.MessageType.debug);
                                        continue;
                                    }
                                }

                                try
                                {
                                    var header_id = (change.Item as EmailMessage).InternetMessageId;
                                    // The same message seen under a different uid within the last
                                    // five minutes is dropped. If reading the header id throws,
                                    // the empty catch lets the uid be enqueued without this check.
                                    if (recently_processed_emails_header_id.Exists(t => t.Item2.Equals(header_id)))
                                    {
                                        OutputHandler.SendMessage("[debug] not enqueuing email " + unique_id + " because we already processed this email very recently under a different uid", OutputHandler.MessageType.debug);
                                        continue;
                                    }
                                    // Recorded before the message is processed, so a second copy
                                    // in the same or a later page is already caught.
                                    recently_processed_emails_header_id.Add(new Tuple<DateTime, string, string>(DateTime.Now, header_id, unique_id));
                                } catch { }
                                
                                inbox_message_uids.Add(unique_id);
                            }
                        }

                    } while (exchange_feed_query_results.Count > 0);

                    if (inbox_message_uids.Count > 0)
                    {
                        OutputHandler.SendMessage("[debug] " + inbox_message_uids.Count.ToString() + " new items", OutputHandler.MessageType.debug);
                        // Enqueued as one batch after all pages are read; nothing is enqueued if
                        // the loop exited early on the exit signal.
                        EnqueueEmails(inbox_message_uids, true);
                        // Notify UI to update email list
                        OutputHandler.SendEvent(new Event() { ep_item_id = id, event_type = EventType.inbox_email_list_changed });
                    }

                    // Any cycle that reaches here counts as a success and clears the run of
                    // consecutive failures.
                    consecutive_check_for_new_email_errors.SetValue(0); // This indicated that the proccess is working again after a failure/set of failures

                    // Only a changed cursor is reported and stored; an idle mailbox that returns
                    // the same state causes no write.
                    if (!result_sync_state.Equals(exchange_server_last_sync_state))
                    {
                        EmailSourcesStateKeeper.Report(this, result_sync_state);
                        exchange_server_last_sync_state = result_sync_state;
                    }
                }
            } catch (Exception ex)
            {
                // The message is appended after "Error : ", so the status no longer contains
                // "Waiting" and the next cycle is not throttled.
                SetStatus("Error : " + ex.Message);
                consecutive_check_for_new_email_errors.Increment();

                exchange_server_last_sync_state = null; // to start over and fetch all the emails once again

                if (cached_exchange_service != null) // this is necessary in case the problem is related to password, connection, or other parameters.
                {
                    cached_exchange_service = null;
                }
            }
        }

        /// <summary>
        /// Fetches the full raw MIME of one message and parses it with MailBee. An item that is not
        /// an EmailMessage makes the cast yield null and the access throw; like any other failure
        /// this clears the cached service before rethrowing.
        /// </summary>
        protected override Email GetEmailFromUidSpecific(string uid)
        {
            try
            {
                var item = Item.Bind(GetExchangeService(), new ItemId(uid));
                item.Load(new PropertySet(ItemSchema.MimeContent));
                OutputHandler.SendMessage("[debug] exchange service has been reused, mime has already been loaded", OutputHandler.MessageType.debug);
                var mime = ((item) as EmailMessage).MimeContent;
                MailMessage email = new MailMessage();
                var result = email.LoadMessage(mime.Content);
                return new Email(email, uid, this);
            }
            catch
            {
                if (cached_exchange_service != null)
                {
                    cached_exchange_service = null;
                }
                throw;
            }
        }

        protected override void CheckThatWeHaveTheEssentialParametersSpecific()
        {
            // The name must begin with a letter or digit, followed only by letters, digits,
            // spaces, underscores, hyphens or dots; e.g. "inbox.main-2" passes and "_box" fails.
            if (name == null || !Regex.IsMatch(name, "^[A-Za-z0-9][A-Za-z0-9 _\\-\\.]*$"))
            {
                throw new Exception("Name cannot be empty and must not contain spaces. Only a-z, A-Z, 0-9, -, _, and . characters are allowed.");
            }
            if (exchange_web_service_url == null || String.IsNullOrWhiteSpace(exchange_web_service_url))
            {
                throw new Exception("Exchange web service url cannot be empty");
            }
            // Without default credentials a non-blank password is required; a blank user name is
            // allowed here because GetExchangeService falls back to the source name.
            if (!use_default_credentials && String.IsNullOrWhiteSpace(password))
            {
                throw new Exception("The use of default credentials is disabled, so a password is required.");
            }
            // Username can be white space when using NTLM authentication
        }

        protected override void OnFinishedProcessingABatchOfEmailsSpecific()
        {
            // Nothing to do here
        }

        protected override void OnFinishedProcessingAnEmailSpecific()
        {
            // nothing to do here
        }

        /// <summary>
        /// Returns the instance to its first-cycle state: a null cursor forces a full sync next
        /// time, and all deduplication lists and folder caches are emptied.
        /// </summary>
        protected override void DisposeSpecific()
        {
            exchange_server_last_sync_state = null;
            skip_checking_email_every_n_cycles = 0;
            email_uids_processed_due_to_a_disconnection_recovery = new List<string>();
            recently_processed_emails_header_id = new List<Tuple<DateTime, string, string>>();
            search_in_these_folders = new List<Folder>();
            cached_exchange_folder = null;
        }

        /// <summary>
        /// Copies only the persisted connection settings, and only from another SourceExchange;
        /// cursors, caches and deduplication lists stay as they are on this instance.
        /// </summary>
        protected override void TakeOtherEmailSourceSettingsSpecific(Source old_email_source)
        {
            if (GetType() != old_email_source.GetType())
            {
                return;
            }
            var source = old_email_source as SourceExchange;
            this.exchange_web_service_url = source.exchange_web_service_url;
            this.user_name = source.user_name;
            this.password = source.password;
            this.use_default_credentials = source.use_default_credentials;
            this.inbox_folder = source.inbox_folder;
            this.access_a_shared_mailbox = source.access_a_shared_mailbox;
            this.shared_mailbox_email_address = source.shared_mailbox_email_address;
        }

        /// <summary>
        /// DataContract deserialization does not run field initializers, so missing strings become
        /// empty and the non-serialized lists are recreated here before any check cycle uses them.
        /// </summary>
        protected override void OnDeserializedSpecific()
        {
            if (exchange_web_service_url == null)
            {
                exchange_web_service_url = "";
            }

            if (user_name == null)
            {
                user_name = "";
            }

            if (password == null)
            {
                password = "";
            }

            if (inbox_folder == null)
            {
                inbox_folder = "";
            }

            if (email_uids_processed_due_to_a_disconnection_recovery == null)
            {
                email_uids_processed_due_to_a_disconnection_recovery = new List<string>();
            }

            if (recently_processed_emails_header_id == null)
            {
                recently_processed_emails_header_id = new List<Tuple<DateTime, string, string>>();
            }
        }

        #endregion

        #region Methods and types needed for query the source

        /// <summary>
        /// Returns one page of message uids along with the total the search answers: the whole
        /// folder's count, or the number of matches when a search query narrows the page.
        /// </summary>
        public override Tuple<List<string>, int> GetListOfEmailUidsSpecific(string search_query, EmailSortOrder sort_order, int page_number, int emails_per_page, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct)
        {
            // Example: page_number 3 with 25 per page gives an ItemView offset of (3 - 1) * 25 =
            // 50, returning items 51 to 75 in the chosen order.
            try
            {
                var ex_service = GetExchangeService(); // Creates the object to connect to exchange server
                // use_cache is false, so the folder is rebound on every listing call rather than
                // taken from the cache.
                var folder = GetOrCreateFolder(ex_service, false);

                OutputHandler.SendMessage("[debug] Entering GetListOfEmailUidsSpecific", OutputHandler.MessageType.debug);

                if (page_number <= 0)
                {
                    throw new Exception("Page number must be greater than 0");
                }
                // Accepted range is 1 to 1000 inclusive; anything outside throws.
                if (emails_per_page <= 0 || emails_per_page > 1000)
                {
                    throw new Exception("Emails per page must be greater than 0");
                }

                var view = new ItemView(emails_per_page, (page_number - 1) * emails_per_page);

                // An extended MAPI property is used as the sort key for the two sender sorts, and
                // it is added to the property set so the server can order by it.
                var sender_email_address_extended_property_definition = new ExtendedPropertyDefinition(3098, MapiPropertyType.String);
                view.PropertySet = new PropertySet(BasePropertySet.IdOnly);
                switch (sort_order)
                {
                    case EmailSortOrder.by_date_descending:
                        view.OrderBy.Add(ItemSchema.DateTimeReceived, SortDirection.Descending);
                        break;

                    case EmailSortOrder.by_date_ascending:
                        view.OrderBy.Add(ItemSchema.DateTimeReceived, SortDirection.Ascending);
                        break;

                    case EmailSortOrder.by_sender_address_descending:
                        view.PropertySet.Add(sender_email_address_extended_property_definition);
                        view.OrderBy.Add(sender_email_address_extended_property_definition, SortDirection.Descending);
                        break;

                    case EmailSortOrder.by_sender_address_ascending:
                        view.PropertySet.Add(sender_email_address_extended_property_definition);
                        view.OrderBy.Add(sender_email_address_extended_property_definition, SortDirection.Ascending);
                        break;

                    case EmailSortOrder.none:
                        break;
                }

                FindItemsResults<Item> results;
                List<string> return_value = new List<string>();


                // A blank query lists the whole folder; otherwise the string is passed to Exchange
                // as a query string, and the returned total counts only the matches.
                if (string.IsNullOrWhiteSpace(search_query))
                {
                    results = folder.FindItems(view);
                    OutputHandler.SendMessage("[debug] called folder.FindItems(view)", OutputHandler.MessageType.debug);
                }
                else
                {
                    results = folder.FindItems(search_query, view);
                    OutputHandler.SendMessage("[debug] called folder.FindItems(view)", OutputHandler.MessageType.debug);
                }

                // Non-email items in the page are dropped, so the list may be shorter than
                // emails_per_page while TotalCount still counts them.
                foreach (var item in results.Items.Where(l => l is EmailMessage))
                {
                    return_value.Add((item as EmailMessage).Id.UniqueId);
                }

                return new Tuple<List<string>, int>(return_value, results.TotalCount);
            }
            catch
            {
                if (cached_exchange_service != null)
                {
                    cached_exchange_service = null;
                }
                throw;
            }
        }

        public override List<BriefEmail> GetListOfBriefEmailsSpecific(List<string> uids, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct)
        {
            try
            {
                // Null or empty input returns at once without connecting to the server.
                if (uids == null || uids.Count() == 0)
                {
                    return new List<BriefEmail>();
                }
                var ex_service = GetExchangeService(); // Creates the object to connect to exchange server

                List<BriefEmail> return_value = new List<BriefEmail>();


                // Only sender, subject and sent time are requested, keeping the batch binds light.
                var property_set = new PropertySet();

                property_set.Add(EmailMessageSchema.From);

                property_set.Add(ItemSchema.Subject);
                property_set.Add(ItemSchema.DateTimeSent);

                var ids = uids.Select(i => new ItemId(i)).ToList();
                // The uids are bound in batches of 100; e.g. 250 uids become three BindToItems
                // calls of 100, 100 and 50 items.
                foreach (var chunk in ChunkBy(ids, 100))
                {
                    var response = ex_service.BindToItems(chunk, property_set);
                    OutputHandler.SendMessage("[debug] called ex_service.BindToItems(ids, property_set)", OutputHandler.MessageType.debug);
                    foreach (var i in response)
                    {
                        if (i.Item is EmailMessage)
                        {
                            EmailMessage item = (EmailMessage)(i.Item as EmailMessage);
                            BriefEmail be = new BriefEmail();
                            // The sender's display name is preferred; a blank name falls back to
                            // the bare address.
                            if (!string.IsNullOrWhiteSpace(item.From.Name))
                            {
                                be.from = item.From.Name;
                            }
                            else
                            {
                                be.from = item.From.Address;
                            }

                            be.subject = item.Subject;
                            be.sent_date_time = item.DateTimeSent;
                            be.email_source_id = id;
                            be.uid = item.Id.UniqueId;
                            return_value.Add(be);
                        }
                    }
                }

                return return_value;
            }
            catch
            {
                if (cached_exchange_service != null)
                {
                    cached_exchange_service = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Groups by integer division of the position: with chunkSize 100, positions 0-99 go to
        /// group 0 and 100-199 to group 1, and order is kept. A chunkSize of 0 throws
        /// DivideByZeroException for any non-empty list.
        /// </summary>
        public List<List<ItemId>> ChunkBy(List<ItemId> source, int chunkSize)
        {
            return source
                .Select((x, i) => new { Index = i, Value = x })
                .GroupBy(x => x.Index / chunkSize)
                .Select(x => x.Select(v => v.Value).ToList())
                .ToList();
        }

        public override int GetPageNumberForEmailSpecific(string search_query, EmailSortOrder sort_order, string email_uid)
        {
            return 1;
        }

        /// <summary>
        /// Advertises which optional operations callers may use on this source.
        /// </summary>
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

        #endregion

        #region "Advanced API Methods that aren't used by the data feed api but may be used by other backends"

        public override void DeleteEmail(string email_uid)
        {
            try
            {
                // The uid is confirmed by binding the item first, and the delete mode moves it to
                // Deleted Items rather than removing it permanently.
                var ex_service = GetExchangeService();

                var item_id = GetExchangeServiceItemId(email_uid, ex_service);
                if (item_id == null)
                {
                    throw new Exception("email could not be found on exchange server");
                }

                // delete item
                ex_service.DeleteItems(new List<ItemId>() { item_id }, DeleteMode.MoveToDeletedItems, null, null); // move to trash

                OutputHandler.SendMessage("[debug] called ex_service.DeleteItems(new List<ItemId>() { inbox_folder.Id }, item_id, DeleteMode.MoveToDeletedItems, null, null)", OutputHandler.MessageType.debug);
            }
            catch
            {
                if (cached_exchange_service != null)
                {
                    cached_exchange_service = null;
                }
                throw;
            }
        }

        public override void MoveEmailTo(Email email_being_moved, string label_or_folder_name)
        {
            try
            {
                var ex_service = GetExchangeService();

                OutputHandler.SendMessage("[debug] ### starting. we need to move email to folder : " + label_or_folder_name, OutputHandler.MessageType.general);

                // Get the item id
                var uid = GetExchangeServiceItemId(email_being_moved.fields.GetValue(Email.UID_FIELD), ex_service);
                if (uid == null)
                {
                    throw new Exception("email could not be found on exchange server");
                }

                // Get the folder we need to move item to
                Folder new_folder = null;
                // Null, empty or the inbox name moves the message back to the well-known Inbox (of
                // the shared mailbox when enabled), so the creation step below is never reached
                // for it.
                if (label_or_folder_name == null || label_or_folder_name.Length == 0 || label_or_folder_name.Equals(Source.INBOX_NAME))
                {
                    OutputHandler.SendMessage("[debug] calling Folder.Bind(ex_service, WellKnownFolderName.Root)", OutputHandler.MessageType.debug);
                    new_folder = Folder.Bind(ex_service, access_a_shared_mailbox ? new FolderId(WellKnownFolderName.Inbox, shared_mailbox_email_address) : new FolderId(WellKnownFolderName.Inbox));
                    OutputHandler.SendMessage("[debug] called Folder.Bind(ex_service, WellKnownFolderName.Inbox), and now calling .Load", OutputHandler.MessageType.debug);
                    new_folder.Load();
                }
                else
                {
                    OutputHandler.SendMessage("[debug] calling Folder.Bind(ex_service, WellKnownFolderName.Root);", OutputHandler.MessageType.debug);
                    var folder_root = Folder.Bind(ex_service, access_a_shared_mailbox ? new FolderId(WellKnownFolderName.MsgFolderRoot, shared_mailbox_email_address) : new FolderId(WellKnownFolderName.MsgFolderRoot)); // We cannot use "Inbox" subfolders, security protocols don't allow it. But we can move the emails out of the Inbox into other folders
                    OutputHandler.SendMessage("[debug] called Folder.Bind(ex_service, WellKnownFolderName.Inbox), now folder_root.Load();", OutputHandler.MessageType.debug);
                    folder_root.Load();

                    // Define the search filter and view for finding sub folders of the Root folder.
                    FolderView inbox_subfolder_find_view = new FolderView(100);
                    inbox_subfolder_find_view.PropertySet = new PropertySet(BasePropertySet.IdOnly);
                    inbox_subfolder_find_view.PropertySet.Add(FolderSchema.DisplayName);
                    // Deep traversal searches the whole folder tree under the message root, but
                    // FolderView(100) returns at most the first 100 matches.
                    inbox_subfolder_find_view.Traversal = FolderTraversal.Deep;

                    // Define the search filter for SubFolders.
                    SearchFilter.IsEqualTo display_name_filter = new SearchFilter.IsEqualTo(FolderSchema.DisplayName, label_or_folder_name); // This is case insensitive

                    OutputHandler.SendMessage("[debug] calling folder_root.FindFolders(display_name_filter, inbox_subfolder_find_view);", OutputHandler.MessageType.debug);
                    foreach (var folder in folder_root.FindFolders(display_name_filter, inbox_subfolder_find_view))
                    {
                        // The server filter matches without regard to case, and this exact Equals
                        // keeps only a folder whose name matches case for case; "orders" would not
                        // match "Orders".
                        if (folder.DisplayName.Equals(label_or_folder_name))
                        {
                            new_folder = folder;
                            break;
                        }
                    }
                }
                // When no folder matches, one with the requested name is created directly under
                // the message folder root and used as the target.
                if (new_folder == null)
                {
                    new_folder = new Folder(ex_service);
                    new_folder.DisplayName = label_or_folder_name;
                    OutputHandler.SendMessage("[debug] Creating the folder in the Root directory for " + label_or_folder_name, OutputHandler.MessageType.general);
                    OutputHandler.SendMessage("[debug] Calling  folder.Save(WellKnownFolderName.Root);", OutputHandler.MessageType.debug);
                    new_folder.Save(access_a_shared_mailbox ? new FolderId(WellKnownFolderName.MsgFolderRoot, shared_mailbox_email_address) : new FolderId(WellKnownFolderName.MsgFolderRoot));
                }
                // Move a message to the given folder.
                OutputHandler.SendMessage("[debug] Calling ex_service.MoveItems(new List<ItemId>() { uid }, folder.Id); ", OutputHandler.MessageType.debug);
                var result = ex_service.MoveItems(new List<ItemId>() { uid }, new_folder.Id);
                OutputHandler.SendMessage("[debug] ### ending. email moved to folder " + new_folder.DisplayName, OutputHandler.MessageType.general);
            }
            catch (Exception ex)
            {
                OutputHandler.SendMessage(ex.Message, OutputHandler.MessageType.debug);
                if (ex.InnerException != null)
                {
                    OutputHandler.SendMessage(ex.InnerException.Message, OutputHandler.MessageType.debug);
                }
                OutputHandler.SendMessage(ex.StackTrace, OutputHandler.MessageType.debug);
                if (cached_exchange_service != null)
                {
                    cached_exchange_service = null;
                }
                throw;
            }
        }

        #endregion

        #region Methods that are IMPORTANT for the EmailSource to function

        /// <summary>
        /// Despite its name, this only resolves an existing folder and throws when none is found.
        /// With use_cache set, a cached folder is returned only if it was resolved for the current
        /// setting.
        /// </summary>
        private Folder GetOrCreateFolder(ExchangeService ex_service, bool use_cache = true)
        {
            try
            {
                Folder folder = null;
                var property_set = new PropertySet();
                property_set.Add(ItemSchema.Id);
                property_set.Add(FolderSchema.DisplayName);
                property_set.Add(FolderSchema.TotalCount);

                // Inbox
                if (inbox_folder is null || inbox_folder.Length == 0 || inbox_folder.Equals(Source.INBOX_NAME))
                {
                    if (use_cache && cached_exchange_folder != null)
                    {
                        if (cached_exchange_folder.Item1.Equals(Source.INBOX_NAME))
                        {
                            return cached_exchange_folder.Item2;
                        }
                    }


                    property_set.Add(FolderSchema.TotalCount);
                    FolderId folder_id;

                    if (access_a_shared_mailbox)
                    {
                        folder_id = new FolderId(WellKnownFolderName.Inbox, shared_mailbox_email_address);
                    }
                    else
                    {
                        folder_id = new FolderId(WellKnownFolderName.Inbox);
                    }

                    OutputHandler.SendMessage("[debug] calling Folder.Bind(ex_service, folder_id, property_set);", OutputHandler.MessageType.debug);
                    folder = Folder.Bind(ex_service, folder_id, property_set);
                    if (folder == null)
                    {
                        throw new Exception("Folder name " + folder.DisplayName + " could not be found in the EmailExchange server");
                    }

                    OutputHandler.SendMessage("[debug] about to call folder.Load();", OutputHandler.MessageType.debug);
                    folder.Load();

                    // Stored under the inbox name so a later call with the same setting skips the
                    // server round trip.
                    cached_exchange_folder = new Tuple<string, Folder>(Source.INBOX_NAME, folder);

                    return folder;
                }
                else
                {
                    if (use_cache && cached_exchange_folder != null)
                    {
                        if (cached_exchange_folder.Item1.Equals(inbox_folder))
                        {
                            return cached_exchange_folder.Item2;
                        }
                    }


                    string search_folder_name;
                    Folder exchange_inbox_folder;
                    // A prefixed value is stripped and searched among the public folders; e.g. the
                    // prefix followed by "Orders" looks for "Orders" directly under the public
                    // folders root.
                    if (inbox_folder.StartsWith(Source.COMMON_RULES_PREFIX))
                    {
                        search_folder_name = inbox_folder.Replace(Source.COMMON_RULES_PREFIX, "");
                        FolderId folder_id;
                        if (access_a_shared_mailbox)
                        {
                            folder_id = new FolderId(WellKnownFolderName.PublicFoldersRoot, shared_mailbox_email_address);
                        }
                        else
                        {
                            folder_id = new FolderId(WellKnownFolderName.PublicFoldersRoot);
                        }

                        OutputHandler.SendMessage("[debug] calling Folder.Bind(ex_service, folder_id, property_set);", OutputHandler.MessageType.debug);
                        exchange_inbox_folder = Folder.Bind(ex_service, folder_id, property_set);
                    }
                    else
                    {
                        search_folder_name = inbox_folder;
                        FolderId folder_id;

                        if (access_a_shared_mailbox)
                        {
                            folder_id = new FolderId(WellKnownFolderName.MsgFolderRoot, shared_mailbox_email_address);
                        }
                        else
                        {
                            folder_id = new FolderId(WellKnownFolderName.MsgFolderRoot);
                        }

                        OutputHandler.SendMessage("[debug] calling Folder.Bind(ex_service, folder_id, property_set);", OutputHandler.MessageType.debug);

                        exchange_inbox_folder = Folder.Bind(ex_service, folder_id, property_set);
                    }

                    OutputHandler.SendMessage("[debug] about to call folder.Load();", OutputHandler.MessageType.debug);
                    exchange_inbox_folder.Load();


                    // The default traversal is shallow, so only direct children of the root are
                    // searched, up to 1000 of them, with an exact case-sensitive name match.
                    FolderView folder_view = new FolderView(1000);
                    folder_view.PropertySet = property_set;


                    OutputHandler.SendMessage("[debug] about to call folder.FindFolders(folder_view);", OutputHandler.MessageType.debug);
                    foreach (var f in exchange_inbox_folder.FindFolders(folder_view))
                    {
                        if (f.DisplayName.Equals(search_folder_name))
                        {
                            folder = f;
                            break;
                        }
                    }

                    if (folder == null)
                    {
                        throw new Exception("Folder name " + search_folder_name + " could not be found in the EmailExchange server");
                    }

                    folder.Load();

                    // Keyed by the raw setting, including any prefix, to match the comparison at
                    // the top of this branch.
                    cached_exchange_folder = new Tuple<string, Folder>(inbox_folder, folder);

                    return folder;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the service in two passes: a probe at Exchange 2007 SP1 makes one request so
        /// ServerInfo gets filled in, then a new service is created at the detected version with
        /// the same URL and credentials.
        /// </summary>
        private ExchangeService GetExchangeService()
        {
            // Caching mechanism
            if (cached_exchange_service != null)
            {
                return cached_exchange_service;
            }

            // Create ExchangeService object. By default timeout is 100000 milliseconds = 100 seconds
            // Force exchange version 2007 to prevent an exception caused by mismatch of exchange version for older exchange servers
            ExchangeService service = new ExchangeService(ExchangeVersion.Exchange2007_SP1);

            ExchangeCredentials credentials = null;

            Uri uri = new Uri(exchange_web_service_url);
            service.Url = uri;

            if (use_default_credentials == false)
            {
                if (string.IsNullOrWhiteSpace(user_name))
                {
                    // With no user name configured, the source's own name is sent as the user.
                    credentials = new WebCredentials(name, password);
                } else if (user_name.Contains(@"\"))
                {
                    // Example: "corp\jsmith" splits into domain "corp" and user "jsmith". Empty
                    // parts are removed, so "corp\\jsmith" also yields two parts, while "a\b\c"
                    // yields three and throws.
                    var parts = user_name.Split( new char[] { '\\' }, StringSplitOptions.RemoveEmptyEntries);
                    if (parts.Count() != 2)
                    {
                        throw new Exception("The user name needs to have 2 parts when using the format " + @"""mycorp\johnsmith"" for NTLM authentication");
                    }
                    var username = parts[1];
                    var domain = parts[0];
                    credentials = new WebCredentials(username,password, domain); // NTLM authentication
                } else
                {
                    credentials = new WebCredentials(user_name, password);
                }
                service.Credentials = credentials;
            }
            else
            {
                service.UseDefaultCredentials = true;
            }

            // Assume this is the client if shared mailbox is enabled : 
            FolderId folder_id;
            if (access_a_shared_mailbox)
            {
                folder_id = new FolderId(WellKnownFolderName.Inbox, shared_mailbox_email_address);
            }
            else
            {
                folder_id = new FolderId(WellKnownFolderName.Inbox);
            }
            var view = new ItemView(10);
            try
            {
                OutputHandler.SendMessage("[debug] about to call service.FindItems(folder_id, view);", OutputHandler.MessageType.debug);
                // Only this request's side effect matters: it populates service.ServerInfo. A
                // failure is just logged, which leaves ServerInfo null and makes detection return
                // Exchange2010.
                var result = service.FindItems(folder_id, view);
            } catch (Exception ex)
            {
                OutputHandler.SendMessage("[debug] Error when calling service.FindItems(folder_id, view) for detecting version " + ex.Message, OutputHandler.MessageType.debug);
            }

            var ver = DetectExchangeVersion(service.ServerInfo);
            // A server detected as 8.x maps to Exchange2007_SP1, which is below this bound, so
            // that combination throws here.
            if (ver < ExchangeVersion.Exchange2010)
            {
                throw new Exception("The mailserver could not be identified, this service only works with exchange 2007 or upper mailservers.");
            }
            service = new ExchangeService(ver);
            service.Url = uri; // when changing the version, all the previous config is reset, so this needs to be readded or we get an exception about requiring AutoDiscoverInfo
            if (use_default_credentials == false)
            {
                service.Credentials = credentials;
            }
            else
            {
                service.UseDefaultCredentials = true;
            }


            // Cached only after version detection succeeds, so a failed build is retried in full
            // on the next call.
            cached_exchange_service = service;

            return service;
        }

        /// <summary>
        /// Examples: 14.1 maps to Exchange2010_SP1, 14.3 to Exchange2010_SP2, 15.0 to Exchange2013
        /// and 15.1 or 16.x to Exchange2013_SP1. A major version outside 8, 14 and 15+ (or 8.0)
        /// throws.
        /// </summary>
        private ExchangeVersion DetectExchangeVersion(ExchangeServerInfo info)
        {
            if (info == null)
            {
                // this is to have a more elegant behaviour when using WebDav
                return ExchangeVersion.Exchange2010;
            }
            if (info.MajorVersion == 8 && (info.MinorVersion >= 1))
            {
                return ExchangeVersion.Exchange2007_SP1;
            }
            if (info.MajorVersion == 14 && info.MinorVersion == 0)
            {
                return ExchangeVersion.Exchange2010;
            }
            if (info.MajorVersion == 14 && info.MinorVersion == 1)
            {
                return ExchangeVersion.Exchange2010_SP1;
            }
            if (info.MajorVersion == 14 && info.MinorVersion >= 2)
            {
                return ExchangeVersion.Exchange2010_SP2;
            }
            if (info.MajorVersion == 15 && info.MinorVersion == 0)
            {
                return ExchangeVersion.Exchange2013;
            }
            if (info.MajorVersion >= 15)
            {
                return ExchangeVersion.Exchange2013_SP1;
            }

            throw new Exception("Failed to detect exchange version");
        }

        /// <summary>
        /// Returns the item's unique id by binding it directly from the uid; binding throws when
        /// the item does not exist. While the folder list is empty it is filled in once: a
        /// top-level folder named like inbox_folder, the Inbox, then every top-level folder.
        /// </summary>
        private String GetExchangeServiceItemId(string uid, ExchangeService ex_service)
        {
            if (search_in_these_folders == null)
            {
                search_in_these_folders = new List<Folder>();
            }
            if (search_in_these_folders.Count == 0)
            {
                var top_level_folder_search_results = Folder.Bind(ex_service, WellKnownFolderName.MsgFolderRoot);
                OutputHandler.SendMessage("[debug] calling top_level_folder_search_results.Load();", OutputHandler.MessageType.debug);
                top_level_folder_search_results.Load();

                OutputHandler.SendMessage("[debug] calling top_level_folder_search_results.FindFolders( new FolderView(100) );", OutputHandler.MessageType.debug);
                var query_of_folders = top_level_folder_search_results.FindFolders(new FolderView(100));

                OutputHandler.SendMessage("[debug] calling top_level_folder_search_results.FindFolders( new FolderView(100) );", OutputHandler.MessageType.debug);
                foreach ( var folder in top_level_folder_search_results.FindFolders(new FolderView(100)))
                {
                    if (folder.DisplayName.Equals(inbox_folder))
                    {
                        search_in_these_folders.Add(folder);
                    }
                }
                search_in_these_folders.Add(Folder.Bind(ex_service, WellKnownFolderName.Inbox));
                OutputHandler.SendMessage("[debug] calling top_level_folder_search_results.Load();", OutputHandler.MessageType.debug);

                OutputHandler.SendMessage("[debug] calling top_level_folder_search_results.FindFolders( new FolderView(100) );", OutputHandler.MessageType.debug);
                foreach (var folder in top_level_folder_search_results.FindFolders(new FolderView(100))) {
                    search_in_these_folders.Add(folder);
                }
            }

            return Item.Bind(ex_service, new ItemId(uid))?.Id.UniqueId;
        }

        /// <returns>List of folders in this account (including top level network folders)</returns>
        public List<string> GetFolders()
        {
            // Returns the display names of up to 100 top-level mailbox folders, then up to 100
            // public folders with Source.COMMON_RULES_PREFIX added, so the names match the forms
            // GetOrCreateFolder accepts.
            try
            {
                List<string> return_value = new List<string>();

                var ex_service = GetExchangeService();
                var top_level_folder_search_results = Folder.Bind(ex_service, WellKnownFolderName.MsgFolderRoot);
                top_level_folder_search_results.Load();
                foreach (var folder in top_level_folder_search_results.FindFolders(new FolderView(100)))
                {
                    return_value.Add(folder.DisplayName);
                }

                // If the public folders cannot be read, the mailbox folders gathered so far are
                // still returned.
                try
                {
                    var msg_folder_root_search_results = Folder.Bind(ex_service, WellKnownFolderName.PublicFoldersRoot);
                    OutputHandler.SendMessage("[debug] binding to MsgFolderRoot", OutputHandler.MessageType.debug);
                    msg_folder_root_search_results.Load();
                    foreach (var folder in msg_folder_root_search_results.FindFolders(new FolderView(100)))
                    {
                        return_value.Add(Source.COMMON_RULES_PREFIX + folder.DisplayName); // we need to add the "Inbox\" prefix
                    }
                }
                catch { } // this may be unnecessary, and it's not required to execute anything from the user interface, this allows us to use the rules defined in outlook.

                return return_value;

            }
            catch
            {
                if (cached_exchange_service != null)
                {
                    cached_exchange_service = null;
                }
                throw;
            }
        }

        /// <summary>
        /// Replays the folder's changes from a saved cursor and returns the uids of emails created
        /// since then, paging 100 at a time until an empty page. Any failure, including a cursor
        /// the server rejects, yields an empty list instead of an exception.
        /// </summary>
        public override List<string> GetEmailUidsSince(string sync_state)
        {
            try
            {
                var ex_service = GetExchangeService();

                var folder = GetOrCreateFolder(ex_service);


                ChangeCollection<ItemChange> exchange_feed_query_results; // this object will temporarily contain the data that was pulled down by the Exchange sync query.

                List<string> return_value = new List<string>();


                string result_sync_state = sync_state;
                do
                {
                    exchange_feed_query_results = ex_service.SyncFolderItems(folder.Id, new PropertySet(BasePropertySet.IdOnly), null, 100, SyncFolderItemsScope.NormalAndAssociatedItems, result_sync_state);
                    OutputHandler.SendMessage("[debug] called ex_service.SyncFolderItems(folder.Id, new PropertySet(BasePropertySet.IdOnly), null, 100, SyncFolderItemsScope.NormalItems, result_sync_state);", OutputHandler.MessageType.debug);

                    result_sync_state = exchange_feed_query_results.SyncState;

                    foreach (ItemChange change in exchange_feed_query_results)
                    {
                        if (change.Item is EmailMessage && change.ChangeType == ChangeType.Create)
                        {
                            return_value.Add(change.ItemId.UniqueId);
                        }
                    }

                } while (exchange_feed_query_results.Count > 0);

                return return_value;

            } catch
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Used as the Where predicate in crash recovery, so only uids not yet recorded as
        /// processed for this source are enqueued.
        /// </summary>
        private bool IsEmailNotProcessed(string unique_id)
        {
            return !ProcessedEmailsDB.IsEmailProcessed(id, unique_id); // prevent duplicates
        }
        #endregion
    }
}
