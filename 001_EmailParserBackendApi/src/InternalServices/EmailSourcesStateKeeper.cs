/*
 * Keeps a record for each email source id holding the last known sync state or email, the pending
 * processing queue and the folder being read, and persists these records as XML in a folder named
 * after the entry assembly version. Initialize loads the file. Each Report overload replaces a
 * source's record, carries forward the half it was not given, drops records whose ids no longer
 * appear in ItemsStore.sources, and rewrites the whole file. GetLastSavedEmailSourceState returns
 * a record only while the source's name and folder still match it. All access goes through one
 * lock, and most failures are caught and ignored, leaving the dictionary as it stood at that
 * point.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;
using EmailParserBackendApi.Include;
using EmailParserBackendApi.Model.Sources;

/*
 * THIS singleton classes exists to keep track of email resources 'state'. State in this case is the lastknown Email UID. The state file is saved in 'APPDATA' 
 */

namespace EmailParserBackendApi.InternalServices
{
    public static class EmailSourcesStateKeeper
    {
        /// <summary>
        /// One record per source; the public fields and public parameterless constructor let
        /// XmlSerializer write and read it.
        /// </summary>
        public class EmailSourceState
        {
            public int email_source_id;
            public string folder_name;
            public string source_name;
            public DateTime time_stamp;

            /// <summary>
            /// The string Report overload stores this value in full, although only its first 100
            /// characters go to the debug log.
            /// </summary>
            public string sync_state_or_last_known_email;
            /// <summary>
            /// The queue overload of Report replaces this list, while the string overload carries
            /// the previous one forward.
            /// </summary>
            public List<string> email_queue;

            public EmailSourceState()
            {
                this.email_source_id = 0;
                this.folder_name = "";
                this.source_name = "";
                this.time_stamp = DateTime.MinValue;

                this.sync_state_or_last_known_email = null;
                this.email_queue = null;
            }

            /// <summary>
            /// The queue is copied with ToList, so later changes to the caller's list do not reach
            /// the stored record; a null queue makes ToList throw here.
            /// </summary>
            public EmailSourceState(int email_source_id, string source_name, string folder_name, DateTime time_stamp, string sync_state_or_last_known_email, List<string> email_queue)
            {
                this.email_source_id = email_source_id;
                this.folder_name = folder_name;
                this.source_name = source_name;
                this.time_stamp = time_stamp;

                this.sync_state_or_last_known_email = sync_state_or_last_known_email;
                this.email_queue = email_queue.ToList();
            }
        }

        /// <summary>
        /// Keyed by email_source_id, which each record also stores so Read can rebuild the keys.
        /// </summary>
        private static Dictionary<int, EmailSourceState> states = new Dictionary<int, EmailSourceState>();
        static object semaphore = new object();

        /// <summary>
        /// Call this before the first Report or RemoveData. Otherwise the dictionary starts empty
        /// and the first write replaces the saved file with only the reported source. A missing
        /// file leaves the states empty, and any read or parse error is ignored. The directory is
        /// created even when no file exists yet, so later writes have somewhere to go.
        /// </summary>
        public static void Initialize()
        {
            try
            {
                lock (semaphore)
                {
                    // With the null-conditional, a null assembly version leaves that path segment
                    // empty instead of throwing.
                    var file_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\EmailParserLogFiles\" + Assembly.GetEntryAssembly().GetName().Version?.ToString() + @"\file15.xml";
                    Directory.CreateDirectory(Path.GetDirectoryName(file_path));

                    if (File.Exists(file_path))
                    {
                        using (TextReader db_file_reader = File.OpenText(file_path))
                        {
                            Read(db_file_reader, states);
                        }
                    }
                }
            }
            catch { }
        }

