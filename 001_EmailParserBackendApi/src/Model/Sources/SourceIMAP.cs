/*
 * Watches one IMAP mailbox for new messages and serves requests to list, fetch, move and delete
 * its messages. It keeps three connections. A general one is guarded by its own lock. A second
 * one, under another lock, handles bulk envelope downloads and new-mail detection. A third sits in
 * IDLE and only listens for EXISTS lines. New mail is found by comparing the folder's UIDs with an
 * in-memory map of UID to internal date, which is seeded from a saved state under 30 minutes old
 * or else from a full envelope download, and is saved again as XML after each change. An EXISTS
 * line starts a one-shot timer whose handler runs the new-mail scan; the periodic check rebuilds
 * the connections first, then the idle connection, then starts the timer.
 */
using EmailParserBackendApi.InternalServices;
using MailBee;
using MailBee.ImapMail;
using MailBee.Security;
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Text;
using System.Threading.Tasks;
using System.Timers;
using System.Xml.Serialization;

namespace EmailParserBackendApi.Model.Sources
{
    /// <summary>
    /// A source that interfaces with an IMAP server to retrieve emails.
    /// 
    /// ERROR HANDLING STRATEGY: The code is throwing exceptions up so that they stop the linear flow of the program because they signal a real error. The exceptions
    /// will then be caught and reported along the call stack in an appropiate way.
    /// We only handle error cases when it does not involve the program flow, such as when sending error reports (we don't want them to throw exceptions because then
    /// it would screw up the program flow in the calling methods).
    /// </summary>
    [Serializable]
    [DataContract]
    public class SourceIMAP : Source
    {
        #region public members

        /// <summary>
        /// Host passed to Connect on all three connections;
        /// CheckThatWeHaveTheEssentialParametersSpecific rejects a blank value.
        /// </summary>
        [DataMember]
        public string server_address { get; set; }
        /// <summary>
        /// Port passed to Connect on every connection, whether or not TLS is used; 993 unless
        /// configured otherwise.
        /// </summary>
        [DataMember]
        public int server_port { get; set; } = 993;
        [DataMember]
        public string user_name { get; set; }
        /// <summary>
        /// Sent at each login on the general, second and idle connections; must not be blank.
        /// </summary>
        [DataMember]
        public string password { get; set; }
        /// <summary>
        /// True sets SslStartupMode.OnConnect on every new connection, so TLS starts with the first
        /// byte; false sets SslStartupMode.Manual.
        /// </summary>
        [DataMember]
        public bool secure_connection { get; set; } = true;
        [DataMember]
        public bool use_default_port { get; set; } = true;
        /// <summary>
        /// Selected on each new connection and again before each new-mail scan and each delete, so
        /// every UID this class handles belongs to this folder.
        /// </summary>
        [DataMember]
        public string inbox_imap_folder { get; set; } = "INBOX";

        #endregion


        #region private members

        /// <summary>
        /// This IMAP interface can be dirty.
        /// This interface should always be used for all the IMAP operations (with the exception of the email retrieval and imap idling ones).
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        Imap cached_imap_interface = null;
        /// <summary>
        /// Every use of cached_imap_interface, and its replacement, happens inside this lock, so
        /// one Imap object never serves two threads at once. Monitor locks are re-entrant, so
        /// methods that call each other under it do not deadlock.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        object mutex_using_cached_logged_on_imap_interface = new object();
        /// <summary>
        /// This IMAP interface can be dirty.
        /// This interface should be used only for the email retrieval operation itself.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        Imap cached_imap_interface_2 = null;
        /// <summary>
        /// Lock for cached_imap_interface_2. It is held for whole scans and downloads, so a
        /// timer-driven scan and a full resync never run at the same time.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        object mutex_using_cached_logged_on_imap_interface_2 = new object();
        /// <summary>
        /// This object stays clean all the times, what is dirty dirty is the IMAP interface object
        /// referenced by it, so we need to tear it apart.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        Imap imap_interface_for_idling = null;
        /// <summary>
        /// Set when a new idle connection is stored. The periodic check replaces the idle
        /// connection once this is more than five minutes old.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        DateTime imap_interface_for_idling_creation_time = DateTime.MinValue;
        /// <summary>
        /// Whether imap idling is supported or not.
        /// If this field is null, that means we have not checked it yet.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        bool? is_imap_idling_supported = null;
        /// <summary>
        /// Guards the UID-to-date dictionary. isUidNew reads the dictionary without taking the
        /// lock, but its one caller runs inside it.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        object mutex_dictionary_of_email_uid_date_used_to_detect_new_emails = new object();
        /// <summary>
        /// This dictionary holds the last known state of the email uid dates.
        /// This it used to detect new emails.
        /// The Date HAS TO BE the date when the emails was uploaded to the server
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        Dictionary<long, DateTime> dictionary_of_email_uid_date_used_to_detect_new_emails = new Dictionary<long, DateTime>();
        /// <summary>
        /// Volatile because timer threads read it. It becomes true only after the dictionary is
        /// filled, either from a non-empty saved state or from a successful full download. While it
        /// is false, reportAboutNewEmails returns at once instead of treating every message as new.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        volatile bool is_initialized_dictionary_of_email_uid_date_used_to_detect_new_emails = false;
        /// <summary>
        /// One-shot timer with a 1000 ms interval. An EXISTS line from the idle connection starts
        /// it, and so does the end of each successful check. Its Elapsed handler runs a new-mail
        /// scan. Serializers skip it, so OnDeserializedSpecific rebuilds it.
        /// </summary>
        [NonSerialized]
        [IgnoreDataMember]
        [XmlIgnore]
        System.Timers.Timer imap_idling_detection_timer;

        #endregion


        #region Constructors etc...

        /// <summary>
        /// Builds the detection timer. DataContract deserialization runs neither constructors nor
        /// field initializers, which is why OnDeserializedSpecific repeats this setup.
        /// </summary>
        public SourceIMAP()
        {
            imap_idling_detection_timer = new System.Timers.Timer(1000);//The amount of time to wait for mail to be resent, and thus the imap idling detection variable to be set (this seems to vary depending on the load/speed of the network connection)
            // With AutoReset off, each Start leads to one Elapsed event and one scan, not a
            // repeating poll.
            imap_idling_detection_timer.AutoReset = false;
            imap_idling_detection_timer.Enabled = false;
            imap_idling_detection_timer.Elapsed += this.ImapIdlingDetectionTimerEventFunc;
        }

        #endregion


        #region Public Methods

