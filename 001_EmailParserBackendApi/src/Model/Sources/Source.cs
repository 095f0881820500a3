/*
 * Defines the abstract base for email sources: it keeps a per-source queue of email uids waiting
 * to be processed, fetches emails through a cache before asking the subclass, serves attachment
 * and raw message chunks, and runs a periodic check for new mail on a thread-pool timer.
 * Subclasses supply every transport-specific step through the abstract *Specific methods, and the
 * public wrappers call these only after their own guards. The timer callback, CloneAndDispose and
 * OnFinishedProcessingABatchOfEmails share one lock object, so at most one of them runs its body
 * at a time on an instance. A disposal flag, membership in ItemsStore.sources and the enabled flag
 * together decide whether queue and check work still proceeds. The queue, its signal event, the
 * lock, the error counter and the disposal flag are excluded from serialization and rebuilt in
 * OnDeserialized.
 */
using AngleSharp;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Runtime.Serialization;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Xml.Serialization;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model.Filters;
using MailBee.Mime;
using System.Web.UI;
using System.Web;

namespace EmailParserBackendApi.Model.Sources
{
    /// <summary>
    /// Every concrete source type is listed for both the data-contract serializer and the XML
    /// serializer, so a member typed as Source can be written out and read back as its actual
    /// subclass.
    /// </summary>
    [Serializable()]
    [KnownType(typeof(SourceIMAP))]
    [KnownType(typeof(SourcePOP))]
    [KnownType(typeof(SourceGmail))]
    [KnownType(typeof(SourceExchange))]
    [XmlInclude(typeof(SourceExchange))]
    [KnownType(typeof(SourceOffice365))]
    [XmlInclude(typeof(SourceOffice365))]
    [XmlInclude(typeof(SourceGmail))]
    [KnownType(typeof(SourceEmpty))]
    [XmlInclude(typeof(SourceEmpty))]
    [KnownType(typeof(SourceWebAppMailbox))]
    [XmlInclude(typeof(SourceIMAP))]
    [XmlInclude(typeof(SourcePOP))]
    [KnownType(typeof(SourceFileSystemFolder))]
    [XmlInclude(typeof(SourceFileSystemFolder))]
    [XmlInclude(typeof(SourceWebAppMailbox))]
    [DataContract]
    public abstract class Source : Item
    {
        /// <summary>
        /// Folder name that stands for the inbox, and prefix of the public folders (Exchange).
        /// </summary>
        public const string INBOX_NAME = "Inbox";
        /// <summary>
        /// Equals INBOX_NAME followed by a backslash, so it can be used as a folder path prefix.
        /// </summary>
        public const string COMMON_RULES_PREFIX = "Inbox\\";

        // ------------------------------------------------------------
        // 
        ///timer_for_periodically_run_CheckForNewEmailsAndUpdateStatusIfRequired
        ///
        // ------------------------------------------------------------
        [XmlIgnore]
        [IgnoreDataMember]
        private Timer timer_for_periodically_run_CheckForNewEmailsAndUpdateStatusIfRequired;
        

        // ------------------------------------------------------------
        // 
        ///CheckForNewEmailsAndUpdateStatusIfRequiredSpecific
        ///
        /// Abstract methods used by the class
        /// 
        // ------------------------------------------------------------
        protected abstract void CheckForNewEmailsAndUpdateStatusIfRequiredSpecific();

        
        // ------------------------------------------------------------
        // 
        ///GetEmailFromUidSpecific
        ///
        /// 
        // ------------------------------------------------------------
        protected abstract Email GetEmailFromUidSpecific(string uid);

        // ------------------------------------------------------------
        // 
        ///CheckThatWeHaveTheEssentialParametersSpecific
        ///
        /// 
        // ------------------------------------------------------------
        protected abstract void CheckThatWeHaveTheEssentialParametersSpecific();

        // ------------------------------------------------------------
        // 
        ///TakeOtherEmailSourceSettingsSpecific
        ///
        /// 
        // ------------------------------------------------------------
        protected abstract void TakeOtherEmailSourceSettingsSpecific(Source the_origin_source);


        // ------------------------------------------------------------
        // 
        ///DisposeSpecific
        ///
        /// 
        // ------------------------------------------------------------
        protected abstract void DisposeSpecific();


        // ------------------------------------------------------------
        // 
        ///OnDeserializedSpecific
        ///
        /// 
        // ------------------------------------------------------------
        protected abstract void OnDeserializedSpecific();

        
        // ------------------------------------------------------------
        // 
        ///OnFinishedProcessingABatchOfEmails
        ///
        /// 
        // ------------------------------------------------------------
        protected abstract void OnFinishedProcessingABatchOfEmailsSpecific();


        // ------------------------------------------------------------
        // 
        ///OnFinishedProcessingAnEmail
        ///
        /// 
        // ------------------------------------------------------------
        protected abstract void OnFinishedProcessingAnEmailSpecific();


        // ------------------------------------------------------------
        // 
        ///GetEmailUidsSince
        ///
        /// 
        // ------------------------------------------------------------
        public abstract List<string> GetEmailUidsSince(string sync_state);


        // ------------------------------------------------------------
        // 
        ///GetListOfEmailUidsSpecific
        ///
        /// 
        // ------------------------------------------------------------
        public abstract Tuple<List<string>, int> GetListOfEmailUidsSpecific(string search_query,
                                                                      EmailSortOrder sort_order,
                                                                      int page_number, int emails_per_page,
                                                                      ReportProgressFunc report_progress_func,
                                                                      IsTaskCancelled is_task_cancelled_funct);