        /// <summary>
        /// Records a new processing queue for the source and keeps its previously stored sync
        /// state; a disposed, detached or disabled source is ignored. The item name from ItemsStore
        /// only feeds the debug log. The stored folder_name comes from the source type instead: the
        /// IMAP folder, the Exchange inbox folder, the Gmail label or the Office 365 folder entity
        /// id, and empty for every other type.
        /// </summary>
        public static void Report(Model.Sources.Source source, List<string> processing_queue)
        {
            lock (semaphore)
            {
                if (source.IsBeingDisposedOrIsNotPartOfTheItemsTreeOrIsNotEnabled())
                    return;

                int email_source_id = source.id;
                string folder_name = "";
                // Starts empty, so a source with no earlier record is saved with an empty sync
                // state.
                string sync_state_or_last_known_email = "";
                try
                {
                    var email_source_item = ItemsStore.GetItemFromId(email_source_id);

                    if (email_source_item != null)
                    {
                        folder_name = email_source_item.name;
                    }
                }
                catch { }

                try
                {
                    if (states.ContainsKey(email_source_id))
                    {
                        sync_state_or_last_known_email = states[email_source_id].sync_state_or_last_known_email;
                    }

                    OutputHandler.SendMessage("State keeper, reporting: " + email_source_id + " - " + folder_name + " => " + processing_queue.Count.ToString(), OutputHandler.MessageType.debug, null);

                    string folder = "";
                    switch (source)
                    {
                        case SourceIMAP iMAP:
                            folder = iMAP.inbox_imap_folder;
                            break;
                        case SourcePOP POP:
                            folder = "";
                            break;
                        case SourceEmpty empty:
                            folder = "";
                            break;
                        case SourceExchange exchange:
                            folder = exchange.inbox_folder;
                            break;
                        case SourceGmail gmail:
                            folder = gmail.label;
                            break;
                        case SourceOffice365 Office365:
                            folder = Office365.inbox_folder_entity_id;
                            break;
                        case SourceWebAppMailbox webAppMailbox:
                            folder = "";
                            break;
                        case SourceFileSystemFolder sourceFileSystemFolder:
                            folder = "";
                            break;
                        default:
                            break;
                    }

                    // Replaces any previous record; time_stamp becomes the moment of this report.
                    states[email_source_id] = new EmailSourceState(email_source_id, source.name, folder, DateTime.Now, sync_state_or_last_known_email, processing_queue.ToList());

                    //Next, we cleanup disposed resources from the state keeper
                    try
                    {
                        // Stored ids missing from the current sources list are removed, so a
                        // deleted source's state also leaves the file on this write.
                        IEnumerable<int> sources_ids = ItemsStore.sources.Select(x => x.id);
                        foreach (var email_source_state_id in states.Select(x => x.Key).Except(sources_ids).ToList())
                        {
                            states.Remove(email_source_state_id);
                        }
                    }
                    catch { }

                    try
                    {
                        string file_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\EmailParserLogFiles\" + Assembly.GetEntryAssembly().GetName().Version?.ToString() + @"\file15.xml";

                        // CreateText creates or truncates the file, so it always holds the whole
                        // current dictionary rather than appended records.
                        using (TextWriter db_file_writer = File.CreateText(file_path))
                        {
                            Write(db_file_writer, states);
                        }
                    }
                    catch { }
                }
                catch { }
            }
        }

        /// <summary>
        /// Mirrors the queue overload: it stores the new sync state or last known email and keeps
        /// the queue from the previous record, or an empty queue when there is none.
        /// </summary>
        public static void Report(Model.Sources.Source source, string last_known_sync_state_or_email)
        {
            lock (semaphore)
            {
                if (source.IsBeingDisposedOrIsNotPartOfTheItemsTreeOrIsNotEnabled())
                    return;

                int email_source_id = source.id;
                string folder_name = "";
                List<string> email_queue = new List<string>();
                try
                {
                    var email_source_item = ItemsStore.GetItemFromId(email_source_id);
                    if (email_source_item != null)
                    {
                        folder_name = email_source_item.name;
                    }
                }
                catch { }

                try
                {
                    if (states.ContainsKey(email_source_id))
                    {
                        email_queue = states[email_source_id].email_queue;
                    }

                    string sync_state_or_last_known_email;
                    // Only the logged text is shortened: a 250-character value is logged as its
                    // first 100 characters plus "...", while the full value is stored below.
                    if (last_known_sync_state_or_email.Length > 100)
                        sync_state_or_last_known_email = last_known_sync_state_or_email.Substring(0, 100) + "...";
                    else
                        sync_state_or_last_known_email = last_known_sync_state_or_email;

                    OutputHandler.SendMessage("State keeper, reporting: " + email_source_id + " - " + folder_name + " => " + sync_state_or_last_known_email, OutputHandler.MessageType.debug, null);

                    string folder = "";
                    switch (source)
                    {
                        case SourceIMAP iMAP:
                            folder = iMAP.inbox_imap_folder;
                            break;
                        case SourcePOP POP:
                            folder = "";
                            break;
                        case SourceEmpty empty:
                            folder = "";
                            break;
                        case SourceExchange exchange:
                            folder = exchange.inbox_folder;
                            break;
                        case SourceGmail gmail:
                            folder = gmail.label;
                            break;
                        case SourceOffice365 Office365:
                            folder = Office365.inbox_folder_entity_id;
                            break;
                        // With no assignment, folder stays "" like the other types that have no
                        // folder.
                        case SourceWebAppMailbox webAppMailbox:
                            break;
                        case SourceFileSystemFolder sourceFileSystemFolder:
                            folder = "";
                            break;
                        default:
                            break;
                    }

                    states[email_source_id] = new EmailSourceState(email_source_id, source.name, folder, DateTime.Now, last_known_sync_state_or_email, email_queue.ToList());

                    //Next, we cleanup disposed resources from the state keeper
                    try
                    {
                        var sources_ids = ItemsStore.sources.Select(x => x.id);
                        foreach (var email_source_state in states.Select(x => x.Key).Except(sources_ids).ToList())
                        {
                            states.Remove(email_source_state);
                        }
                    }
                    catch { }

                    try
                    {
                        string file_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\EmailParserLogFiles\" + Assembly.GetEntryAssembly().GetName().Version?.ToString() + @"\file15.xml";

                        using (TextWriter db_file_writer = File.CreateText(file_path))
                        {
                            Write(db_file_writer, states);
                        }
                    }
                    catch { }
                }
                catch { }
            }
        }