        /// <summary>
        /// Does not throw exceptions.
        /// This method checks whether I should check for new mail.
        /// </summary>
        protected override void CheckForNewEmailsAndUpdateStatusIfRequiredSpecific()
        {
            // Every exception raised in the body reaches the catch at the end, which sets an error
            // status and raises the error count, so this method never throws to its caller.
            try
            {
                #region Activates imap idling if connection was lost, or gets a new list of emails UID if the connection was lost
                // A resync runs when the general connection fails the liveness probe or the
                // dictionary has not been filled yet. Only the general connection is probed here;
                // the second one is checked when it is next fetched.
                if (!IsConnectionToServerAlive() || !is_initialized_dictionary_of_email_uid_date_used_to_detect_new_emails)
                {
                    SetStatus("Connecting to IMAP server...");
                    // Connects and logs in if needed. A bad host or bad credentials throw here and
                    // end in the outer catch.
                    GetCachedLoggedOnImapInterface();
                    SetStatus("Getting new email list because the connection to the IMAP server was lost");

                    // The last state saved for this source may be null, for example when none was
                    // ever reported; that case takes the full download below.
                    EmailSourcesStateKeeper.EmailSourceState ess = EmailSourcesStateKeeper.GetLastSavedEmailSourceState(this);

                    DateTime now_DT = DateTime.Now;
                    bool can_do_partial_sync = false;
                    if (ess != null)
                    {
                        // Worked case: state saved at 10:00 and now 10:20 gives 20 minutes, under
                        // 30, so the saved dictionary is tried. Saved at 09:00, it is 80 minutes
                        // and a full download follows. A time stamp later than now fails the first
                        // test.
                        if ((now_DT > ess.time_stamp) && (now_DT - ess.time_stamp < TimeSpan.FromMinutes(30)))//30 minutes
                        {
                            OutputHandler.SendMessage("SENDING 1 " + DebugGetSourceDescription() + " ", OutputHandler.MessageType.debug);
                            lock (mutex_dictionary_of_email_uid_date_used_to_detect_new_emails)
                            {
                                // deserializeUidsAndDatesDictionary returns an empty dictionary on
                                // any failure; an empty or unreadable state takes the full
                                // download below.
                                dictionary_of_email_uid_date_used_to_detect_new_emails = deserializeUidsAndDatesDictionary(ess.sync_state_or_last_known_email);
                            }
                            if (dictionary_of_email_uid_date_used_to_detect_new_emails.Count > 0)
                            {
                                is_initialized_dictionary_of_email_uid_date_used_to_detect_new_emails = true;
                                // Compares the live folder against the restored dictionary, so
                                // mail that arrived while disconnected is enqueued now.
                                reportAboutNewEmails();
                                can_do_partial_sync = true;
                            }
                        }
                    }
                    if (!can_do_partial_sync)
                    {
                        OutputHandler.SendMessage("SENDING 2 " + DebugGetSourceDescription() + " ", OutputHandler.MessageType.debug);
                        // GetCachedLoggedOnImapInterface2 takes the same lock internally, and
                        // taking it again below on the same thread is allowed.
                        Imap cached_logged_on_imap_interface_2 = GetCachedLoggedOnImapInterface2();
                        lock (mutex_using_cached_logged_on_imap_interface_2)
                        {
                            try
                            {
                                lock (mutex_dictionary_of_email_uid_date_used_to_detect_new_emails)
                                {
                                    // The dictionary is cleared before the download so that UIDs
                                    // from an older state do not count as known. If the download
                                    // then fails, the dictionary stays empty and unused.
                                    dictionary_of_email_uid_date_used_to_detect_new_emails.Clear();
                                    is_initialized_dictionary_of_email_uid_date_used_to_detect_new_emails = false;
                                }
                                // The set "1:*" with false addresses all messages by sequence
                                // number. Only the internal date is requested, and that date is
                                // what the dictionary stores against each UID.
                                EnvelopeCollection email_collection = cached_logged_on_imap_interface_2.DownloadEnvelopes("1:*", false, EnvelopeParts.InternalDate, 0);
                                lock (mutex_dictionary_of_email_uid_date_used_to_detect_new_emails)
                                {
                                    foreach (Envelope env in email_collection)
                                    {
                                        dictionary_of_email_uid_date_used_to_detect_new_emails.Add(env.Uid, env.DateReceived);
                                    }
                                    // serializeUidsAndDatesDictionary returns an empty string on
                                    // failure; such a saved state later deserializes to an empty
                                    // dictionary and forces another full download.
                                    EmailSourcesStateKeeper.Report(this, serializeUidsAndDatesDictionary(dictionary_of_email_uid_date_used_to_detect_new_emails));
                                }
                                // Set only once the download has succeeded. After this,
                                // reportAboutNewEmails treats every UID missing from the
                                // dictionary as new; after a failure the next check downloads again.
                                is_initialized_dictionary_of_email_uid_date_used_to_detect_new_emails = true;
                            }
                            catch (Exception exc)
                            {
                                // The failure is only logged. The method goes on to the idle
                                // setup, and because the flag stays false the next check tries the
                                // download again.
                                OutputHandler.SendMessage("SENDING 5b " + DebugGetSourceDescription() + " " + exc.Message, OutputHandler.MessageType.debug);
                            }

                        }
                    }
                }
                #endregion
                #region Start the imap idling if it is not up and running yet
                // Stops before opening a new idle connection when the source is being disposed,
                // detached or disabled.
                if (IsBeingDisposedOrIsNotPartOfTheItemsTreeOrIsNotEnabled())
                {
                    return;
                }
                if (IsImapIdlingSupported())
                {
                    // The idle connection is rebuilt when any test fails: no connection, aborted,
                    // disconnected, not idling, or older than five minutes. Example: created at
                    // 10:00 and checked at 10:06 gives an age of six minutes, so a fresh
                    // connection replaces it.
                    if (!(imap_interface_for_idling != null && !imap_interface_for_idling.IsAborted && imap_interface_for_idling.IsConnected && imap_interface_for_idling.IsIdle && ((DateTime.Now - imap_interface_for_idling_creation_time) <= new TimeSpan(0, 5, 0))))
                    {
                        if (IsBeingDisposedOrIsNotPartOfTheItemsTreeOrIsNotEnabled())
                        {
                            return;
                        }
                        // Waits up to about 4.5 seconds for the new connection to enter IDLE; on
                        // failure the previous idle connection, if any, stays stored.
                        startImapIdling();
                        if (imap_interface_for_idling != null)
                        {
                            // The stored connection still not idling means the new one failed and
                            // the old one is stale, so every connection is dropped and the next
                            // check starts from scratch. When no idle connection was ever stored,
                            // the check goes on and reports success without one.
                            if (!imap_interface_for_idling.IsIdle)
                            {
                                OutputHandler.SendMessage("SENDING 3 " + DebugGetSourceDescription() + " ", OutputHandler.MessageType.debug);
                                resetConnectionAndDisposeAllResources();
                                SetStatus("Time out trying to connect to IMAP server");
                                consecutive_check_for_new_email_errors.Increment();
                                return;
                            }
                        }
                    }
                }
                #endregion

                //Arriving here is all good, so let's reset the consecutive errors
                // Logged in: the list, brief-email and page-number methods need "Authenticated".
                SetStatus("Authenticated, waiting for new emails");
                // Starting the timer here gives one scan about a second later, which catches mail
                // that arrived while the connections were being set up.
                imap_idling_detection_timer.Start();
                // Resets the failure count that the error paths above increment.
                consecutive_check_for_new_email_errors.SetValue(0);
            }
            catch (Exception exc)
            {
                OutputHandler.SendMessage("SENDING 4 " + DebugGetSourceDescription() + " " + exc.Message, OutputHandler.MessageType.debug);
                SetStatus("Error while monitoring email account - " + exc.Message);
                consecutive_check_for_new_email_errors.Increment();
            }
        }

        /// <summary>
        /// Throws exception.
        /// </summary>
        protected override Email GetEmailFromUidSpecific(string uid)
        {
            try
            {
                // Uses the general connection; connect or login failures are thrown to the caller.
                Imap cached_logged_on_imap_interface = GetCachedLoggedOnImapInterface();
                lock (mutex_using_cached_logged_on_imap_interface)
                {
                    // With true, the uid string is read as a UID. An empty result means the server
                    // has no such message, which is reported as an exception.
                    EnvelopeCollection email_collection = cached_logged_on_imap_interface.DownloadEnvelopes(uid, true);
                    if (email_collection.Count == 0)
                    {
                        throw new Exception("Could not retrieve email with uid:" + uid + ". Maybe the email was deleted after the uid was downloaded?");
                    }
                    // The full message is fetched by the UID the server returned, while the Email
                    // keeps the caller's uid string.
                    return new Email(cached_logged_on_imap_interface.DownloadEntireMessage(email_collection[0].Uid, true), uid, this);
                }
            }
            catch
            {
                // Rethrows with the original stack trace; callers report the error.
                throw;
            }
        }