        // ------------------------------------------------------------
        // 
        ///GetListOfBriefEmailsSpecific
        ///
        /// 
        // ------------------------------------------------------------
        public abstract List<BriefEmail> GetListOfBriefEmailsSpecific(List<string> uids,ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled_funct);


        // ------------------------------------------------------------
        // 
        ///GetPageNumberForEmailSpecific
        ///
        /// 
        // ------------------------------------------------------------
        public abstract int GetPageNumberForEmailSpecific(string search_query, EmailSortOrder sort_order, string email_uid);


        // ------------------------------------------------------------
        // 
        ///GetSupportedFeatures
        ///
        /// 
        // ------------------------------------------------------------
        public abstract SourceFeatureSet GetSupportedFeatures();


        // ------------------------------------------------------------
        // 
        ///DeleteEmail
        ///
        /// 
        // ------------------------------------------------------------
        public abstract void DeleteEmail(string email_uid);


  

        // ------------------------------------------------------------
        // 
        ///MoveEmailTo
        ///
        /// 
        // ------------------------------------------------------------
        public abstract void MoveEmailTo(Email email_being_moved,string label_or_folder_name);



      

        // ------------------------------------------------------------
        // 
        ///email_queue
        ///
        ///Stores the uids
        /// 
        // ------------------------------------------------------------
        [XmlIgnore]
        [IgnoreDataMember]
        [NonSerialized]
        ConcurrentQueue<string> email_queue = new ConcurrentQueue<string>();

        // ------------------------------------------------------------
        // 
        ///event_new_emails_in_queue
        ///
        ///Signaling that the queue has at least one element or isn't empty.
        /// 
        // ------------------------------------------------------------
        [NonSerialized]
        [XmlIgnore]
        [IgnoreDataMember]
        public AutoResetEvent event_new_emails_in_queue = new AutoResetEvent(false);

   
        // ------------------------------------------------------------
        // 
        ///mutex
        ///
        ///For mutex use.
        /// 
        // ------------------------------------------------------------
        [NonSerialized]
        [XmlIgnore]
        [IgnoreDataMember]
        private Object mutex = new object();

        
        // ------------------------------------------------------------
        // 
        ///is_being_disposed
        ///
        /// used to lock the class from more operations
        /// 
        // ------------------------------------------------------------
        [NonSerialized]
        [XmlIgnore]
        [IgnoreDataMember]
        private ConcurrentBoolean is_being_disposed = new ConcurrentBoolean(false);


        // ------------------------------------------------------------
        // 
        ///consecutive_check_for_new_email_errors
        ///
        /// 
        // ------------------------------------------------------------
        [NonSerialized]
        [XmlIgnore]
        [IgnoreDataMember]
        public ConcurrentInteger consecutive_check_for_new_email_errors = new ConcurrentInteger(0);


  
        // ------------------------------------------------------------
        // 
        ///status
        ///
        /// 
        // ------------------------------------------------------------
        [XmlIgnore]
        [IgnoreDataMember]
        private ConcurrentString status = new ConcurrentString("");
       

        // ------------------------------------------------------------
        // 
        ///Ctor
        ///
        ///The timer runs CheckForNewEmailsAndUpdateStatusIfRequired  
        /// 
        // ------------------------------------------------------------
        public Source()
        {

            // The list, brief-email and page-number methods refuse to run until the source, once
            // logged in (or its folder watched), sets a status containing "Authenticated".
            if (enabled)
                status.SetValue("Not yeat ready");
            else
                status.SetValue("Disabled");
                    

            // The first check runs 3 s after construction and then every 15 s on a thread-pool
            // thread. The callback fires even for a disabled source; in that case it only sets the
            // status to Disabled. OnDeserialized uses 1 s and 10 s instead when it has to recreate
            // the timer.
            timer_for_periodically_run_CheckForNewEmailsAndUpdateStatusIfRequired = new System.Threading.Timer(
                       (x) => { CheckForNewEmailsAndUpdateStatusIfRequired(); }
                       , null
                       , 3*1000                                                    //initial timeout
                       , 15*1000                                                    //timeout between callbacks
               );
          


        }



