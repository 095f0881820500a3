/*
 * Treats a directory on disk as a mail source in which each top-level file is one message and its
 * full path serves as the UID. Listing reads the directory, filters it by a name pattern, sorts it
 * and cuts out one page. Reading loads .msg files through MsgConvert and .eml files directly, and
 * wraps any other file as an attachment on a synthetic message. The periodic check lazily creates
 * a FileSystemWatcher and a one-shot timer; their events enqueue new files once their size stops
 * changing and send list-changed events. Delete and move act on the files themselves.
 */
using MailBee.Mime;
using MailBee.Outlook;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Xml.Serialization;

using EmailParserBackendApi.InternalServices;

using Newtonsoft.Json;

namespace EmailParserBackendApi.Model.Sources
{
    [DataContract]
    [Serializable]
    public class SourceFileSystemFolder : Source
    {
        // Runtime variables
        [NonSerialized]
        [XmlIgnore]
        [IgnoreDataMember]
        private FileSystemWatcher file_system_watcher;

        /// <summary>
        /// One-shot 1000 ms timer restarted on every file creation; it elapses only after a full
        /// second without another creation, and then sends one list-changed event.
        /// </summary>
        [NonSerialized]
        [XmlIgnore]
        [IgnoreDataMember]
        private System.Timers.Timer msg_file_write_time_since_last_change;

        // Serialized variables
        [DataMember]
        public string folder_path { get; set; } = "";

        public SourceFileSystemFolder() : base()
        {
        }

#region source type specific
        /// <summary>
        /// Called repeatedly by the base flow. It only does work while the watcher or the timer is
        /// missing, so the first call after construction, deserialization or a watcher error sets
        /// them up, and later calls do nothing.
        /// </summary>
        protected override void CheckForNewEmailsAndUpdateStatusIfRequiredSpecific()
        {
            try
            {
                if ((file_system_watcher == null) || (msg_file_write_time_since_last_change == null))
                {
                    SetStatus("Setting up folder observer");

                    if (file_system_watcher == null)
                    {
                        // Watches every file name in the folder; a FileSystemWatcher does not
                        // include subdirectories by default, which matches the top-directory
                        // listing below.
                        file_system_watcher = new FileSystemWatcher(folder_path, @"*.*");
                        file_system_watcher.EnableRaisingEvents = true;
                        // Changed events reach the same handler, but it ignores every change type
                        // except Created.
                        file_system_watcher.Changed += OnFolderChanged;
                        file_system_watcher.Created += OnFolderChanged;
                        // The error handler disposes and nulls this watcher, which is what lets
                        // the next check call rebuild it.
                        file_system_watcher.Error += OnFolderError;
                        file_system_watcher.Deleted += OnFolderDeleted;

                    }
                    if (msg_file_write_time_since_last_change == null)
                    {
                        msg_file_write_time_since_last_change = new System.Timers.Timer();
                        // AutoReset false makes each Start produce at most one Elapsed event.
                        msg_file_write_time_since_last_change.AutoReset = false;
                        msg_file_write_time_since_last_change.Interval = 1000;
                        msg_file_write_time_since_last_change.Elapsed += OnFolderChangeTimeoutReached;
                    }

                    SetStatus("Authenticated: folder observer all set");
                }
            }
            catch (Exception e)
            {
                SetStatus("Error retrieving emails: " + e.Message);
                // A failure here, such as a folder path that does not exist, is recorded in the
                // status and in the consecutive error counter instead of propagating.
                consecutive_check_for_new_email_errors.Increment();
            }
        }

        /// <summary>
        /// Drops the broken watcher so that CheckForNewEmailsAndUpdateStatusIfRequiredSpecific
        /// creates a fresh one on its next call; any exception while disposing is swallowed.
        /// </summary>
        private void OnFolderError(object sender, ErrorEventArgs e)
        {
            try
            {
                file_system_watcher.Dispose();
                file_system_watcher = null;
            }
            catch { }
        }