        /// <summary>
        /// Deletes the source's record and rewrites the file. Like Report, it does nothing for a
        /// disposed, detached or disabled source, so such a source keeps its stored state.
        /// </summary>
        public static void RemoveData(Model.Sources.Source source)
        {
            lock (semaphore)
            {
                try
                {
                    if (source.IsBeingDisposedOrIsNotPartOfTheItemsTreeOrIsNotEnabled())
                        return;

                    int email_source_id = source.id;

                    if (states.ContainsKey(email_source_id))
                    {
                        try
                        {
                            states.Remove(email_source_id);
                        }
                        catch { }
                    }

                    try
                    {
                        string file_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + @"\EmailParserLogFiles\" + Assembly.GetEntryAssembly().GetName().Version?.ToString() + @"\file15.xml";

                        using (TextWriter db_file_writer = File.CreateText(file_path))
                        {
                            Write(db_file_writer, states);
                        }
                    }
                    catch { }
                }
                catch { }
            }
        }



        /// <summary>
        /// Returns the stored record only while it still fits the source's current settings. The
        /// name must match for every listed type, and IMAP, Exchange, Gmail and Office 365 sources
        /// must also have the same folder, label or folder entity id as when the record was saved.
        /// A renamed source, a source moved to another folder, an unknown type or a missing record
        /// all give null. The comparisons use string Equals, so they are case-sensitive.
        /// </summary>
        public static EmailSourceState GetLastSavedEmailSourceState(Model.Sources.Source get_saved_state_of_this_source)
        {
            lock (semaphore)
            {
                if (states.ContainsKey(get_saved_state_of_this_source.id))
                {
                    var saved_state = states[get_saved_state_of_this_source.id];

                    switch (get_saved_state_of_this_source)
                    {
                        case SourceIMAP iMAP:
                            if (iMAP.name.Equals(saved_state.source_name))
                            {
                                if (iMAP.inbox_imap_folder.Equals(saved_state.folder_name))
                                {
                                    return saved_state;
                                }
                            }
                            return null;
                        case SourcePOP POP:
                            if (POP.name.Equals(saved_state.source_name))
                            {
                                return saved_state;
                            }
                            return null;
                        case SourceEmpty empty:
                            if (empty.name.Equals(saved_state.source_name))
                            {
                                return saved_state;
                            }
                            return null;
                        case SourceExchange exchange:
                            if (exchange.name.Equals(saved_state.source_name))
                            {
                                if (exchange.inbox_folder.Equals(saved_state.folder_name))
                                {
                                    return saved_state;
                                }
                            }
                            return null;
                        case SourceGmail gmail:
                            if (gmail.name.Equals(saved_state.source_name))
                            {
                                if (gmail.label.Equals(saved_state.folder_name))
                                {
                                    return saved_state;
                                }
                            }
                            return null;
                        case SourceOffice365 Office365:
                            if (Office365.name.Equals(saved_state.source_name))
                            {
                                if (Office365.inbox_folder_entity_id.Equals(saved_state.folder_name))
                                {
                                    return saved_state;
                                }
                            }
                            return null;
                        case SourceWebAppMailbox WebAppMailbox:
                            if (WebAppMailbox.name.Equals(saved_state.source_name))
                            {
                                return saved_state;
                            }
                            return null;
                        case SourceFileSystemFolder SourceFileSystemFolder:
                            if (SourceFileSystemFolder.name.Equals(saved_state.source_name))
                            {
                                return saved_state;
                            }
                            return null;
                        default:
                            break;
                    }

                    return null;
                }

                return null;
            }
        }





        /// <summary>
        /// XmlSerializer cannot serialize a Dictionary, so only the values are written, as a list.
        /// </summary>
        static private void Write(TextWriter writer, Dictionary<int, EmailSourceState> states_dictionary)
        {
            /* So that we can acess the dictionary as a list */
            List<EmailSourceState> states_list = new List<EmailSourceState>(states_dictionary.Count);

            foreach (var email_source_id in states_dictionary.Keys)
            {
                EmailSourceState state = states_dictionary[email_source_id];
                states_list.Add(state);
            }

            XmlSerializer serializer = new XmlSerializer(typeof(List<EmailSourceState>));
            serializer.Serialize(writer, states_list);
        }

        /// <summary>
        /// Replaces the dictionary's contents with the records in the XML. If two records share an
        /// id, Add throws partway, and Initialize's catch keeps the records added before that one.
        /// </summary>
        static private void Read(TextReader writer, Dictionary<int, EmailSourceState> state_dictionary)
        {
            // Cleared first so records from an earlier load do not stay mixed in.
            state_dictionary.Clear();

            XmlSerializer deserializer = new XmlSerializer(typeof(List<EmailSourceState>));
            List<EmailSourceState> states_list = (List<EmailSourceState>)deserializer.Deserialize(writer);
            foreach (EmailSourceState source_state in states_list)
            {
                state_dictionary.Add(source_state.email_source_id, source_state);
            }
        }
    }
}
