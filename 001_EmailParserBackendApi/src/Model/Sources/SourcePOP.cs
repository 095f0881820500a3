/*
 * Reads mail from a POP3 mailbox for the base Source class. It keeps one cached, logged-in Pop3
 * connection and an in-memory map from message UID to the server's current message number. Every
 * method that touches the server reads or rebuilds that pair under one shared lock object.
 * New-mail checks compare a fresh UIDL listing against the map and queue unseen UIDs. Listing,
 * header download, full download and deletion all turn UIDs into message numbers through the map.
 * Only the connection settings are serialized; the connection and the map are recreated after
 * deserialization and cleared on dispose.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;
using System.Linq;
using System.Runtime.Serialization;
using MailBee;
using MailBee.Mime;
using MailBee.Pop3Mail;
using MailBee.Security;
using EmailParserBackendApi.InternalServices;


namespace EmailParserBackendApi.Model.Sources
{
    [Serializable]
    [DataContract]
    public class SourcePOP : Source
    {
        /// <summary>
        /// Time of the last fresh login. GetLoggedInPop3Interface reuses the cached connection only
        /// while less than 30 seconds have passed since this time.
        /// </summary>
        [IgnoreDataMember]
        [System.Xml.Serialization.XmlIgnore]
        private DateTime? last_cached_pop_interface_login = null;
        /// <summary>
        /// A single shared connection. Callers reach it through GetLoggedInPop3Interface while
        /// holding the mutex below, and DisposeSpecific disconnects and clears it.
        /// </summary>
        [IgnoreDataMember]
        [System.Xml.Serialization.XmlIgnore]
        private Pop3 cached_pop_interface = null;

        [DataMember] public string server_address { get; set; } = "";
        /// <summary>
        /// This value goes to Connect unchanged. In this class use_default_port is only copied
        /// between sources and never changes the port used.
        /// </summary>
        [DataMember] public int server_port { get; set; } = 995;
        [DataMember] public string user_name { get; set; } = "";
        [DataMember] public string password { get; set; } = "";
        [DataMember] public bool secure_connection { get; set; } = true;
        [DataMember] public bool use_default_port { get; set; } = true;

        /// <summary>
        /// Maps UID to the POP3 message number; numbers shift after deletes, so the map is
        /// renumbered after each delete and on each check.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [IgnoreDataMember]
        private Dictionary<string, int> uids_index_dict = new Dictionary<string, int>();  

        /// <summary>
        /// Stays false until the first successful check fills the map. DisposeSpecific sets it back
        /// to false, so the next check rebuilds the map without queuing anything.
        /// </summary>
        [System.Xml.Serialization.XmlIgnore]
        [IgnoreDataMember]
        private bool uids_index_dict_built = false;

        /// <summary>
        /// Guards the cached connection and the UID map together. Methods that already hold it and
        /// then call GetUidsAndIndeciesDict re-enter it, which a C# lock allows on the same thread.
        /// </summary>
        [IgnoreDataMember]
        [System.Xml.Serialization.XmlIgnore]
        private object mutex_using_cached_logged_in_pop_interface_and_or_the_uids_index_dict = new object();

        public SourcePOP() : base() {}

        /// <summary>
        /// The first check only builds the UID map and nothing is enqueued; later checks queue the
        /// UIDs that are not in the map yet.
        /// </summary>
        protected override void CheckForNewEmailsAndUpdateStatusIfRequiredSpecific()
        {
            // Any failure is recorded in the status text and the consecutive-error counter instead
            // of reaching the caller.
            try
            {
                lock (this.mutex_using_cached_logged_in_pop_interface_and_or_the_uids_index_dict)
                {
                    if (!this.uids_index_dict_built)
                    {
                        this.SetStatus("Creating connection");
                        bool error_logging_in = false;
                        lock (this.mutex_using_cached_logged_in_pop_interface_and_or_the_uids_index_dict)
                        {
                            Pop3 l = this.GetLoggedInPop3Interface();
                            // If connect or login fails, the map stays unbuilt, so the next check
                            // tries the first build again.
                            error_logging_in = !(l.IsConnected && l.IsLoggedIn);
                        }
                        if (!error_logging_in)
                        {
                            this.SetStatus("Authenticated, looking for new emails");
                            // Every UID already on the server is recorded as known, so existing
                            // mail is never queued by this first pass.
                            this.uids_index_dict = this.GetUidsAndIndeciesDict();
                            this.uids_index_dict_built = true;
                        }
                    }
                    else
                    {
                        // New UIDs are those absent from the map; the map then takes the server's
                        // current numbers, dropping UIDs that are gone.
                        Dictionary<string, int> current = this.GetUidsAndIndeciesDict();
                        this.SetStatus("Authenticated, looking for new emails");
                        // For example, with map {a:1, b:2} and server {b:1, c:2}, d is [c] and the
                        // map becomes {b:1, c:2}.
                        var d = current.Where((x) => !this.uids_index_dict.ContainsKey(x.Key)).ToList();
                        this.uids_index_dict = current;
                        if( d.Count > 0 )
                        {
                            // Only the UIDs are queued. The event then tells listeners, by this
                            // source's id, that the inbox list changed.
                            this.EnqueueEmails(d.Select((x) => x.Key).ToList(), true);
                            OutputHandler.SendEvent(new Event()
                            {
                                ep_item_id = this.id,
                                event_type = EventType.inbox_email_list_changed
                            });
                        }
                    }
                }
            }
            catch(Exception e)
            {
                this.SetStatus("Error: " + e.Message);
                this.consecutive_check_for_new_email_errors.Increment();
            }
        }

        private Pop3 GetLoggedInPop3Interface()
        {
            /* Reuse connectioni if it is open, else make a new one, return it and store it. */
            try
            {
                // Reuse requires three things: the connection is open, NOOP succeeds and the last
                // login was under 30 seconds ago. For example, a login at 10:00:00 is reused at
                // 10:00:20 but replaced at 10:00:31.
                if (this.cached_pop_interface != null && this.cached_pop_interface.IsConnected)
                {
                    if (this.cached_pop_interface.Noop2())
                    {
                        if (this.last_cached_pop_interface_login != null)
                        {
                            if ( (DateTime.Now - this.last_cached_pop_interface_login.Value) < new TimeSpan(0, 0, 30) )
                            {
                                return this.cached_pop_interface;
                            }
                        }
                        this.cached_pop_interface.Disconnect();
                        this.cached_pop_interface.Dispose();
                    }
                }
            } catch { }

            /* Set that we last logged in just now. */
            this.last_cached_pop_interface_login = DateTime.Now;

            /* Make a new POP3 interface. */
            this.cached_pop_interface = new Pop3();

            // Nothing is preloaded at login. UIDs and headers are fetched on demand by the
            // callers.
            this.cached_pop_interface.InboxPreloadOptions = Pop3InboxPreloadOptions.None;

            if (this.secure_connection)
            {
                // OnConnect starts TLS as soon as the socket opens. Manual leaves the session
                // unencrypted unless TLS is started explicitly.
                this.cached_pop_interface.SslMode = SslStartupMode.OnConnect;
            }
            else
            {
                this.cached_pop_interface.SslMode = SslStartupMode.Manual;
            }

            // The results of Connect and Login stay in locals. The first check tests IsConnected
            // and IsLoggedIn instead, and other callers rely on later commands throwing.
            bool r = this.cached_pop_interface.Connect(this.server_address, this.server_port);

            if (this.secure_connection)
            {
                // Over TLS the library picks the authentication method; over a plain connection
                // the Regular method is used.
                bool o = this.cached_pop_interface.Login(this.user_name, this.password, AuthenticationMethods.Auto);
            }
            else
            {
                bool o = this.cached_pop_interface.Login(this.user_name, this.password, AuthenticationMethods.Regular);

            }

            return this.cached_pop_interface;

        }

        /// <summary>
        /// Forwards raw protocol bytes as debug messages. The "C:" prefix marks client-sent data,
        /// and received data is sent without a prefix.
        /// </summary>
        private void cached_pop_interface_OnDataSent(object sender, DataTransferEventArgs e)
        {
           ulong m = OutputHandler.SendMessage($"C:{Encoding.Default.GetString(e.Data)}", 
                                                OutputHandler.MessageType.debug);
        }

        private void cached_pop_interface_OnDataReceived(object sender, DataTransferEventArgs e)
        {
            ulong m = OutputHandler.SendMessage(Encoding.Default.GetString(e.Data), 
                                                OutputHandler.MessageType.debug);
        }

        /* Returns a dictionary of uids and indexes. */
        private Dictionary<string, int> GetUidsAndIndeciesDict()
        {
            lock (this.mutex_using_cached_logged_in_pop_interface_and_or_the_uids_index_dict)
            {

                /* Get cached interface. */
                Pop3 p = this.GetLoggedInPop3Interface();

                /* Execute UidL command - returns a collection of blank lined seperated matches of indecies
                 * followed by uids. We iterate over that. */
                Dictionary<string, int> uids_indecies_dict = new Dictionary<string, int>();
                // UIDL is sent as a multi-line command, so the whole response body can be read
                // back for parsing.
                bool b = p.ExecuteCustomCommand("UIDL", true);
                // Matches a message number, one space, then 1 to 70 printable ASCII characters as
                // the UID. For example, "3 abc123" gives number 3 and UID "abc123".
                Regex rx = new Regex(@"(\d+) ([<>@\.\x21-\x7E]{1,70})");
                // Splitting on both CR and LF with empties removed yields one entry per
                // CRLF-terminated line.
                string[] un = p.GetServerResponse().Split(new char[]{ '\n', '\r' }, 
                                                           StringSplitOptions.RemoveEmptyEntries);

                (string curr_most_recent_uid, int curr_most_recent_number) di = ("", 0);
                foreach (string a in un)
                {
                    Match m = rx.Match(a);
                    if (m.Success)
                    {
                        // A number that fails to parse, or a UID seen twice, is skipped; a
                        // repeated UID keeps its first number.
                        try
                        {
                            int n = int.Parse(m.Groups[1].Value);
                            uids_indecies_dict.Add(m.Groups[2].Value, n);
                            if( n > di.curr_most_recent_number)
                            {
                                di = (m.Groups[2].Value, n);
                            }
                        } catch { }
                    }
                } 
                return uids_indecies_dict;
            };
        }

        protected override Email GetEmailFromUidSpecific(string uid)
        {
            try
            {
                lock (this.mutex_using_cached_logged_in_pop_interface_and_or_the_uids_index_dict)
                {
                    Pop3 p = this.GetLoggedInPop3Interface();
                    // A UID that was deleted, or not yet seen by a check, has no number, so the
                    // download is refused.
                    if (!this.uids_index_dict.ContainsKey(uid))
                    {
                        throw new Exception($"Error means have no uid {uid} on server, it could have been deleted (will fail).");
                    }

                    // Downloads by the number the map holds, which relies on the map matching the
                    // numbering of the current session.
                    return new Email(p.DownloadEntireMessage(this.uids_index_dict[uid]), uid, this);
                };
            }
            catch
            {
                throw;
            }
        }

        protected override void CheckThatWeHaveTheEssentialParametersSpecific()
        {
             // The checks run in order, and the first missing parameter throws with its own
             // message.
             if (this.name == null || !Regex.IsMatch(this.name, "[A-z0-9 ,\\-]+"))
                throw new Exception("Sources require a name.");
             if (this.server_address == null || String.IsNullOrEmpty(this.server_address))
                throw new Exception("POP sources require a server address.");
             if (this.user_name == null || String.IsNullOrEmpty(this.user_name))
                throw new Exception("POP sources require a username to log in.");
             if (this.password == null || String.IsNullOrEmpty(this.password))
                throw new Exception("POP sources require a password to log in.");
        }

        protected override void OnDeserializedSpecific()
        {
            /* Locks onto cache. */
            if (this.mutex_using_cached_logged_in_pop_interface_and_or_the_uids_index_dict == null)
            {
                this.mutex_using_cached_logged_in_pop_interface_and_or_the_uids_index_dict = new object();
            }

            if ( this.uids_index_dict == null )
            {
                this.uids_index_dict = new Dictionary<string, int>();
            }
        }

        protected override void TakeOtherEmailSourceSettingsSpecific(Source old_email_source)
        {
            // A source of another type copies nothing. The connection and the map are never
            // copied, only the settings.
            if( this.GetType() != old_email_source.GetType() )
            {
                return;
            }

            SourcePOP old_source = old_email_source as SourcePOP;

            this.server_address = old_source.server_address;
            this.server_port = old_source.server_port;
            this.user_name = old_source.user_name;
            this.password = old_source.password;
            this.secure_connection = old_source.secure_connection;
            this.use_default_port = old_source.use_default_port;
        }

        public override Tuple<List<string>, int> GetListOfEmailUidsSpecific(string search_query, EmailSortOrder sort_order, int page_number, int emails_per_page, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct)
        {
            try
            {
                lock (this.mutex_using_cached_logged_in_pop_interface_and_or_the_uids_index_dict)
                {

                    List<string> emails = new List<string>();

                    // Zero-based offset; for example, page 2 with 20 per page starts at 20.
                    int start_from = (page_number-1) * emails_per_page;

                    // UIDs are reversed so the highest numbered come first; the total counts this
                    // fresh list.
                    string[] uids = this.GetLoggedInPop3Interface().GetMessageUids();
                    // search_query and sort_order are not used. For example, with 45 UIDs, page 2
                    // of 20 gives the 25th through the 6th in server order, and the total is 45.
                    return new Tuple<List<string>, int>(uids.Reverse().Skip(start_from).Take(emails_per_page).Select(x => x.ToString()).ToList(), uids.Length);
                };
            }
            catch
            {
                throw;
            }
        }

        public override void MoveEmailTo(Email email_being_moved, string label_or_folder_name)
        {
            // Only reports an error message; nothing changes on the server.
            ulong m = OutputHandler.SendMessage("Can't move POP3 emails. POP3 is one way direction only.", OutputHandler.MessageType.error);
        }

        public override List<BriefEmail> GetListOfBriefEmailsSpecific(List<string> uids, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct)
        {
            try
            {
                lock (this.mutex_using_cached_logged_in_pop_interface_and_or_the_uids_index_dict)
                {
                    /* We download messages from the index - so we need to map the uids passed in to indexes. That is what this
                     * bit does. */
                    List<int> pop3_indexes = new List<int>();
                    Dictionary<int, string> index_uid_dict = new Dictionary<int, string>();
                    // UIDs missing from the map are skipped, so fewer brief emails than requested
                    // can come back.
                    foreach (string ui in uids)
                    {
                        if( this.uids_index_dict.ContainsKey(ui) )
                        {
                            pop3_indexes.Add(this.uids_index_dict[ui]);
                            index_uid_dict.Add(this.uids_index_dict[ui], ui);
                        }
                    }

                    /* Now make groups of these where they are consequtive so we can just download the headers (via index). */
                    List<Tuple<int, int>> consuquitive_groups = this.GetConsequtiveGroupsFor(pop3_indexes);

                    /* Now loop over these groups - and download in batches if we can. */
                    Pop3 p = this.GetLoggedInPop3Interface();
                    List<BriefEmail> emails = new List<BriefEmail>();

                    foreach (Tuple<int, int> index in consuquitive_groups)
                    {
                        /* Can throw exception. */
                        MailMessageCollection mm = p.DownloadMessageHeaders(index.Item1, (index.Item2 - index.Item1) + 1);
                        foreach (MailBee.Mime.MailMessage m in mm)
                        {
                            string from;
                            // Prefers the sender's display name and falls back to the bare
                            // address.
                            if (String.IsNullOrWhiteSpace(m.From.DisplayName))
                            {
                                from = m.From.Email;
                            }
                            else
                            {
                                from = m.From.DisplayName;
                            }

                            emails.Add(new BriefEmail()
                            {
                                uid = index_uid_dict[m.IndexOnServer],
                                subject = m.Subject,
                                from = from,
                                sent_date_time = m.Date,
                                email_source_id = this.id
                            });
                        }

                    }

                    return emails;
                }
            }
            catch
            {
                throw;
            }
        }

        protected override void DisposeSpecific()
        {
            try
            {
                // Disconnects if still open, disposes the connection and empties the map. Any
                // error is ignored so that disposal always completes.
                lock (this.mutex_using_cached_logged_in_pop_interface_and_or_the_uids_index_dict)
                {
                    if (this.cached_pop_interface != null)
                    {
                        if (this.cached_pop_interface.IsConnected)
                        {
                            bool b = this.cached_pop_interface.Disconnect();
                        }
                        this.cached_pop_interface.Dispose();
                        this.cached_pop_interface = null;
                    }
                    this.uids_index_dict.Clear();
                    this.uids_index_dict_built = false;

                }
            }
            catch { }
        }

        /* The breaks the input list down into consuquitve groups of indexes for downloading, returns a
         * list of Tuples with the start and end positions of the group. */
        private List<Tuple<int, int>> GetConsequtiveGroupsFor(List<int> input)
        {
            /* Sorted intermediary array. */
            var sorted_int_arr = input.OrderBy(x => x).ToArray();
            // Sorting lets each run be found by counting upward from its smallest member.
            List<Tuple<int, int>> consequitive_groups = new List<Tuple<int, int>>();

            for (int i = 0; i < sorted_int_arr.Length; ++i)
            {
                int start_number = sorted_int_arr[i];
                int group_length = 0;
                int offset = start_number;
                // Walks upward while the next number is present, using a linear search. For
                // example, in [3, 4, 5, 7], starting at 3 finds 3, 4 and 5 but not 6, so the
                // length is 3.
                while (Array.IndexOf(sorted_int_arr, offset) != -1)
                {
                    group_length = group_length + 1;
                    offset = offset + 1;
                }

                /* If not zero add a consequtive group. */
                if (group_length != 0)
                { 
                    // The range ends at the last element of the run, for example sorted[2] = 5 for
                    // the run starting at 3.
                    consequitive_groups.Add(new Tuple<int, int>(start_number, 
                                                                sorted_int_arr[(i + group_length)-1]));
                      // Jumps past the run's members; the loop's own increment then lands on the
                      // next run's start, such as 7.
                      i = i + (group_length - 1);
                }
            }

            return consequitive_groups;
        }

        public override SourceFeatureSet GetSupportedFeatures()
        {
            // Searching and sorting are reported as unsupported, matching the listing method,
            // which ignores both.
            return new SourceFeatureSet
            {
                searching = false,
                sorting = false,
                listing = true,
                deleting = true
            };
        }

        public override void DeleteEmail(string email_uid)
        {
            lock (this.mutex_using_cached_logged_in_pop_interface_and_or_the_uids_index_dict)
            {
                /* Get logged in pop 3 interface. */
                Pop3 p = this.GetLoggedInPop3Interface();

                // An unknown UID throws before any command is sent.
                if (!this.uids_index_dict.ContainsKey(email_uid))
                {
                    throw new Exception("Delete email failed, can't get the index for that uid.");
                }
                int email_index = this.uids_index_dict[email_uid];

                /* Call delete on it, this also catches if we can't. */
                bool b = p.DeleteMessage(email_index);
                /* Close is required for the delete to out - so disconnect. */
                bool c = this.cached_pop_interface.Disconnect();

                // Known UIDs take the numbers of the new connection; UIDs new to the map are left
                // for the next check to queue.
                this.uids_index_dict = this.GetUidsAndIndeciesDict().Where((x) => this.uids_index_dict.ContainsKey(x.Key)).ToDictionary((x) => x.Key, (x) => x.Value);
            }
        }

        public override List<string> GetEmailUidsSince(string sync_state)
        {
            lock (this.mutex_using_cached_logged_in_pop_interface_and_or_the_uids_index_dict)
            {
                try
                {
                    Pop3 p = this.GetLoggedInPop3Interface();
                    if (p.IsConnected && p.IsLoggedIn)
                    {
                        // Finds the message number currently holding the sync UID, then lists the
                        // UIDs of every higher-numbered message.
                        int sync_state_index = this.cached_pop_interface.GetMessageIndexFromUid(sync_state);
                        int mails_number = this.cached_pop_interface.InboxMessageCount;

                        // For example, a sync UID at number 4 of 10 returns the UIDs for 5 to 10.
                        // A sync UID at the last number, or a result of zero or less, returns
                        // nothing.
                        if (sync_state_index <= 0 || sync_state_index >= mails_number)
                            return new List<string>();

                        List<string> found_mails = new List<string>();
                        for (int i = sync_state_index + 1; i <= mails_number; ++i)
                        {
                            string uid = p.GetMessageUidFromIndex(i);
                            if (uid != null)
                            {
                                found_mails.Add(uid);
                            }
                        }

                        return found_mails;
                    }
                    // Failing to log in, or any error, gives an empty list rather than an
                    // exception.
                    return new List<string>();
                }
                catch
                {
                    return new List<string>();
                }
            }
        }

        protected override void OnFinishedProcessingABatchOfEmailsSpecific()
        {

        }

        protected override void OnFinishedProcessingAnEmailSpecific()
        {

        }

        public override int GetPageNumberForEmailSpecific(string search_query, EmailSortOrder sort_order, string email_uid)
        {
            // Always returns page 1 for any email, since this source supports neither searching
            // nor sorting.
            return 1;
        }
    }
}