        // ------------------------------------------------------------
        // 
        ///EnqueueEmails
        ///
        ///Enqueues email uids. We filter repeated. 
        /// 
        // ------------------------------------------------------------
        public void EnqueueEmails(List<string> uids, bool remove_already_processed_emails)
        {

            // Authorization is checked before anything else, so an unauthorized item throws even
            // when the uid list is empty.
            ThrowExceptionIfThisItemIsNotAuthorizedToRun();
       

            // Null or empty input changes nothing and raises no queue event.
            if (uids == null || uids.Count == 0)
                return;

            // A disposing, removed or disabled source accepts no uids and sends no event.
            if (IsBeingDisposedOrIsNotPartOfTheItemsTreeOrIsNotEnabled())
                return;



   


            // Drops any uid that is already waiting in the queue by scanning the queue's current
            // contents for each candidate. Duplicates inside uids itself are not compared with
            // each other. Example: queue [a, b] and uids [b, c, c] give [c, c].
            List<string> repetition_free_uids = uids.Where(
                                                            uid => email_queue.Where(
                                                                                     (uid_in_queue) => uid_in_queue.Equals(uid)).FirstOrDefault() == null)
                                                     .ToList();


            List<string> final_uid = null;
            if (remove_already_processed_emails)
            {
                // When requested, also drops uids that the processed-emails store already records
                // for this source id, so a mailbox can be re-enqueued without its processed emails
                // coming back.
                final_uid = repetition_free_uids.Where(uid => !ProcessedEmailsDB.IsEmailProcessed(this.id, uid)).ToList();
            }

            else final_uid=repetition_free_uids;



            // The guard is rechecked before each uid, so a dispose or removal in the middle of a
            // long batch stops enqueuing at that point. Uids already enqueued stay in the queue,
            // while the report, the event and the signal below are skipped.
            foreach (string uid in final_uid)
            {
                if (IsBeingDisposedOrIsNotPartOfTheItemsTreeOrIsNotEnabled())
                    return;

  

                this.email_queue.Enqueue(uid);

               // One debug message is sent per enqueued uid; its return value is not used.
               ulong x=OutputHandler.SendMessage("debug: enqueued to " + this.DebugGetSourceDescription()+string.Format(" the uid {0} with the id {1}",uid,this.id), OutputHandler.MessageType.debug, null, null, null, -1);

            }


            // After the whole batch, a snapshot of the full queue goes to the state keeper,
            // followed by an event whose extra info is the new queue length.
            EmailSourcesStateKeeper.Report(this, email_queue.ToList());


            Event ev = new Event { event_type = EventType.email_source_queue_changed };
            ev.ep_item_id = id;
            ev.event_extra_info = email_queue.Count.ToString();
            OutputHandler.SendEvent(ev);
            // Being an AutoResetEvent, each Set releases one waiting thread; a Set made while
            // nobody waits stays signalled until the next wait.
            event_new_emails_in_queue.Set();

       }



        // ------------------------------------------------------------
        // 
        ///DequeueEmail
        ///
        ///Returns a null if there is no email
        ///Each source has its own queue
        /// 
        // ------------------------------------------------------------
        public string DequeueEmail()
        {

            // Only authorization is checked here; disposal, enabled state and tree membership are
            // not.
            ThrowExceptionIfThisItemIsNotAuthorizedToRun();
            


            // Fast path for an empty queue. TryDequeue below still handles the case where another
            // thread empties the queue between the two calls, and that case also returns null.
            if (email_queue.IsEmpty)
                return null;

            string result;
            if (email_queue.TryDequeue(out result))
            {
                // The report and the event are sent only when an item was actually removed.
                EmailSourcesStateKeeper.Report(this, email_queue.ToList());
                ulong x = OutputHandler.SendEvent(new Event { event_type = EventType.email_source_queue_changed, ep_item_id = id, event_extra_info = email_queue.Count.ToString() });
                return result;
            }
                
            else
                return null;


        }


        // ------------------------------------------------------------
        // 
        ///ClearQueue
        ///
        /// Dequeue all from queue
        /// 
        // ------------------------------------------------------------
        public void ClearQueue()

        {
         

            // Nothing is reported when the queue is already empty.
            if (!email_queue.IsEmpty)
            {
                // Drains the queue one item at a time. The event afterwards always reports 0, even
                // if another thread enqueued during the drain, while the state report uses the
                // real snapshot.
                while (!email_queue.IsEmpty)
                {
                    string dummy;
                    var succ=email_queue.TryDequeue(out dummy);
                }

                EmailSourcesStateKeeper.Report(this, email_queue.ToList());

                ulong x = OutputHandler.SendEvent(new Event { ep_item_id = id, event_type = EventType.email_source_queue_changed, event_extra_info = "0" });
            }
        }


        // ------------------------------------------------------------
        // 
        ///GetQueueEmailUids
        ///
        /// 
        /// 
        /// 
        // ------------------------------------------------------------
        public List<string> GetQueueEmailUids()
        {

            // Returns a snapshot list; later queue changes do not affect it.
            return email_queue.ToList();
        }



        // ------------------------------------------------------------
        // 
        ///IsThereAnyEmailsInTheQueue
        ///
        ///Check if there are items in the queue
        // ------------------------------------------------------------
        public bool IsThereAnyEmailsInTheQueue()
        {

            // The count is read at one moment and can change right after it is read.
            if (email_queue.Count > 0)
                return true;
            else
                return false;
        }



        // ------------------------------------------------------------
        // 
        ///GetEmailFromUid
        ///
        /// 
        // ------------------------------------------------------------
        public Email GetEmailFromUid(string uid)
        {

            // Looks in the cache by source id and uid first. Only on a miss does it ask the
            // subclass, merge any additional field values stored for this uid, and cache the
            // merged email, so a cache hit already carries those fields.
            ThrowExceptionIfThisItemIsNotAuthorizedToRun();

            Email email = EmailCache.GetFromCache(this.id, uid);

            if (email == null)
            {

                email = GetEmailFromUidSpecific(uid);

                //get additional fields from permanent storage if they exist
                FieldValueList ardditional_fields = ProcessedEmailsDB.GetProcessedEmailAdditionalFields(this.id, uid);
                if (ardditional_fields != null)
                {
                    email.fields.AddValues(ardditional_fields);
                }

                //save to cache
                EmailCache.SaveToCache(this.id, uid, email);
            }

            return email;

        }//GetEmailFromUid