        /// <summary>
        /// A deleted file only triggers a list-changed event so listeners refresh the listing;
        /// nothing is enqueued or removed from state here.
        /// </summary>
        private void OnFolderDeleted(object sender, FileSystemEventArgs e)
        {
            try
            {
                OutputHandler.SendEvent(new Event()
                {
                    ep_item_id = id,
                    event_type = EventType.inbox_email_list_changed
                });
            }
            catch { }
        }

        /// <summary>
        /// The UID is the file's full path. The extension, compared case-insensitively, chooses how
        /// the file becomes a MailMessage: .msg is converted, .eml is parsed, and anything else is
        /// attached.
        /// </summary>
        protected override Email GetEmailFromUidSpecific(string uid)
        {
            try
            {
                FileInfo file = new FileInfo(uid);

                if (file.Extension.Equals(".msg", StringComparison.OrdinalIgnoreCase))
                {
                    MsgConvert msg_converter = new MsgConvert();
                    MailMessage toret = msg_converter.MsgToMailMessage(file.FullName);
                    return new Email(toret, uid, this);
                }
                else if (file.Extension.Equals(".eml", StringComparison.OrdinalIgnoreCase))
                {
                    MailMessage toret = new MailMessage();
                    toret.LoadMessage(file.FullName);
                    return new Email(toret, uid, this);
                }
                else
                {
                    // Generic file.
                    MailMessage mailmessage = new MailMessage();
                    bool attachment_added = mailmessage.Attachments.Add(file.FullName);
                    mailmessage.Subject = file.Name;
                    mailmessage.BodyHtmlText = "The file <b>" + System.Net.WebUtility.HtmlEncode(file.Name) + "</b> is attached.";
                    mailmessage.Date = file.LastWriteTime;
                    return new Email(mailmessage, uid, this);
                }
            }
            catch { throw;  }
        }

        protected override void CheckThatWeHaveTheEssentialParametersSpecific()
        {
            // Rejects null, empty or whitespace-only paths before the source is used.
            if ((folder_path == null) || (string.IsNullOrWhiteSpace(folder_path)))
            {
                throw new Exception("No folder path was provided");
            }
        }

        protected override void OnDeserializedSpecific()
        {
            // Replaces a null path, as left by serialized data lacking this member, with an empty
            // string so later string checks never see null.
            if (folder_path == null)
            {
                folder_path = "";
            }
        }

        protected override void OnFinishedProcessingABatchOfEmailsSpecific()
        {
        }

        protected override void OnFinishedProcessingAnEmailSpecific()
        {
        }

        protected override void DisposeSpecific()
        {
            if (file_system_watcher != null)
            {
                file_system_watcher.Dispose();
                file_system_watcher = null;
            }
        }

        /// <summary>
        /// Copies only the folder path from the previous source. If the runtime types differ it
        /// returns early, which also keeps the cast below from yielding null.
        /// </summary>
        protected override void TakeOtherEmailSourceSettingsSpecific(Source old_email_source)
        {
            // We already know the account types are the same - they must be otherwise this
            // method wouldn't have been called.

            if (this.GetType() != old_email_source.GetType())
            {
                return;
            }
            SourceFileSystemFolder other_source = old_email_source as SourceFileSystemFolder;

            folder_path = other_source.folder_path;
        }
        private void OnFolderChangeTimeoutReached(object sender, ElapsedEventArgs e)
        {
            OutputHandler.SendEvent(new Event()
            {
                ep_item_id = id,
                event_type = EventType.inbox_email_list_changed
            });
        }