        /// <summary>
        /// Throws exception if an essential parameter is missing.
        /// </summary>
        protected override void CheckThatWeHaveTheEssentialParametersSpecific()
        {
            // The pattern is not anchored, so a name passes if it contains at least one letter,
            // digit or underscore anywhere. "my source!" passes; "!!!" and "" fail.
            if ((name == null) || (!System.Text.RegularExpressions.Regex.IsMatch(name, "[A-Za-z0-9_]+")))
            {
                throw new Exception("Email source name has to have at least 1 character [A-Za-z0-9_]");
            }
            // IsNullOrWhiteSpace already covers null, so a value of only spaces is rejected too.
            if ((server_address == null) || (String.IsNullOrWhiteSpace(server_address)))
            {
                throw new Exception("No server address");
            }
            if ((user_name == null) || (String.IsNullOrWhiteSpace(user_name)))
            {
                throw new Exception("No user name");
            }
            if ((password == null) || (String.IsNullOrWhiteSpace(password)))
            {
                throw new Exception("No password");
            }
        }

        /// <summary>
        /// Does not throw exceptions.
        /// 
        /// I don't need to carry over the cached IMAP object because it can be different depending on some
        /// configuration variables changes, for example if the port is different, it needs to create a new connection.
        /// I choose to create a new IMAP object when needed rather than just reset the Imap object.
        /// </summary>
        protected override void TakeOtherEmailSourceSettingsSpecific(Source old_email_source)
        {
            // A source of a different type contributes nothing, and the current settings stay.
            if (this.GetType() != old_email_source.GetType())
                return;
            // Only the connection settings are copied. Cached connections, the dictionary and the
            // timer of this object stay as they are.
            var source = (old_email_source as SourceIMAP);
            server_address = source.server_address;
            server_port = source.server_port;
            user_name = source.user_name;
            password = source.password;
            secure_connection = source.secure_connection;
            use_default_port = source.use_default_port;
            inbox_imap_folder = source.inbox_imap_folder;
        }

        /// <summary>
        /// Does not throw exceptions.
        /// 
        /// This methids sets the non serialized fields to their default values in case the object was deserialized.
        /// </summary>
        protected override void OnDeserializedSpecific()
        {
            // Deserialization skips field initializers, so these fields may be null here; each one
            // is recreated only if missing.
            if (mutex_using_cached_logged_on_imap_interface == null)
            {
                mutex_using_cached_logged_on_imap_interface = new object();
            }
            if (mutex_using_cached_logged_on_imap_interface_2 == null)
            {
                mutex_using_cached_logged_on_imap_interface_2 = new object();
            }
            if (mutex_dictionary_of_email_uid_date_used_to_detect_new_emails == null)
            {
                mutex_dictionary_of_email_uid_date_used_to_detect_new_emails = new object();
            }
            if (dictionary_of_email_uid_date_used_to_detect_new_emails == null)
            {
                dictionary_of_email_uid_date_used_to_detect_new_emails = new Dictionary<long, DateTime>();
            }
            // The rebuilt timer is wired to onSyncIntervalTimerElapsed rather than the
            // constructor's handler. Both handlers run reportAboutNewEmails(null) and swallow
            // errors, so the effect is the same.
            if (imap_idling_detection_timer == null)
            {
                imap_idling_detection_timer = new System.Timers.Timer(1000);//The amount of time to wait for mail to be resent, and thus the imap idling detection variable to be set (this seems to vary depending on the load/speed of the network connection)
                imap_idling_detection_timer.AutoReset = false;
                imap_idling_detection_timer.Enabled = false;
                imap_idling_detection_timer.Elapsed += this.onSyncIntervalTimerElapsed;
            }
        }

        /// <summary>
        /// Groups items by index divided by chunkSize, keeping their order. Example: 25 items with
        /// size 10 give chunks of 10, 10 and 5. An empty list gives no chunks, and a chunkSize of 0
        /// throws DivideByZeroException.
        /// </summary>
        public List<List<T>> ChunkBy<T>(List<T> source, int chunkSize) => source
            .Select((x, i) => new { Index = i, Value = x })
            .GroupBy(x => x.Index / chunkSize)
            .Select(x => x.Select(v => v.Value).ToList())
            .ToList();