        // ------------------------------------------------------------
        // 
        ///GetAttachmentChunk
        ///
        ///Extracts and returns a chunk from the attachment 
        ///
        /// <param name="uid">The uid of the email</param>
        /// <param name="attachment_index">Index of the attachment</param>
        /// <param name="offset">from where to start</param>
        /// <param name="max_size">max size to return in bytes</param>
        /// 
        // ------------------------------------------------------------
        public FileChunk GetAttachmentChunk(string uid, int attachment_index, int offset, int max_size)
        {

            // Uses the same cache-then-subclass lookup as GetEmailFromUid, but no stored
            // additional fields are merged here, so an email first loaded through this method is
            // cached without them.
            ThrowExceptionIfThisItemIsNotAuthorizedToRun();

            Email email = EmailCache.GetFromCache(this.id, uid);

            if (email == null)
            {
                email = GetEmailFromUidSpecific(uid);
            }


            // Caches the email when the lookup above did not come from the cache.
            if (!EmailCache.IsCached(this.id, uid))
            {
                EmailCache.SaveToCache(this.id, uid, email);
            }



            // The index is zero-based: with 2 attachments, indexes 0 and 1 pass and index 2
            // throws.
            if (attachment_index + 1 > email.mailbee_email.Attachments.Count)
            {
                throw new Exception("Attachment index " + attachment_index.ToString() + " can't be found for the email uid=" + uid + ". No such attachment.");
            }


            int chunk_actual_length;
            int custom_attachment_size= email.mailbee_email.Attachments[attachment_index].Size;

            // Limits the read to the bytes left after offset. Example: size 1000, offset 900 and
            // max_size 200 give 100 bytes; offset 0 and max_size 200 give 200.
            if (offset + max_size > custom_attachment_size)
            {
                chunk_actual_length = custom_attachment_size - offset;
            }
            else
                chunk_actual_length = max_size;

            Byte[] chunk = email.mailbee_email.Attachments[attachment_index].GetData(offset, chunk_actual_length);

            // Carries the full attachment size along with the chunk, so the caller can tell when
            // offset plus received bytes reaches the end.
            var file_chunk = new FileChunk { chunk_byte_array = chunk, total_file_size = email.mailbee_email.Attachments[attachment_index].Size };
            return file_chunk;

        }//GetAttachmentChunk






        // ------------------------------------------------------------
        // 
        ///GetAttachmentAsMemoryStream
        ///
        /// Returns the attachment as a memory stream
        /// 
        /// <param name="uid">The uid of the email</param>
        /// <param name="attachment_index">Index of the attachment</param>
        ///
        // ------------------------------------------------------------
        public MemoryStream GetAttachmentAsMemoryStream(string uid, int attachment_index)
        {
            // Loads the whole attachment into memory in one call, unlike GetAttachmentChunk, which
            // reads only a range.
            ThrowExceptionIfThisItemIsNotAuthorizedToRun();

            // Same lookup and caching as GetAttachmentChunk, again without merging stored fields.
            Email email = EmailCache.GetFromCache(this.id, uid);

            if (email == null)
            {
                email = GetEmailFromUidSpecific(uid);
            }

            if (!EmailCache.IsCached(this.id, uid))
            {
                EmailCache.SaveToCache(this.id, uid, email);
            }


            if (attachment_index + 1 > email.mailbee_email.Attachments.Count)
            {
                throw new Exception("Attachment index " + attachment_index.ToString() + " can't be found for the email uid=" + uid + ". No such attachment.");
            }

            MemoryStream memory_stream=new MemoryStream(email.mailbee_email.Attachments[attachment_index].GetData());
            // The stream is handed out positioned at its start.
            var dummy = memory_stream.Seek(0, System.IO.SeekOrigin.Begin);

            return memory_stream;
        }



        // ------------------------------------------------------------
        // 
        ///GetAttachmentsSize
        ///
        /// Returns a list of sizes of the attachments
        /// 
        /// <param name="uid">The uid of the email</param>
        // ------------------------------------------------------------
        public List<long> GetAttachmentsSize(string uid)
        {

            // Same cache-then-subclass lookup and caching as the attachment methods above.
            ThrowExceptionIfThisItemIsNotAuthorizedToRun();

            var email = EmailCache.GetFromCache(this.id, uid);

            if (email == null)
            {
                email = GetEmailFromUidSpecific(uid);
            }

            if (!EmailCache.IsCached(this.id, uid))
            {
                EmailCache.SaveToCache(this.id, uid, email);
            }




            List<long> sizes = new List<long>();

            // An email without attachments yields an empty list, not null.
            if (email.mailbee_email.Attachments == null || email.mailbee_email.Attachments.Count == 0)
                return sizes;

            int index = 0;
            // Sizes are listed in attachment index order, so a position in this list matches the
            // attachment_index used by the other methods.
            while (index < email.mailbee_email.Attachments.Count)
            {
                sizes.Add(email.mailbee_email.Attachments[index].Size);
                index++;
            }

            return sizes;
        }