        public override Tuple<List<string>, int> GetListOfEmailUidsSpecific(string search_query, EmailSortOrder sort_order, int page_number, int emails_per_page, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct)
        {
            try
            {
                // Only top-level files are listed; GetFiles without a SearchOption does not
                // recurse either.
                System.IO.DirectoryInfo dirInfo = new System.IO.DirectoryInfo(this.folder_path);
                List<System.IO.FileInfo> fileNames = new List<System.IO.FileInfo>();

                // Get the full file list from disk
                if (string.IsNullOrEmpty(search_query))
                {
                    fileNames = dirInfo.GetFiles().ToList();
                }
                else if (search_query.Contains("*"))
                {
                    fileNames = dirInfo.GetFiles(search_query, System.IO.SearchOption.TopDirectoryOnly).ToList();
                }
                else
                {
                    fileNames = dirInfo.GetFiles("*" + search_query + "*", System.IO.SearchOption.TopDirectoryOnly).ToList();
                }

                // Sort the list
                switch (sort_order)
                {
                    case EmailSortOrder.by_date_ascending:
                        fileNames = fileNames.OrderBy(x => x.LastWriteTime).ToList();
                        break;
                    case EmailSortOrder.by_date_descending:
                        fileNames = fileNames.OrderByDescending(x => x.LastWriteTime).ToList();
                        break;
                    case EmailSortOrder.by_sender_address_ascending:
                        fileNames = fileNames.OrderBy(x => x.Name).ToList();
                        break;
                    case EmailSortOrder.by_sender_address_descending:
                        fileNames = fileNames.OrderByDescending(x => x.Name).ToList();
                        break;
                    case EmailSortOrder.none:
                        break;
                    default:
                        break;
                }

                // Cut off the list at the point where we want the page
                int start_index = (page_number-1) * emails_per_page;
                // page_number is 1-based, so page 3 with 25 per page skips 50 files and returns
                // files 51 to 75. The second tuple item is the total number of matching files, not
                // the page size.
                return new Tuple<List<string>, int>(
                    fileNames.Skip(start_index).Take(emails_per_page).Select(x=>x.FullName).ToList(),
                    fileNames.Count()
                );
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds list entries for the given paths, loading each message only to fill in the sender
        /// and subject.
        /// </summary>
        public override List<BriefEmail> GetListOfBriefEmailsSpecific(List<string> uids, ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct)
        {
            try
            {
                List<BriefEmail> toret = new List<BriefEmail>();

                // Each file is parsed separately. A file that fails to load, for example one
                // deleted since listing, is skipped by the inner catch, so the result can be
                // shorter than uids and is no longer aligned with it by index.
                foreach (string uid in uids)
                {
                    FileInfo file = new FileInfo(uid);
                    try
                    {
                        if (file.Extension.Equals(".msg", StringComparison.OrdinalIgnoreCase))
                        {
                            MsgConvert msg_converter = new MsgConvert();
                            MailMessage mailmessage = msg_converter.MsgToMailMessage(file.FullName);

                            // The sender shows the display name when one is present, otherwise the
                            // bare address.
                            string from_address;
                            if (!string.IsNullOrWhiteSpace(mailmessage.From.DisplayName))
                            {
                                from_address = mailmessage.From.DisplayName;
                            }
                            else
                            {
                                from_address = mailmessage.From.Email;
                            }

                            // The date shown is the file's last write time, not the message's own
                            // date header, so it agrees with the date sort used in listing.
                            toret.Add(new BriefEmail()
                            {
                                email_source_id = id,
                                from = from_address,
                                sent_date_time = file.LastWriteTime,
                                subject = mailmessage.Subject,
                                uid = uid
                            });
                        }
                        else if (file.Extension.Equals(".eml", StringComparison.OrdinalIgnoreCase))
                        {
                            MailMessage mailmessage = new MailMessage();
                            mailmessage.LoadMessage(file.FullName);

                            string from_address;
                            if (!string.IsNullOrWhiteSpace(mailmessage.From.DisplayName))
                            {
                                from_address = mailmessage.From.DisplayName;
                            }
                            else
                            {
                                from_address = mailmessage.From.Email;
                            }

                            toret.Add(new BriefEmail()
                            {
                                email_source_id = id,
                                from = from_address,
                                sent_date_time = file.LastWriteTime,
                                subject = mailmessage.Subject,
                                uid = uid
                            });
                        }
                        else
                        {
                            // Generic file.
                            toret.Add(new BriefEmail()
                            {
                                email_source_id = id,
                                from = "",
                                to = "",
                                sent_date_time = file.LastWriteTime,
                                subject = file.Name,
                                uid = uid
                            });
                        }
                    }
                    catch
                    {
                        // ignored
                    }
                }

                return toret;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reports page 0 regardless of the query or UID.
        /// </summary>
        public override int GetPageNumberForEmailSpecific(string search_query, EmailSortOrder sort_order, string email_uid)
        {
            return 0;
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
        /// The UID is the file path; a missing file raises an exception rather than being treated
        /// as already deleted.
        /// </summary>
        public override void DeleteEmail(string email_uid)
        {
            // 1 - Make sure the file exists
            if (!File.Exists(email_uid))
            {
                throw new Exception("The file couldn't be deleted because it's path was missing - maybe it was already deleted?");
            }

            // 2 - Delete the file
            File.Delete(email_uid);
        }

        /// <summary>
        /// The target is treated as a directory path and is created when missing. The file keeps
        /// its name and is joined to the target with a backslash separator.
        /// </summary>
        public override void MoveEmailTo(Email email_being_moved, string label_or_folder_name)
        {
            // Create the directory if it doesn't exist
            if (!Directory.Exists(label_or_folder_name))
            {
                OutputHandler.SendMessage("Creating directory: " + label_or_folder_name, OutputHandler.MessageType.general);
                DirectoryInfo new_directory = Directory.CreateDirectory(label_or_folder_name);
            }

            // Move the file
            string source_file_path = email_being_moved.fields.GetValue(Email.UID_FIELD);
            // The email's UID field holds the source file path that listing returned.
            if (!File.Exists(source_file_path)) { throw new Exception("Tried to move the file " + source_file_path + " but it appears to be missing."); }
            string file_name_without_path = Path.GetFileName(source_file_path);
            OutputHandler.SendMessage("Moving from " + file_name_without_path + " to path: " + label_or_folder_name, OutputHandler.MessageType.general);
            // File.Move throws if a file with the same name already exists at the destination.
            File.Move(source_file_path, label_or_folder_name + "\\" + file_name_without_path);
        }

        /// <summary>
        /// Acts only on Created events; Changed events reach here too but fall through without
        /// effect.
        /// </summary>
        private void OnFolderChanged(object sender, FileSystemEventArgs e)
        {
            if (e.ChangeType == WatcherChangeTypes.Created)
            {
                // Stopping and restarting resets the one-second countdown, so a burst of creations
                // yields a single list-changed event from the timer one second after the last
                // creation.
                msg_file_write_time_since_last_change.Stop();
                msg_file_write_time_since_last_change.Start();

                // Runs on the thread pool, so the one-second sleeps below do not block the
                // watcher's event thread.
                Task.Run(() => {
                    try
                    {
                        // File sizes are checked cause when new files are first seen they may be open and things may still be writting to it.
                        // Therefore we wait until it isn't modified for some time.
                        long originalFileSize = new FileInfo(e.FullPath).Length;
                        long newFileSize;
                        bool modified;
                        List<string> emails_to_enqueue = new List<string>() { e.FullPath };
                        DateTime start_time = DateTime.Now;
                        // Polls every second until two consecutive reads give the same size or an
                        // hour has passed. For example, sizes 0, 4096, 8192, 8192 take three
                        // sleeps before the file is enqueued.
                        do
                        {
                            // Leaves time between checks
                            Thread.Sleep(1000);
                            newFileSize = new FileInfo(e.FullPath).Length;
                            if (newFileSize != originalFileSize)
                            {
                                // File was modified, update our info
                                originalFileSize = newFileSize;
                                modified = true;
                            }
                            else
                            {
                                // File was not modified, dont need to update our info
                                modified = false;
                            }

                            // Stop checking file sizes if file was not modified or we've being trying for an hour
                        } while (modified && (DateTime.Now - start_time) < TimeSpan.FromHours(1));

                        // Only the one new path is enqueued, and the event after it lets listeners
                        // refresh the listing. Any exception, such as the file vanishing during
                        // polling, is swallowed and nothing is enqueued.
                        EnqueueEmails(emails_to_enqueue, true);

                        OutputHandler.SendEvent(new Event()
                        {
                            ep_item_id = id,
                            event_type = EventType.inbox_email_list_changed
                        });
                    }
                    catch { }
                });
            }
        }

        /// <summary>
        /// Folders have no incremental sync, so this returns an empty list whatever the sync state.
        /// </summary>
        public override List<string> GetEmailUidsSince(string sync_state)
        {
            // Does nothing for source type file system folder
            return new List<string>();
        }
#endregion source type specific
    }
}