        /// <summary>
        /// Throws exception.
        /// </summary>
        public override List<BriefEmail> GetListOfBriefEmailsSpecific(List<string> uids, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct)
        {
            try
            {
                // Uses the general connection, which is connected and logged in or else throws.
                Imap cached_logged_on_imap_interface = GetCachedLoggedOnImapInterface();
                lock (mutex_using_cached_logged_on_imap_interface)
                {
                    EnvelopeCollection email_collection = new EnvelopeCollection();
                    int downloaded_count_so_far = 0;
                    int total_count = uids.Count;
                    // MessageCount refers to the selected folder; an empty folder skips all
                    // downloads and the result is an empty list.
                    if (cached_logged_on_imap_interface.MessageCount > 0)
                    {
                        if (uids.Count > 0)
                        {
                            // Fetches at most 10 UIDs per request, so 25 UIDs need three requests
                            // of 10, 10 and 5. The cancellation callback is not consulted in this
                            // loop.
                            foreach (List<string> chunked_uids in ChunkBy(uids, 10))
                            {
                                // Progress is reported before each chunk using integer division.
                                // With 25 UIDs it reports 0, 40 and 80 percent. total_count is
                                // above zero inside this branch.
                                report_progress_func((downloaded_count_so_far * 100) / total_count, "Getting list of emails " + downloaded_count_so_far + " of " + total_count + "...");
                                // Joins the chunk into a UID set such as "101,102,103".
                                string uids_str = chunked_uids.Aggregate((i, j) => i + "," + j);
                                EnvelopeCollection col = new EnvelopeCollection();
                                // With true, the set holds UIDs. MessageEnvelope supplies From,
                                // Subject and Date, and InternalDate is requested as well.
                                col = cached_logged_on_imap_interface.DownloadEnvelopes(uids_str, true, EnvelopeParts.MessageEnvelope | EnvelopeParts.InternalDate, 0);
                                downloaded_count_so_far += col.Count;
                                foreach (Envelope env in col)
                                {
                                    email_collection.Add(env);
                                }
                            }
                        }
                    }
                    List<BriefEmail> list = new List<BriefEmail>();
                    Dictionary<string, BriefEmail> dict = new Dictionary<string, BriefEmail>();

                    foreach (Envelope env in email_collection)
                    {
                        try
                        {
                            string from;
                            // Shows the sender's display name when present, otherwise the bare
                            // address.
                            if (!String.IsNullOrEmpty(env.From.DisplayName))
                            {
                                from = env.From.DisplayName;
                            }
                            else
                            {
                                from = env.From.Email;
                            }
                            // Add throws on a repeated UID, and an envelope without From throws
                            // too. The empty catch drops such envelopes, so the first entry for a
                            // UID is kept.
                            dict.Add(env.Uid.ToString(), new BriefEmail()
                            {
                                email_source_id = this.id,
                                uid = env.Uid.ToString(),
                                from = from,
                                sent_date_time = env.Date,
                                subject = env.Subject
                            });
                        }
                        catch
                        {
                        }
                    }

                    // The result follows the caller's order of UIDs. UIDs the server did not
                    // return, such as deleted messages, are left out. Keys are decimal strings of
                    // the UID, so "0101" would not match 101.
                    foreach (string uid in uids)
                    {
                        try
                        {
                            if (dict.ContainsKey(uid))
                            {
                                list.Add(dict[uid]);
                            }
                        }
                        catch
                        {
                        }
                    }

                    return list;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Throws exception.
        /// </summary>
        public override Tuple<List<string>, int> GetListOfEmailUidsSpecific(string search_query, EmailSortOrder sort_order, int page_number, int emails_per_page, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct)
        {
            try
            {
                // Only the case of no query with newest-first order takes the shortcut; every
                // other combination goes to the search-based path.
                if (String.IsNullOrWhiteSpace(search_query))
                {
                    //No query provided
                    if (sort_order == EmailSortOrder.by_date_descending)
                    {
                        //This is the typical request, we can optimize it a bit
                        return getListOfEmailUidsOptimized(page_number, emails_per_page, report_progress_func, is_task_cancelled_funct);
                    }
                }
                return getListOfEmailUidsUnoptimized(search_query, sort_order, page_number, emails_per_page, report_progress_func, is_task_cancelled_funct);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Throws exception if it could not get the list of folders.
        /// </summary>
        public List<string> GetFolders()
        {
            try
            {
                List<string> list_of_folders = new List<string>();
                Imap cached_logged_on_imap_interface = GetCachedLoggedOnImapInterface();
                FolderCollection folders;
                lock (mutex_using_cached_logged_on_imap_interface)
                {
                    // The lock covers only the network call; reading names from the returned
                    // collection needs no connection.
                    folders = cached_logged_on_imap_interface.DownloadFolders();
                }
                foreach (Folder f in folders)
                {
                    list_of_folders.Add(f.Name);
                }

                return list_of_folders;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Returns 0 for every input without contacting the server.
        /// </summary>
        public override int GetPageNumberForEmailSpecific(string search_query, EmailSortOrder sort_order, string email_uid)
        {
            return 0;
        }

        public override SourceFeatureSet GetSupportedFeatures()
        {
            SourceFeatureSet sfs = new SourceFeatureSet();
            try
            {
                Imap cached_logged_on_imap_interface = GetCachedLoggedOnImapInterface();
                lock (mutex_using_cached_logged_on_imap_interface)
                {
                    // Sorting is reported as available only when the server advertises the SORT
                    // extension; a failed connection reports false.
                    sfs.sorting = (cached_logged_on_imap_interface.GetExtension("SORT") != null);
                }
            }
            catch
            {
                sfs.sorting = false;
            }
            // The other three feature flags are set true without asking the server.
            sfs.searching = true;
            sfs.listing = true;
            sfs.deleting = true;
            return sfs;
        }

        public override void MoveEmailTo(Email email_being_moved, string destination_label_or_folder_name)
        {
            OutputHandler.SendMessage("Moving email to " + destination_label_or_folder_name, OutputHandler.MessageType.general);
            // GetFolders below takes the same lock on this thread, which Monitor allows.
            Imap cached_logged_on_imap_interface = GetCachedLoggedOnImapInterface();
            lock (mutex_using_cached_logged_on_imap_interface)
            {
                // Compares folder names exactly, case included; a missing folder is created before
                // the move.
                if (!this.GetFolders().Exists(x => x.Equals(destination_label_or_folder_name)))
                {
                    bool was_folder_created_ok = cached_logged_on_imap_interface.CreateFolder(destination_label_or_folder_name);
                }
                // The UID comes from the uid field of the email. The true argument makes the
                // value count as a UID, not a sequence number.
                bool was_move_successful = cached_logged_on_imap_interface.MoveMessages(email_being_moved.fields.GetValue(Email.UID_FIELD), true, destination_label_or_folder_name);
                bool was_delete_old_copy_successful = cached_logged_on_imap_interface.Expunge();//Expunge the move, meaning delete it from its old folder
            }
            OutputHandler.SendMessage("Success moving email to " + destination_label_or_folder_name, OutputHandler.MessageType.general);
        }

        /// <summary>
        /// Takes a UID relative to the configured inbox folder.
        /// </summary>
        public override void DeleteEmail(string email_uid)
        {
            Imap cached_logged_on_imap_interface = GetCachedLoggedOnImapInterface();
            lock (mutex_using_cached_logged_on_imap_interface)
            {
                // Selecting the folder first makes the UID refer to it even if another operation
                // selected a different folder on this connection.
                bool result = cached_logged_on_imap_interface.SelectFolder(inbox_imap_folder);
                // True marks email_uid as a UID. The message is only flagged as deleted until the
                // Expunge that follows removes it for good.
                bool result2 = cached_logged_on_imap_interface.DeleteMessages(email_uid, true);
                bool result3 = cached_logged_on_imap_interface.Expunge();
            }
        }

        protected override void OnFinishedProcessingABatchOfEmailsSpecific()
        {
            //Currently useless for this source
        }

        protected override void OnFinishedProcessingAnEmailSpecific()
        {
            //Currently useless for this source
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Each cleanup step has its own try, so a failure in one still lets the later steps run.
        /// </summary>
        protected override void DisposeSpecific()
        {
            try
            {
                // Clearing the dictionary without the lock; the timer is stopped right after so no
                // new scan starts.
                if (dictionary_of_email_uid_date_used_to_detect_new_emails != null)
                {
                    dictionary_of_email_uid_date_used_to_detect_new_emails.Clear();
                }
                if (imap_idling_detection_timer != null)
                {
                    imap_idling_detection_timer.Stop();
                }
            }
            catch { }
            try
            {
                lock (mutex_using_cached_logged_on_imap_interface)
                {
                    if (cached_imap_interface != null)
                    {
                        // Only a connected interface is disconnected, disposed and cleared; a
                        // disconnected one keeps its reference.
                        if (cached_imap_interface.IsConnected)
                        {
                            bool discon = cached_imap_interface.Disconnect();
                            cached_imap_interface.Dispose();
                            cached_imap_interface = null;
                        }
                    }
                }
            }
            catch { }
            try
            {
                lock (mutex_using_cached_logged_on_imap_interface_2)
                {
                    if (cached_imap_interface_2 != null)
                    {
                        if (cached_imap_interface_2.IsConnected)
                        {
                            bool discon = cached_imap_interface_2.Disconnect();
                            cached_imap_interface_2.Dispose();
                            cached_imap_interface_2 = null;
                        }
                    }
                }
            }
            catch { }
            try
            {
                if (imap_interface_for_idling != null)
                {
                    // IDLE is ended before the disconnect so the server sees the command finished
                    // before logout.
                    if (imap_interface_for_idling.IsIdle)
                    {
                        imap_interface_for_idling.StopIdle();
                        imap_interface_for_idling.EndIdle();
                    }
                    if (imap_interface_for_idling.IsConnected)
                    {
                        bool discon = imap_interface_for_idling.Disconnect();
                    }
                }
            }
            catch { }
            try
            {
                // The idle interface is disposed whether or not it was connected.
                if (imap_interface_for_idling != null)
                {
                    imap_interface_for_idling.Dispose();
                    imap_interface_for_idling = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// Does not throw exceptions.
        /// </summary>
        /// <returns></returns>
        private bool IsConnectionToServerAlive()
        {
            // Reports true only when the general connection exists, is connected, is logged in and
            // a NOOP round trip succeeds. It never opens a connection itself.
            lock (mutex_using_cached_logged_on_imap_interface)
            {
                if (cached_imap_interface != null)
                {
                    if (cached_imap_interface.IsConnected)
                    {
                        if (cached_imap_interface.IsLoggedIn)
                        {
                            try
                            {
                                cached_imap_interface.Noop();
                            }
                            catch
                            {
                                return false;
                            }
                            return true;
                        }
                    }
                }
                return false;
            }
        }

        /// <summary>
        /// Throws exception if the connection to the server fails.
        /// The result is cached until the connection is reset.
        /// </summary>
        /// <returns></returns>
        private bool IsImapIdlingSupported()
        {
            // The answer is cached after the first query; resetConnectionAndDisposeAllResources
            // clears it so the server is asked again after a reconnect.
            if (is_imap_idling_supported.HasValue)
            {
                return is_imap_idling_supported.Value;
            }
            Imap cached_logged_on_imap_interface = GetCachedLoggedOnImapInterface();
            lock (mutex_using_cached_logged_on_imap_interface)
            {
                // True when the server's capability list includes IDLE.
                is_imap_idling_supported = (cached_logged_on_imap_interface.GetExtension("IDLE") != null);
            }
            return is_imap_idling_supported.Value;
        }

        /// <summary>
        /// Throws exception if
        /// - The connection failed
        /// - or we can not authenticate with the given credentials
        /// </summary>
        /// <returns></returns>
        private Imap GetCachedLoggedOnImapInterface()
        {
            // Reuses the cached connection when it is connected, logged in and a NOOP does not
            // throw. Otherwise a new connection is built, connected, logged in and pointed at the
            // folder, all inside the lock.
            lock (mutex_using_cached_logged_on_imap_interface)
            {
                if (cached_imap_interface != null)
                {
                    if (cached_imap_interface.IsConnected)
                    {
                        if (cached_imap_interface.IsLoggedIn)
                        {
                            bool failed = false;
                            try
                            {
                                bool result = cached_imap_interface.Noop();
                            }
                            catch
                            {
                                failed = true;
                            }
                            if (!failed)
                            {
                                return cached_imap_interface;
                            }
                        }
                    }
                }
                // Any earlier object in this field is replaced by a new one here.
                cached_imap_interface = new Imap();
                if (secure_connection)
                {
                    cached_imap_interface.SslMode = SslStartupMode.OnConnect;
                }
                else
                {
                    cached_imap_interface.SslMode = SslStartupMode.Manual;
                }
                //Might throw if fails
                bool success_conn = cached_imap_interface.Connect(server_address, server_port);
                //Might throw if user has issues with no SSL and plaintext login or if he has issues with encrypted SSL and encrypted login
                cached_imap_interface.Login(user_name, password, AuthenticationMethods.Auto);

                //Can get email count now
                //folder_name could be "INBOX" or "INBOX.something.quiet.here" for example
                bool success_folder_selection = cached_imap_interface.SelectFolder(inbox_imap_folder);
                return cached_imap_interface;
            }
        }

        /// <summary>
        /// Throws exception if
        /// - The connection failed
        /// - or we can not authenticate with the given credentials
        /// </summary>
        /// <returns></returns>
        private Imap GetCachedLoggedOnImapInterface2()
        {
            // Same steps as GetCachedLoggedOnImapInterface, but on a separate connection and lock,
            // so long envelope downloads here do not hold up the general operations.
            lock (mutex_using_cached_logged_on_imap_interface_2)
            {
                if (cached_imap_interface_2 != null)
                {
                    if (cached_imap_interface_2.IsConnected)
                    {
                        if (cached_imap_interface_2.IsLoggedIn)
                        {
                            bool failed = false;
                            try
                            {
                                bool result = cached_imap_interface_2.Noop();
                            }
                            catch
                            {
                                failed = true;
                            }
                            if (!failed)
                            {
                                return cached_imap_interface_2;
                            }
                        }
                    }
                }
                cached_imap_interface_2 = new Imap();
                if (secure_connection)
                {
                    cached_imap_interface_2.SslMode = SslStartupMode.OnConnect;
                }
                else
                {
                    cached_imap_interface_2.SslMode = SslStartupMode.Manual;
                }
                //Might throw if fails
                bool success_conn = cached_imap_interface_2.Connect(server_address, server_port);
                //Might throw if user has issues with no SSL and plaintext login or if he has issues with encrypted SSL and encrypted login
                bool success_login = cached_imap_interface_2.Login(user_name, password, AuthenticationMethods.Auto);

                //Can get email count now
                //folder_name could be "INBOX" or "INBOX.something.quiet.here" for example
                bool success_folder_selection = cached_imap_interface_2.SelectFolder(inbox_imap_folder);
                return cached_imap_interface_2;
            }
        }

        /// <summary>
        /// Writes one UID per line to the given file; any error, such as a bad path, is ignored.
        /// </summary>
        private void exportUIDsToFile(List<long> uids, string filename)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (long n in uids)
                {
                    sb.Append(n.ToString() + Environment.NewLine);
                }
                System.IO.File.WriteAllText(filename, sb.ToString());
            }
            catch
            {

            }
        }

        /// <summary>
        /// String overload with the same format and error handling.
        /// </summary>
        private void exportUIDsToFile(List<string> uids, string filename)
        {
            try
            {
                StringBuilder sb = new StringBuilder();
                foreach (string n in uids)
                {
                    sb.Append(n + Environment.NewLine);
                }
                System.IO.File.WriteAllText(filename, sb.ToString());
            }
            catch
            {

            }
        }

        private void reportAboutNewEmails(ReportProgressFunc report_progress_func = null)
        {
            OutputHandler.SendMessage("SENDING -1 " + DebugGetSourceDescription() + "...", OutputHandler.MessageType.debug);
            // Without a filled dictionary every message would count as new, so the scan waits for
            // the next check to fill it.
            if (!is_initialized_dictionary_of_email_uid_date_used_to_detect_new_emails)
            {
                OutputHandler.SendMessage("SENDING -2 " + DebugGetSourceDescription() + " Cancelling because the dictionary of uid dates was not cleared yet", OutputHandler.MessageType.debug);
                return;
            }
            // All network work for the scan runs on the second connection under its lock, so a
            // timer scan and a full resync never overlap.
            Imap cached_logged_on_imap_interface_2 = GetCachedLoggedOnImapInterface2();
            lock (mutex_using_cached_logged_on_imap_interface_2)
            {
                try
                {
                    // Selecting the folder again refreshes the connection's view of the mailbox,
                    // so the listing below covers messages that arrived since the last select.
                    bool result = cached_logged_on_imap_interface_2.SelectFolder(inbox_imap_folder);
                    // EnvelopeParts.None fetches only the UIDs of all messages, which keeps this
                    // listing small.
                    EnvelopeCollection email_collection = cached_logged_on_imap_interface_2.DownloadEnvelopes("1:*", false, EnvelopeParts.None, 0);
                    List<string> list_of_new_uids = new List<string>();
                    // Disposal checks sit between network steps so a source being torn down does
                    // not enqueue work or change shared state.
                    if (IsBeingDisposedOrIsNotPartOfTheItemsTreeOrIsNotEnabled())
                    {
                        return;
                    }
                    lock (mutex_dictionary_of_email_uid_date_used_to_detect_new_emails)
                    {
                        foreach (Envelope env in email_collection)
                        {
                            // A UID counts as new when the dictionary lacks it. Example:
                            // dictionary holds 101 and 102, the server lists 101 to 104, so "103"
                            // and "104" are new.
                            if (!dictionary_of_email_uid_date_used_to_detect_new_emails.ContainsKey(env.Uid))
                            {
                                list_of_new_uids.Add(env.Uid.ToString());
                            }
                        }
                    }
                    if (IsBeingDisposedOrIsNotPartOfTheItemsTreeOrIsNotEnabled())
                    {
                        return;
                    }
                    if (list_of_new_uids.Count > 0)
                    {
                        string uids_str = list_of_new_uids.Select(x => x.ToString()).Aggregate((i, j) => i + "," + j);
                        // Fetches internal dates only for the new UIDs so they can be added to the
                        // dictionary.
                        EnvelopeCollection new_emails_env_data = cached_logged_on_imap_interface_2.DownloadEnvelopes(uids_str, true, EnvelopeParts.InternalDate, 0);

                        if (IsBeingDisposedOrIsNotPartOfTheItemsTreeOrIsNotEnabled())
                        {
                            return;
                        }
                        lock (mutex_dictionary_of_email_uid_date_used_to_detect_new_emails)
                        {
                            foreach (Envelope env in new_emails_env_data)
                            {
                                // Adding the new UIDs here means the next scan will not enqueue
                                // them again.
                                dictionary_of_email_uid_date_used_to_detect_new_emails.Add(env.Uid, env.DateReceived);
                            }
                            // Saves the whole dictionary so a restart within 30 minutes can
                            // restore it.
                            EmailSourcesStateKeeper.Report(this, serializeUidsAndDatesDictionary(dictionary_of_email_uid_date_used_to_detect_new_emails));
                        }
                        foreach (string uid in list_of_new_uids)
                        {
                            OutputHandler.SendMessage("SENDING 0 " + DebugGetSourceDescription() + " " + uid, OutputHandler.MessageType.debug);
                        }
                        // Hands the new UIDs to the base class queue, then raises the event that
                        // tells listeners the inbox list changed.
                        EnqueueEmails(list_of_new_uids, true);
                        OutputHandler.SendEvent(new Event()
                        {
                            ep_item_id = this.id,
                            event_type = EventType.inbox_email_list_changed
                        });
                    }
                    return;
                }
                catch (Exception exc)
                {
                    // Errors are only logged. The dictionary is left as it was, so the same
                    // messages are found again by the next scan.
                    OutputHandler.SendMessage("SENDING -1" + DebugGetSourceDescription() + " " + exc.Message, OutputHandler.MessageType.debug);
                    return;
                }
            }
        }

        private void startImapIdling()
        {
            // Each call opens a brand-new connection, separate from the two cached ones.
            Imap imap_interface_for_idling_temp = new Imap();
            // The handler reads raw server data on this connection and starts the detection timer
            // on EXISTS lines.
            imap_interface_for_idling_temp.DataReceived += this.Imap_interface_for_idling_temp_DataReceived;
            if (secure_connection)
            {
                imap_interface_for_idling_temp.SslMode = SslStartupMode.OnConnect;
            }
            else
            {
                imap_interface_for_idling_temp.SslMode = SslStartupMode.Manual;
            }
            //Might throw if fails
            bool success_conn = imap_interface_for_idling_temp.Connect(server_address, server_port);
            //Might throw if user has issues with no SSL and plaintext login or if he has issues with encrypted SSL and encrypted login
            bool success_login = imap_interface_for_idling_temp.Login(user_name, password, AuthenticationMethods.Regular | AuthenticationMethods.SaslPlain | AuthenticationMethods.SaslOAuth2);

            //folder_name could be "INBOX" or "INBOX.something.quiet.here" for example
            bool success_folder_selection = imap_interface_for_idling_temp.SelectFolder(inbox_imap_folder);

            //Activate IMAP idling
            var result = imap_interface_for_idling_temp.IdleAsync();

            // Up to 9 polls 500 ms apart, about 4.5 seconds in all; the first poll runs after the
            // first sleep.
            int tries = 0;
            bool idling_success = false;
            do
            {
                System.Threading.Thread.Sleep(500);
                idling_success = imap_interface_for_idling_temp.IsIdle;
                tries++;
                if (idling_success)
                {
                    break;
                }
            } while (tries < 9);
            if (!idling_success)
            {
                // When the new connection never idles it is dropped, and the current idle
                // interface stays unchanged.
                OutputHandler.SendMessage("SENDING 7", OutputHandler.MessageType.debug);
                imap_interface_for_idling_temp.Abort();
                imap_interface_for_idling_temp.Dispose();
                return;
            }

            // The old idle connection is taken down only after the new one is idling.
            if (imap_interface_for_idling != null)
            {
                //Tear apart if needed
                try
                {
                    if (imap_idling_detection_timer != null)
                    {
                        // Stopping the timer cancels a pending scan; the periodic check starts it
                        // again when it finishes.
                        imap_idling_detection_timer.Stop();
                    }
                    if (imap_interface_for_idling != null)
                    {
                        if (imap_interface_for_idling.IsIdle)
                        {
                            imap_interface_for_idling.StopIdle();
                            var ending_idle_success = imap_interface_for_idling.EndIdle();
                        }
                        if (imap_interface_for_idling.IsConnected)
                        {
                            bool discon = imap_interface_for_idling.Disconnect();
                        }
                        imap_interface_for_idling = null;
                    }
                }
                catch { }
            }
            // The new connection and its creation time become the reference for the five-minute
            // age test in the periodic check.
            imap_interface_for_idling = imap_interface_for_idling_temp;
            imap_interface_for_idling_creation_time = DateTime.Now;
        }

        private void Imap_interface_for_idling_temp_DataReceived(object sender, DataTransferEventArgs e)
        {
            // Decodes the raw bytes with the platform default encoding. Splitting on each of CR
            // and LF with empty entries removed yields one string per server line.
            string line_received = Encoding.Default.GetString(e.Data);
            // Group 1 holds the digits before EXISTS, so "* 23 EXISTS" gives "23". Because \d* may
            // match nothing, any line containing EXISTS matches.
            Regex re = new Regex(@"(\d*)\s*EXISTS");
            foreach (string line0 in line_received.Split("\r\n".ToCharArray(), StringSplitOptions.RemoveEmptyEntries))
            {
                var m = re.Match(line0);
                if (m.Success)
                {
                    OutputHandler.SendMessage("SENDING 6 " + DebugGetSourceDescription() + " New imap idling detection variable " + m.Groups[1].Value, OutputHandler.MessageType.debug);
                    // Starts the one-shot timer, and the scan runs about a second later on a
                    // thread-pool thread.
                    imap_idling_detection_timer.Start();
                }
            }
        }

        /// <summary>
        /// sync_state is a UID string. The method returns the UIDs that follow it in sequence
        /// order. Example: mailbox UIDs 5, 7, 9 and 12 with sync_state "7" give ["9","12"]. A UID
        /// not found in the mailbox, or any error, gives an empty list. The dictionary is not read
        /// or changed.
        /// </summary>
        public override List<string> GetEmailUidsSince(string sync_state)
        {
            OutputHandler.SendMessage("GetEmailUidsSince " + DebugGetSourceDescription() + " :", OutputHandler.MessageType.debug);
            Imap cached_logged_on_imap_interface_2 = GetCachedLoggedOnImapInterface2();
            lock (mutex_using_cached_logged_on_imap_interface_2)
            {
                try
                {
                    // Lists every message by sequence number and fetches only the UIDs.
                    EnvelopeCollection email_collection = cached_logged_on_imap_interface_2.DownloadEnvelopes("1:*", false, EnvelopeParts.None, 0);
                    List<string> list_of_new_uids = new List<string>();
                    bool found_state = false;
                    for (int i = 0; i < email_collection.Count; i++)
                    {
                        string uid = email_collection[i].Uid.ToString();
                        if (!found_state)
                        {
                            if (email_collection[i].Uid.ToString().Equals(sync_state))
                            {
                                found_state = true;
                                continue;
                            }
                        }
                        if (found_state)
                        {
                            list_of_new_uids.Add(uid);
                        }
                    }
                    return list_of_new_uids;
                }
                catch { }
            }
            return new List<string>();
        }

        /// <summary>
        /// Each step has its own try, so clearing one connection still happens when another step
        /// fails.
        /// </summary>
        private void resetConnectionAndDisposeAllResources()
        {
            try
            {
                // Forgetting the IDLE answer makes the next check ask the server again.
                is_imap_idling_supported = null;
            }
            catch { }
            try
            {
                lock (mutex_using_cached_logged_on_imap_interface)
                {
                    if (cached_imap_interface != null)
                    {
                        // Only a connected interface is disconnected and cleared; one already
                        // disconnected stays referenced, and GetCachedLoggedOnImapInterface
                        // replaces it on next use because it fails the IsConnected test.
                        if (cached_imap_interface.IsConnected)
                        {
                            bool discon = cached_imap_interface.Disconnect();
                            cached_imap_interface = null;
                        }
                    }
                }
            }
            catch { }
            try
            {
                lock (mutex_using_cached_logged_on_imap_interface_2)
                {
                    if (cached_imap_interface_2 != null)
                    {
                        if (cached_imap_interface_2.IsConnected)
                        {
                            bool discon = cached_imap_interface_2.Disconnect();
                            cached_imap_interface_2 = null;
                        }
                    }
                }
            }
            catch { }
            try
            {
                if (imap_idling_detection_timer != null)
                {
                    imap_idling_detection_timer.Stop();
                }
                // The idle connection leaves IDLE before disconnecting and is then dropped, so the
                // next check builds a new one.
                if (imap_interface_for_idling != null)
                {
                    if (imap_interface_for_idling.IsIdle)
                    {
                        imap_interface_for_idling.StopIdle();
                        var ending_idle_success = imap_interface_for_idling.EndIdle();
                    }
                    if (imap_interface_for_idling.IsConnected)
                    {
                        bool discon = imap_interface_for_idling.Disconnect();
                    }
                    imap_interface_for_idling = null;
                }
            }
            catch { }
        }

        /// <summary>
        /// If it could not deserialize, it returns an empty dictionary.
        /// Does not throw exceptions.
        /// </summary>
        /// <param name="s"></param>
        /// <returns></returns>
        private Dictionary<long, DateTime> deserializeUidsAndDatesDictionary(string s)
        {
            // Reads an XML list of UID and date pairs. A null or empty string, malformed XML or a
            // repeated UID all throw inside the try, and the result is then an empty dictionary
            // rather than part of the data.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<TupleOfLongAndDate>));
                List<TupleOfLongAndDate> list_of_uids_and_dates = new List<TupleOfLongAndDate>();
                using (StringReader sr = new StringReader(s))
                {
                    list_of_uids_and_dates = (serializer.Deserialize(sr) as List<TupleOfLongAndDate>);
                }
                // This local has the same name as the field but is a separate dictionary; the
                // field is changed only by the caller's assignment.
                Dictionary<long, DateTime> dictionary_of_email_uid_date_used_to_detect_new_emails = new Dictionary<long, DateTime>();
                foreach (var tuple in list_of_uids_and_dates)
                {
                    dictionary_of_email_uid_date_used_to_detect_new_emails.Add(tuple.n, tuple.date);
                }
                return dictionary_of_email_uid_date_used_to_detect_new_emails;
            }
            catch
            {
                return new Dictionary<long, DateTime>();
            }
        }

        /// <summary>
        /// If it could not serialize, it returns an empty string.
        /// Does not throw exceptions.
        /// </summary>
        /// <param name="dictionary_of_email_uid_date"></param>
        /// <returns></returns>
        private string serializeUidsAndDatesDictionary(Dictionary<long, DateTime> dictionary_of_email_uid_date)
        {
            // Writes the dictionary as an XML list of UID and date pairs in enumeration order;
            // deserializeUidsAndDatesDictionary reads the same format.
            try
            {
                XmlSerializer serializer = new XmlSerializer(typeof(List<TupleOfLongAndDate>));
                List<TupleOfLongAndDate> list_of_uids_and_dates = new List<TupleOfLongAndDate>();
                foreach (var pair in dictionary_of_email_uid_date)
                {
                    var tuple = new TupleOfLongAndDate();
                    tuple.n = pair.Key;
                    tuple.date = pair.Value;
                    list_of_uids_and_dates.Add(tuple);
                }
                using (StringWriter sw = new StringWriter())
                {
                    serializer.Serialize(sw, list_of_uids_and_dates);
                    return sw.ToString();
                }
            }
            catch
            {
                return "";
            }
        }

        /// <summary>
        /// XmlSerializer handles this type because it is public, has public fields and a
        /// parameterless constructor. n holds a UID and date its internal date.
        /// </summary>
        public class TupleOfLongAndDate
        {
            public long n;
            public DateTime date;
        }

        /// <summary>
        /// Does not throw exceptions.
        /// </summary>
        /// <param name="state"></param>
        private void onSyncIntervalTimerElapsed(Object state, ElapsedEventArgs e)
        {
            // Errors from the scan are swallowed so a failed scan does not escape the timer
            // thread.
            try
            {
                reportAboutNewEmails(null);
            }
            catch { }
        }

        /// <summary>
        /// Does not throw exceptions.
        /// </summary>
        /// <param name="source"></param>
        private void ImapIdlingDetectionTimerEventFunc(object source, ElapsedEventArgs e)
        {
            // Errors from the scan are swallowed so a failed scan does not escape the timer
            // thread.
            try
            {
                reportAboutNewEmails(null);
            }
            catch { }
        }

        /// <summary>
        /// True when the dictionary lacks the UID. The lock is not taken here because its caller
        /// already holds it.
        /// </summary>
        private bool isUidNew(long x)
        {
            return !dictionary_of_email_uid_date_used_to_detect_new_emails.ContainsKey(x);
        }

        //Throws exception
        private Tuple<List<string>, int> getListOfEmailUidsOptimized(int page_number, int emails_per_page, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct)
        {
            try
            {
                // The full UID listing runs on the second connection, so the general connection
                // stays free meanwhile.
                Imap cached_logged_on_imap_interface_data = GetCachedLoggedOnImapInterface2();

                report_progress_func(0, "Completing the check for optimized searching...");

                lock (mutex_using_cached_logged_on_imap_interface_2)
                {
                    report_progress_func(0, "Getting the whole list of email UIDs...");
                    EnvelopeCollection email_collection;
                    // Lists every message by sequence number with UIDs only, asynchronously so
                    // cancellation can be checked while it runs.
                    Task<EnvelopeCollection> download_task = cached_logged_on_imap_interface_data.DownloadEnvelopesAsync("1:*", false, EnvelopeParts.None, 0);
                    // Before each 500 ms sleep the cancellation callback is checked; Abort on
                    // cancel makes the task fault, which ends the loop.
                    do
                    {
                        if (is_task_cancelled_funct())
                        {
                            cached_logged_on_imap_interface_data.Abort();
                        }
                        System.Threading.Thread.Sleep(500);
                        if (download_task.IsCompleted)
                        {
                            break;
                        }
                    } while (!download_task.IsFaulted);
                    // A faulted download gives an empty page with a total of 0 rather than an
                    // exception.
                    if (!download_task.IsFaulted)
                    {
                        email_collection = download_task.Result;
                    }
                    else
                    {
                        email_collection = new EnvelopeCollection();
                    }

                    List<long> sorted_emails = new List<long>();
                    // Reversing the sequence order puts the most recently added message first, and
                    // that order is used here as newest-first.
                    email_collection.Reverse();

                    foreach (Envelope env in email_collection)
                    {
                        sorted_emails.Add(env.Uid);
                    }

                    // Pages count from 1. Page 3 with 20 per page skips 40 and takes 20. Page 0
                    // gives a negative skip, which Skip treats as 0, the same as page 1.
                    int skip_some_emails = emails_per_page * (page_number - 1);
                    // The second item is the total message count in the folder, used by callers
                    // for page counts.
                    return new Tuple<List<string>, int>(sorted_emails.Skip(skip_some_emails).Take(emails_per_page).Select(x => x.ToString()).ToList().Select(x => x.ToString()).ToList(), email_collection.Count);
                }
            }
            catch
            {
                throw;
            }
        }

        //Throws exception
        private Tuple<List<string>, int> getListOfEmailUidsUnoptimized(string search_query, EmailSortOrder sort_order, int page_number, int emails_per_page, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct)
        {
            try
            {
                // The search runs on the second connection under its lock.
                Imap cached_logged_on_imap_interface = GetCachedLoggedOnImapInterface2();

                report_progress_func(0, "Completing the check for optimized searching...");
                lock (mutex_using_cached_logged_on_imap_interface_2)
                {
                    if (String.IsNullOrWhiteSpace(search_query))
                    {
                        report_progress_func(0, "Getting the whole list of email UIDs...");
                    }
                    else
                    {
                        report_progress_func(0, "Searching...");
                    }

                    string extra_filter_options = null;
                    if (!String.IsNullOrEmpty(search_query))
                    {
                        // Searches header and body text for the query, sent as an IMAP literal so
                        // quotes and non-ASCII text survive. A query of only spaces still takes
                        // this branch.
                        extra_filter_options = "TEXT " + ImapUtils.ToLiteral(search_query);
                    }

                    // With SORT the server searches and orders in one step; without it the client
                    // sorts by internal date.
                    if (cached_logged_on_imap_interface.GetExtension("SORT") != null)
                    {
                        //Server supports sorting
                        string sort_type;
                        // Four orders map to SORT criteria; any other value falls back to DATE,
                        // oldest first.
                        switch (sort_order)
                        {
                            case EmailSortOrder.by_date_ascending:
                                {
                                    sort_type = "DATE";
                                    break;
                                }
                            case EmailSortOrder.by_date_descending:
                                {
                                    sort_type = "REVERSE DATE";
                                    break;
                                }
                            case EmailSortOrder.by_sender_address_ascending:
                                {
                                    sort_type = "FROM";
                                    break;
                                }
                            case EmailSortOrder.by_sender_address_descending:
                                {
                                    sort_type = "REVERSE FROM";
                                    break;
                                }
                            default:
                                {
                                    sort_type = "DATE";
                                    break;
                                }
                        }

                        UidCollection uids;
                        try
                        {
                            // The true argument asks for UIDs; the search text is declared as
                            // UTF-8.
                            Task<MessageIndexCollection> sorted_search_task = cached_logged_on_imap_interface.SortedSearchAsync(true, extra_filter_options, "UTF-8", sort_type);
                            // Waits in 500 ms steps until the task completes or faults;
                            // cancellation aborts the connection, which ends the task.
                            do
                            {
                                if (is_task_cancelled_funct())
                                {
                                    cached_logged_on_imap_interface.Abort();
                                }
                                System.Threading.Thread.Sleep(500);
                            } while (!sorted_search_task.IsCompleted && !sorted_search_task.IsFaulted);
                            // A faulted task yields an empty UID list rather than an exception.
                            if (!sorted_search_task.IsFaulted)
                            {
                                uids = (UidCollection)sorted_search_task.Result;
                            }
                            else
                            {
                                uids = new UidCollection();
                            }
                        }
                        catch (MailBeeImapNegativeResponseException exc)
                        {
                            // A negative reply mentioning CHARSET is retried without a charset;
                            // any other negative reply is rethrown.
                            if (exc.Message.IndexOf("CHARSET", StringComparison.InvariantCultureIgnoreCase) >= 0)
                            {
                                //CHARSET is not supported, so search the dumb way
                                Task<MessageIndexCollection> sorted_search_task = cached_logged_on_imap_interface.SortedSearchAsync(true, extra_filter_options, null, sort_type);
                                do
                                {
                                    if (is_task_cancelled_funct())
                                    {
                                        cached_logged_on_imap_interface.Abort();
                                    }
                                    System.Threading.Thread.Sleep(500);
                                } while (!sorted_search_task.IsCompleted && !sorted_search_task.IsFaulted);
                                if (!sorted_search_task.IsFaulted)
                                {
                                    uids = (UidCollection)sorted_search_task.Result;
                                }
                                else
                                {
                                    uids = new UidCollection();
                                }
                            }
                            else
                            {
                                throw;
                            }
                        }

                        // The server has already ordered the UIDs, so only paging remains.
                        List<long> sorted_emails = uids.ToArray().ToList();

                        int skip_some_emails = emails_per_page * (page_number - 1);
                        List<string> email_uids = sorted_emails.Skip(skip_some_emails).Take(emails_per_page).Select(x => x.ToString()).ToList();
                        if (String.IsNullOrWhiteSpace(search_query))
                        {
                            report_progress_func(100, "Downloaded the whole list of email UIDs");
                        }
                        else
                        {
                            report_progress_func(100, "Done");
                        }
                        // The total counts every match, not just the page.
                        return new Tuple<List<string>, int>(email_uids, uids.Count);
                    }
                    else
                    {
                        // Without SORT, dates come from the shared dictionary, and only UIDs
                        // missing from it are fetched.
                        lock (mutex_dictionary_of_email_uid_date_used_to_detect_new_emails)
                        {
                            UidCollection email_uids;
                            try
                            {
                                // Returns all matching UIDs as a UidCollection in server order.
                                email_uids = (UidCollection)cached_logged_on_imap_interface.Search(true, extra_filter_options, "UTF-8");
                            }
                            catch (MailBeeImapNegativeResponseException exc)
                            {
                                if (exc.Message.IndexOf("CHARSET", StringComparison.InvariantCultureIgnoreCase) >= 0)
                                {
                                    //CHARSET is not supported, so search the dumb way
                                    email_uids = (UidCollection)cached_logged_on_imap_interface.Search(true, extra_filter_options, null);
                                }
                                else
                                {
                                    throw;
                                }
                            }

                            List<long> sorted_uids = email_uids.ToArray().ToList();
                            // The query is lazy, so isUidNew runs again at Count and at Aggregate,
                            // both while the dictionary lock is held.
                            IEnumerable<string> filtered_uids = sorted_uids.Where(x => isUidNew(x)).Select(x => x.ToString());

                            Dictionary<long, DateTime> uids_dates = new Dictionary<long, DateTime>();
                            lock (mutex_dictionary_of_email_uid_date_used_to_detect_new_emails)
                            {
                                // Works on a copy so the dates fetched below do not enter the
                                // shared dictionary; reportAboutNewEmails still treats those
                                // messages as new.
                                uids_dates = new Dictionary<long, DateTime>(dictionary_of_email_uid_date_used_to_detect_new_emails);
                            }
                            if (filtered_uids.Count() > 0)
                            {
                                string uids_str = filtered_uids.Aggregate((i, j) => i.ToString() + "," + j);
                                // Fetches internal dates, by UID, only for matches the dictionary
                                // lacks.
                                EnvelopeCollection new_emails_env_data = cached_logged_on_imap_interface.DownloadEnvelopes(uids_str, true, EnvelopeParts.InternalDate, 0);
                                foreach (Envelope env in new_emails_env_data)
                                {
                                    uids_dates.Add(env.Uid, env.DateReceived);
                                }
                            }
                            Dictionary<long, DateTime> emails_sorted = new Dictionary<long, DateTime>();
                            // Orders by internal date, newest first, whatever sort_order was asked
                            // for. Matches without a known date are dropped.
                            var emails_sorted2 = sorted_uids.Where(x => uids_dates.ContainsKey(x)).OrderByDescending(x => uids_dates[x]);
                            int skip_some_emails = emails_per_page * (page_number - 1);
                            List<string> email_uids_final = emails_sorted2.Skip(skip_some_emails).Take(emails_per_page).Select(x => x.ToString()).ToList();
                            if (String.IsNullOrWhiteSpace(search_query))
                            {
                                report_progress_func(100, "Downloaded the whole list of email UIDs");
                            }
                            else
                            {
                                report_progress_func(100, "Done");
                            }
                            // The total is the number of search matches, which can exceed the
                            // number of UIDs that could be dated and paged.
                            return new Tuple<List<string>, int>(email_uids_final, email_uids.Count);
                        }
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