        // ------------------------------------------------------------
        // 
        ///GetEmlFileChunk
        ///
        ///Takes and returns a chunk from the eml content of Email.mailbee_email, starting the stream from offset
        ///
        /// <param name="uid"></param>
        /// <param name="offset">Start the stream from here</param>
        /// <param name="size">Max size of the stream</param>
        /// 
        /// <returns></returns>
        // ------------------------------------------------------------
        public FileChunk GetEmlFileChunk(string uid, int offset, int size)
        {
            // Serializes the whole message to memory on every call and then copies out only the
            // requested range.
            ThrowExceptionIfThisItemIsNotAuthorizedToRun();


            var email = EmailCache.GetFromCache(this.id, uid);

            if (email == null)
            {
                email = GetEmailFromUidSpecific(uid);
            }

            if (!EmailCache.IsCached(this.id, uid))
            {
                EmailCache.SaveToCache(this.id, uid, email);
            }




            var memory_stream = new System.IO.MemoryStream();
            var ok = email.mailbee_email.SaveMessage(memory_stream);

            // An offset equal to the length passes and yields an empty chunk; anything past it
            // throws. Example: for length 5000, offset 4096 and size 4096 read 904 bytes.
            if (offset > memory_stream.Length)
            {
                throw new Exception("The offset is greater than the stream length");
            }

            // The buffer is sized to the request and then trimmed to the bytes actually read, so
            // the last chunk carries no padding.
            Byte[] buffer = new Byte[size];
            var dummy = memory_stream.Seek(offset, System.IO.SeekOrigin.Begin);
            long num = memory_stream.Read(buffer, 0, Convert.ToInt32(size));

            Byte[] chunk = new byte[num];

            Array.Copy(buffer, 0, chunk, 0, num);

            var file_chunk = new FileChunk { chunk_byte_array = chunk };
            // The total is the serialized message length, which the caller can compare against its
            // offsets to stop paging.
            file_chunk.total_file_size = memory_stream.Length;

            memory_stream.Close();

            return file_chunk;

        }//GetEmlFileChunk











        // ------------------------------------------------------------
        // 
        ///CheckForNewEmailsAndUpdateStatusIfRequired
        ///
        /// Thread safe and guarded
        ///This function is run from a timer event in a thread pool
        /// 
        // ------------------------------------------------------------
        private void CheckForNewEmailsAndUpdateStatusIfRequired()
        {

            // A disabled source still has its status reset to Disabled on every tick; SetStatus
            // raises an event only when the text actually changes.
            if (!enabled)
            {
                SetStatus("Disabled");
                return;

            }

            // Covers disposal and removal from the items tree before any lock is taken.
            if (IsBeingDisposedOrIsNotPartOfTheItemsTreeOrIsNotEnabled())
                return;



            bool lockWasTaken = false;
            try
            {
                // Wait up to 100 ms to get the lock
                System.Threading.Monitor.TryEnter(mutex, 100, ref lockWasTaken);
                // If another holder keeps the lock past 100 ms, this tick is skipped instead of
                // waiting; the other holders are a previous tick, CloneAndDispose or
                // OnFinishedProcessingABatchOfEmails.
                if (lockWasTaken)
                {
                    // Critical section
                    try
                    {
                        // An authorization failure lands in the catch below and counts as a
                        // consecutive error.
                        ThrowExceptionIfThisItemIsNotAuthorizedToRun();

     
                        // Rechecked under the lock, because the source may have been removed while
                        // this tick waited for it.
                        if (!ItemsStore.sources.Contains(this))
                        {
                         
                            return;
                        }


             
                        // Polls the process-wide exit flag without blocking. On shutdown the timer
                        // is disposed so no further ticks start, and the finally still releases
                        // the lock.
                        if (ExitProcessFlag.exit_process_flag.WaitOne(0))
                        {
            

                            timer_for_periodically_run_CheckForNewEmailsAndUpdateStatusIfRequired.Dispose();

                            return;



                        }


                        //maybe an autherized source has too many errors so we will stop trying for a while to avoid flooding the server
                        if(consecutive_check_for_new_email_errors.IsGreaterThan(3))
                        {
                          
                            // Once the counter exceeds 3, that is from the fourth consecutive
                            // failure, every tick returns here. The counter is a public field, and
                            // nothing in this file lowers it.
                            return;

                        }

               

                        try
                        {
                            // Missing parameters count toward the same error limit, and the
                            // exception message is written into the status.
                            CheckThatWeHaveTheEssentialParameters();
                        }
                        catch(Exception ex)
                        {
                            consecutive_check_for_new_email_errors.Increment();
                            SetStatus("Check of essential parameters failed: " + ex.Message);
                         
                            return;
                        }


                        // Checked again, because disposal may have started during the parameter
                        // check.
                        if (IsBeingDisposedOrIsNotPartOfTheItemsTreeOrIsNotEnabled())
                            return;




                        // The subclass check runs while the lock is still held, so a slow check
                        // makes CloneAndDispose and the batch hook wait, each for up to 10 s.
                        CheckForNewEmailsAndUpdateStatusIfRequiredSpecific();


  
                        return;

                    }
                    catch (Exception ex)
                    {
                        // Any exception inside the critical section increments the counter and is
                        // logged as a debug message only; it is not rethrown out of the timer
                        // callback.
                        consecutive_check_for_new_email_errors.Increment();
                        ulong x = OutputHandler.SendMessage("debug: CheckForNewEmailsAndUpdateStatusIfRequired(); -> " + this.DebugGetSourceDescription() +" with email id:"+ this.name +" with the id "+id.ToString()+" has "+ex.Message, OutputHandler.MessageType.debug, null, null, null, -1);

                        return;
                    }

                }//critical section //if (lockWasTaken)

            }
            finally
            {
                // Releases the lock only if it was acquired, which covers every early return
                // above.
                if (lockWasTaken) System.Threading.Monitor.Exit(mutex);
            }



        }//CheckForNewEmailsAndUpdateStatusIfRequired



        // ------------------------------------------------------------
        // 
        ///CheckThatWeHaveTheEssentialParameters
        ///
        ///
        /// 
        // ------------------------------------------------------------
        protected void CheckThatWeHaveTheEssentialParameters()
        {


            // File-system folder sources are exempt from the name rule; every other source needs a
            // non-empty name before the subclass check runs.
            if (!(this is SourceFileSystemFolder))
            {

                if (String.IsNullOrEmpty(this.name))
                {

                    throw new Exception("Missing name");
                }
            }


            CheckThatWeHaveTheEssentialParametersSpecific();


     

 

        }//CheckThatWeHaveTheEssentialParameters






        // ------------------------------------------------------------
        // 
        ///ReturnedFields
        ///
        /// The names of built-in cells returned from the parsing process in this emails source
        /// Organized by common sense
        // ------------------------------------------------------------
        public List<string> ReturnedFields()
        {

            // A new list is returned on each call, so callers can change it without altering
            // Email.STANDARD_FIELD_NAMES.
            return new List<string>(Email.STANDARD_FIELD_NAMES);

        }

        // ------------------------------------------------------------
        // 
        ///OnDeserialized
        ///
        /// This function is called after the serialization ends and has the role of ctor
        /// 
        // ------------------------------------------------------------
        protected override void OnDeserialized()
        {

            // Fields marked as not serialized come back null after deserialization, so each one is
            // recreated here before any use.
            if (email_queue == null)
                email_queue = new ConcurrentQueue<string>();

            if (event_new_emails_in_queue == null)
                event_new_emails_in_queue = new AutoResetEvent(false);

            if (mutex == null)
                mutex = new object();

            if (status == null)
                status = new ConcurrentString("");


            if (consecutive_check_for_new_email_errors == null)
                consecutive_check_for_new_email_errors = new ConcurrentInteger(0);

            // Recreated with a 1 s start and a 10 s period, unlike the constructor's 3 s and 15 s.
            if (timer_for_periodically_run_CheckForNewEmailsAndUpdateStatusIfRequired == null)
                timer_for_periodically_run_CheckForNewEmailsAndUpdateStatusIfRequired = new System.Threading.Timer(
                        (x) => { CheckForNewEmailsAndUpdateStatusIfRequired(); }
                        , null
                        , 1 * 1000                                                    //initial timeout
                        , 10 * 1000                                                    //timeout between callbacks
                );





            if (is_being_disposed == null)
                is_being_disposed = new ConcurrentBoolean(false);



            // The subclass hook runs last, after all base fields exist again.
            OnDeserializedSpecific();
        }



        // ------------------------------------------------------------
        // 
        ///CloneAndDispose
        ///
        /// Reproduces a serialized copy of the object and disposes the object
        /// The function will timeout if there is an execution running inside the lock
        /// Use this function when replacing an object with a new one with tha same id
        /// Calling this function will stop the execution of the instance operations after the lock
        /// 
        // ------------------------------------------------------------
        public Source CloneAndDispose()
        {

            // Waits up to 10 s for the lock, so a running check or batch hook finishes first. If
            // the wait times out, the method returns null and this instance is neither flagged nor
            // disposed.
            bool lockWasTaken = false;
            try
            {
                // Wait up to 10 s to get the lock
                System.Threading.Monitor.TryEnter(mutex, 10 * 1000, ref lockWasTaken);
                if (lockWasTaken)
                {
                    // Critical section

   
                    ulong x = OutputHandler.SendMessage("debug: CloneAndDispose(); -> " + DebugGetSourceDescription() + " was cloned before being disposed",OutputHandler.MessageType.debug, null, null, null, -1);


                    // Flagged before cloning, so the guarded operations on this instance stop
                    // while the clone takes over.
                    is_being_disposed.SetValue(true);

                    // Creates the same concrete type through its parameterless constructor, which
                    // also starts the clone's own timer and sets its initial status.
                    Source clone = (Source)Activator.CreateInstance(this.GetType());

                    clone.id=this.id;
                    clone.name=this.name;
                    clone.enabled=this.enabled;
                    clone.group_number = group_number;
                    // The clone shares the queue and its signal event, so pending uids and any
                    // thread waiting on the event carry over. It gets its own fresh disposal flag,
                    // so flagging this instance does not affect it.
                    clone.email_queue = email_queue;
                    clone.event_new_emails_in_queue = event_new_emails_in_queue;
                    clone.is_being_disposed = new ConcurrentBoolean(false);

                    // The subclass copies its own settings, and then the current status text is
                    // copied over the clone's initial status.
                    clone.TakeOtherEmailSourceSettingsSpecific(this);
                    clone.status.SetValue(this.status.GetCopy());

                    //dispose before using to avoid critical section conflicts;
                    if (timer_for_periodically_run_CheckForNewEmailsAndUpdateStatusIfRequired != null)
                        timer_for_periodically_run_CheckForNewEmailsAndUpdateStatusIfRequired.Dispose();



                    // The base code disposes neither the shared queue nor the shared event, both
                    // of which the clone keeps using.
                    DisposeSpecific();

   


                    return clone;

                }

                else
                {

                    return null;
                }

            }
            catch (Exception ex)
            {

                // The failure is logged and reported as null; depending on where it happened,
                // is_being_disposed may already be set on this instance.
                OutputHandler.SendMessage("debug: "+DebugGetSourceDescription()+" failed to be cloned with "+ex.Message ,OutputHandler.MessageType.debug, null, null, null, -1);
                return null;
            }
            finally
            {
                if (lockWasTaken) System.Threading.Monitor.Exit(mutex);
            }

        }//CloneAndDispose

    



        // ------------------------------------------------------------
        // 
        ///OnFinishedProcessingABatchOfEmails
        ///
        /// 
        /// 
        /// 
        // ------------------------------------------------------------
        public override void OnFinishedProcessingABatchOfEmails()
        {
            // Takes the same lock as the periodic check and waits up to 10 s. If the lock is not
            // obtained, neither the filters nor the subclass hook run for this batch, and no error
            // is raised.
            bool lockWasTaken = false;
            try
            {
                // Wait up to 10 s to get the lock
                System.Threading.Monitor.TryEnter(mutex, 10 * 1000, ref lockWasTaken);
                if (lockWasTaken)
                {
                    // Every filter attached to this source id is notified first; the subclass hook
                    // runs after them.
                    foreach (Filter filter in ItemsStore.GetFiltersForSource(this.id))
                    {
                        filter.OnFinishedProcessingABatchOfEmails();
                    }


                    OnFinishedProcessingABatchOfEmailsSpecific();
                }

            }

            catch
            {
                // Rethrows with the original stack trace, and the finally still releases the lock.
                throw;
            }
            finally
            {
                if (lockWasTaken) System.Threading.Monitor.Exit(mutex);
            }




        }//OnFinishedProcessingABatchOfEmails




        // ------------------------------------------------------------
        // 
        ///OnFinishedProcessingAnEmail
        ///
        /// 
        /// 
        /// 
        // ------------------------------------------------------------
        public override void OnFinishedProcessingAnEmail()
        {
            // The per-email hook runs without the lock, unlike the batch version.
            OnFinishedProcessingAnEmailSpecific();
        }//OnFinishedProcessingAnEmail



        // ------------------------------------------------------------
        // 
        ///GetDirectDescendants
        ///
        /// 
        /// 
        /// 
        // ------------------------------------------------------------
        public override List<Item> GetDirectDescendants()
        {
            // Children are the parsers and actions whose own ascendant lists contain this source's
            // id, so the relation is read from the child side.
            return ItemsStore.parsers.Cast<Item>().Concat(ItemsStore.actions).Where((item) => item.GetDirectAscendants().Exists((x) => x.id == this.id)).ToList();
        }

        public override List<Item> GetDirectAscendants()
        {
            // Sources have no parents, which makes them the roots of the items tree.
            return new List<Item>();
        }




        // ------------------------------------------------------------
        // 
        ///GetListOfEmailUids
        ///
        ///
        ///This function is run in the UI thread
        /// 
        // ------------------------------------------------------------
        public Tuple<List<string>, int> GetListOfEmailUids(string search_query,EmailSortOrder sort_order, int page_number, int emails_per_page,  
            ReportProgressFunc report_progress_func, IsTaskCancelled is_task_cancelled)
        {
            // The parameter check may throw first. After it, the status text must contain
            // Authenticated anywhere within it.
            CheckThatWeHaveTheEssentialParameters();

            if (!status.Contains("Authenticated"))
                throw new Exception("The authentification is not yet completed");

            return GetListOfEmailUidsSpecific(search_query, sort_order,page_number, emails_per_page,  report_progress_func,is_task_cancelled);

        }





        // ------------------------------------------------------------
        // 
        ///GetListOfBriefEmails
        ///
        /// This function is run in the UI thread
        /// 
        // ------------------------------------------------------------
        public List<BriefEmail> GetListOfBriefEmails(List<string> uids, ReportProgressFunc report_progress_func,IsTaskCancelled is_task_cancelled_funct)
        {
            CheckThatWeHaveTheEssentialParameters();

            if (!status.Contains("Authenticated"))
                throw new Exception("The authentification is not yet completed");



            // A null or empty uid list skips the subclass call and returns an empty list.
            if (uids==null || uids.Count() == 0)
                return new List<BriefEmail>();

            var all_brief = GetListOfBriefEmailsSpecific(uids, report_progress_func, is_task_cancelled_funct);

            //correct dates if necessary
            foreach (var brief in all_brief)
            {

                // Only the exact extreme DateTime values can match these comparisons, and such
                // dates are replaced by 1 January 2000.
                if (brief.sent_date_time>= DateTime.MaxValue || brief.sent_date_time<=DateTime.MinValue)
                {
                    brief.sent_date_time = new DateTime(2000, 1, 1);
                }
            }

            //Update Metadata (ex:RuleId) of BriefEmail from Database
            ProcessedEmailsDB.UpdateBriefEmailMetaDataFromDatabase(all_brief);
            // The list is returned after the metadata from the processed-emails store has been
            // written into the same objects.
            return all_brief;

        }//GetListOfBriefEmails



        // ------------------------------------------------------------
        // 
        ///GetPageNumberForEmail
        ///
        /// This function is run in the UI thread
        /// Returns the page for a given email
        /// 
        // ------------------------------------------------------------
        public int GetPageNumberForEmail(string search_query,  EmailSortOrder sort_order, string email_uid)
        {
            // Same parameter and Authenticated gate as the two list methods above.
            CheckThatWeHaveTheEssentialParameters();

            if (!status.Contains("Authenticated"))
                throw new Exception("The authentification is not yet completed");



            return GetPageNumberForEmailSpecific(search_query, sort_order,email_uid);

        }//GetPageNumberForEmail



        // ------------------------------------------------------------
        // 
        ///GetStatus
        ///
        /// Returns a copy of the status
        /// 
        // ------------------------------------------------------------
        public string GetStatus()
        {

            

            // Falls back to an empty string when no value is stored.
            if (!status.IsNull())
                return status.GetCopy();

            return "";

        }



        // ------------------------------------------------------------
        // 
        ///SetStatus
        ///
        /// It sends an event message if the new status is different
        /// 
        // ------------------------------------------------------------
        public void SetStatus(string new_status)
        {

          


            try
            {
                // A source that is no longer in ItemsStore.sources keeps its old status and
                // reports nothing.
                if (ItemsStore.sources.FirstOrDefault((x) => x == this) == null)
                {

                    return;
                }



                try
                {
                    // Only a changed value is stored, logged and announced, so the identical
                    // statuses that the timer sets on every tick produce no events.
                    if (!status.IsEqualTo(new_status))
                        {

                        status.SetValue(new_status);

                        ulong x = OutputHandler.SendMessage("debug: SetStatus(); -> "+DebugGetSourceDescription()+" set its status to " + new_status, OutputHandler.MessageType.debug, null, null, null, -1);

                        // The event is withheld while disposing or after removal, but the value
                        // and the debug message still change.
                        if (!IsBeingDisposedOrIsNotPartOfTheItemsTree())

                            OutputHandler.SendEvent(new Event { event_type = EventType.item_status_changed, ep_item_id = id, event_extra_info = new_status });

                    }
                }
                catch
                {
                }

       

            }
            catch(Exception ex)
            {
                // Failures of the membership lookup are logged as debug messages and not rethrown.
                ulong x = OutputHandler.SendMessage("debug: SetStatus(); -> " + DebugGetSourceDescription() + " failed with ex: " + ex.Message, OutputHandler.MessageType.debug, null, null, null, -1);
            }



        }




        // ------------------------------------------------------------
        // 
        ///Dispose
        ///
        /// Called when the source is about to stop
        /// 
        // ------------------------------------------------------------
        public override void Dispose()
        {

            try
            {
                ulong x = OutputHandler.SendMessage("debug: "+DebugGetSourceDescription()+" instance is disposing", OutputHandler.MessageType.debug, null, null, null, -1);
                // The flag is set first, so the guard methods refuse work before the timer is
                // stopped; a tick that is already running may still finish.
                is_being_disposed.SetValue(true);

                if (timer_for_periodically_run_CheckForNewEmailsAndUpdateStatusIfRequired != null)
                {

                    timer_for_periodically_run_CheckForNewEmailsAndUpdateStatusIfRequired.Dispose();
                }

                DisposeSpecific();
            }
            catch (Exception ex)
            {
                // Errors are logged only, so Dispose does not throw from this block.
                ulong x = OutputHandler.SendMessage("debug: " + DebugGetSourceDescription() + " failed with "+ex.Message, OutputHandler.MessageType.debug, null, null, null, -1);
            }
 





        }//Dispose



        // ------------------------------------------------------------
        // 
        ///DebugGetSourceDescription
        ///
        /// 
        /// 
        /// 
        // ------------------------------------------------------------
        protected string DebugGetSourceDescription()
        {
            // Used only in debug messages, combining the item name, id and runtime type.
            return this.GetItemName()+" with the id "+id.ToString()+" and type:"+this.GetType().ToString();
        }





        // ------------------------------------------------------------
        // 
        ///IsBeingDisposedOrIsNotPartOfTheItemsTreeOrIsNotEnabled
        ///
        /// Avoid accessing the object if is being diposed
        /// also checks if the parent is part of the tree
        /// 
        // ------------------------------------------------------------
        public bool IsBeingDisposedOrIsNotPartOfTheItemsTreeOrIsNotEnabled()
        {
            // The checks run in order: disposal flag, then tree membership, then the enabled flag;
            // the first failing one returns true.
            if (is_being_disposed.GetCopy())
            {
 
                return true;
            }

            if(ItemsStore.sources.Contains(this)==false)
            {
  
                return true;
            }

            if(!enabled)
            {
                return true;

            }



            return false;
        }



        // ------------------------------------------------------------
        // 
        ///IsBeingDisposedOrIsNotPartOfTheItemsTree
        ///
        ///
        ///       
        // ------------------------------------------------------------
        public bool IsBeingDisposedOrIsNotPartOfTheItemsTree()
        {
            // Same as the check above without the enabled test. SetStatus uses it, so a disabled
            // source still announces its status changes.
            if (is_being_disposed.GetCopy())
            {

                return true;
            }

            if (ItemsStore.sources.Contains(this) == false)
            {

                return true;
            }

            return false;


        }






    }//Source


}//EmailParserBackendApi.Model.Sources
