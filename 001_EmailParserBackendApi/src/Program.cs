/*
 * Runs a console backend that loads settings, starts four background loops and serves Api.Service
 * over a named pipe until ExitProcessFlag.exit_process_flag is set. Every loop waits on that flag
 * to stop. The loops share ItemsStore and settings_not_saved_flag, which other components set to
 * ask for a delayed save. The email loop drains per-source queues and retries failed downloads,
 * the fixer recreates sources with repeated check errors, and the memory loop asks for exit when
 * memory grows too large. Once the flag is set, Main gives the loops a few seconds, then aborts
 * the host and closes the database and log under the operation lock.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.InteropServices;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Threading;
using System.Threading.Tasks;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model.Sources;

namespace EmailParserBackendApi
{
    internal class Program
    {
        /// <summary>
        /// The single service instance handed to the host; its mutex_operation_in_progress lock
        /// also keeps settings saves and the final shutdown from overlapping operations that hold
        /// the same lock.
        /// </summary>
        private static Api.Service service_implementation;
        private static ServiceHost service_host;
        /// <summary>
        /// Kept in a static field so the delegate passed to native code stays reachable and is not
        /// collected while Windows can still call it.
        /// </summary>
        private static SetConsoleCtrlEventHandler console_ctrl_handler;

        // The frontend starts the backend and dials this address; a backend started otherwise
        // listens on the address followed by its process id.
        private const string pipe_address = "net.pipe://localhost/email_parser_api";
        private const string front_end_process_name = "EmailParserFrontendApp";

        /// <summary>
        /// Manual-reset, so once set it stays signaled until the settings saver resets it after a
        /// save; Api.Service and OAuthHandler get the same instance, so setting it from there
        /// triggers a save.
        /// </summary>
        public static ManualResetEvent settings_not_saved_flag = new ManualResetEvent(false);
        private static ConcurrentDictionary<AutoResetEvent, Source> dictionary_email_source_events = new ConcurrentDictionary<AutoResetEvent, Source>();

        /// <summary>
        /// Registers (add true) or removes a handler that Windows calls on console events such as
        /// Ctrl+C or closing the window.
        /// </summary>
        [DllImport("Kernel32", EntryPoint = "SetConsoleCtrlHandler")]
        private static extern bool SetConsoleCtrlHandler(SetConsoleCtrlEventHandler handler, bool add);

        private static int Main(string[] args)
        {
            // Any exception escaping startup or shutdown ends the process with -2, after a pause
            // that gives the log time to flush.
            try
            {
                Thread.CurrentThread.Name = "[main thread]";
                MailBee.Global.LicenseKey = "YOUR-MAILBEE-LICENSE-KEY";
                console_ctrl_handler = new SetConsoleCtrlEventHandler(SignalHandler);
                try
                {
                    // A failed registration is only logged; the process then cannot react to
                    // console signals through SignalHandler.
                    SetConsoleCtrlHandler(console_ctrl_handler, true);
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage("[console signal handler failed] " + e.Message, OutputHandler.MessageType.debug);
                }

                try
                {
                    // Watching the parent makes the backend exit when the process that started it
                    // ends; EnableRaisingEvents must be true or Exited never fires.
                    Process parent_process = GetParentProcess();
                    parent_process.EnableRaisingEvents = true;
                    parent_process.Exited += Parent_process_Exited;
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage("[parent process watch failed] " + e.Message, OutputHandler.MessageType.debug);
                }

                try
                {
                    // A load failure is only logged, so the backend continues with whatever
                    // ItemsStore already holds.
                    string settings_path = ItemsStore.LoadSettingsFromDefaultPath();
                    OutputHandler.SendMessage("[settings loaded] " + settings_path, OutputHandler.MessageType.debug);
                }
                catch (Exception e)
                {
                    OutputHandler.SendMessage("[settings load failed] " + e.Message, OutputHandler.MessageType.debug);
                }

                // Runs after settings are loaded and before any loop or the service starts.
                EmailSourcesStateKeeper.Initialize();

                service_implementation = new Api.Service();
                // Both get the same event the saver thread waits on, so changes they flag are
                // persisted by WaitForSaveSettingsFlag.
                service_implementation.settings_not_saved_flag = settings_not_saved_flag;
                OAuthHandler.settings_not_saved_flag = settings_not_saved_flag;

                // The loops start before the pipe host opens; their tasks are kept only to check
                // at shutdown whether any is still running.
                List<Task> tasks = new List<Task>();
                tasks.Add(BeginWaitForNewEmailInTheQueue());
                tasks.Add(BeginWaitForSaveSettingsFlag());
                tasks.Add(BeginFixBrokenEmailSources());
                tasks.Add(BeginCheckForTooHighMemoryUse());

                // If building or opening the host throws, the outer catch returns -2; the loops
                // run on thread-pool threads, which do not keep the process alive.
                service_host = CreateNamedPipeHost(service_implementation);

                // Blocks until the exit flag is set, here by the parent-exit handler, the console
                // signal handler or the memory check.
                ExitProcessFlag.exit_process_flag.WaitOne();
                Thread.Sleep(2000);

                OutputHandler.SendMessage("[waiting for tasks to finish]", OutputHandler.MessageType.debug);
                // Waits at most about 10 seconds: up to 10 one-second sleeps while any loop task
                // is still Running, then continues regardless.
                int wait_count = 0;
                while (tasks.Any(t => t.Status == TaskStatus.Running) && wait_count < 10)
                {
                    wait_count++;
                    Thread.Sleep(1000);
                }
                OutputHandler.SendMessage("[tasks finished]", OutputHandler.MessageType.debug);
                LogHandler.Flush();
                Thread.Sleep(200);

                // Taking the operation lock waits out any operation in progress, so the host is
                // aborted and the database closed only between operations.
                lock (service_implementation.mutex_operation_in_progress)
                {
                    try
                    {
                        // Errors from Abort are swallowed so that the finally block still closes
                        // the database and the log.
                        try
                        {
                            service_host.Abort();
                        }
                        catch
                        {
                        }
                    }
                    finally
                    {
                        ProcessedEmailsDB.CloseConnection();
                        LogHandler.CloseLog();
                    }
                    return 0;
                }
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage("[fatal error] " + e.Message, OutputHandler.MessageType.debug);
                LogHandler.Flush();
                Thread.Sleep(2000);
                return -2;
            }
        }

        /// <summary>
        /// Only sets the exit flag; the actual shutdown runs on the main thread in Main.
        /// </summary>
        private static void Parent_process_Exited(object sender, EventArgs e)
        {
            try
            {
                OutputHandler.SendMessage("[parent process exited]", OutputHandler.MessageType.debug);
                ExitProcessFlag.exit_process_flag.Set();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Each listed console event is a request to exit: it flushes the log, sets the exit flag
        /// and returns true to report the event handled; any other value returns false so the next
        /// handler is called.
        /// </summary>
        private static bool SignalHandler(CtrlType signal)
        {
            switch (signal)
            {
                case CtrlType.CTRL_C_EVENT:
                case CtrlType.CTRL_BREAK_EVENT:
                case CtrlType.CTRL_CLOSE_EVENT:
                case CtrlType.CTRL_LOGOFF_EVENT:
                case CtrlType.CTRL_SHUTDOWN_EVENT:
                    OutputHandler.SendMessage("[signal received] " + signal.ToString() + " [exiting]", OutputHandler.MessageType.debug);
                    LogHandler.Flush();
                    Thread.Sleep(200);
                    ExitProcessFlag.exit_process_flag.Set();
                    return true;
                default:
                    return false;
            }
        }

        private static Task BeginWaitForSaveSettingsFlag()
        {
            return Task.Factory.StartNew(WaitForSaveSettingsFlag);
        }

        /// <summary>
        /// Saves settings each time settings_not_saved_flag is signaled and returns when the exit
        /// flag is; WaitAny reports the lowest signaled index, so a pending save is done before
        /// exit when both are set.
        /// </summary>
        private static void WaitForSaveSettingsFlag()
        {
            try
            {
                Thread.CurrentThread.Name = "[settings saver thread]";
                List<WaitHandle> wait_handles = new List<WaitHandle>();
                wait_handles.Add(settings_not_saved_flag);
                wait_handles.Add(ExitProcessFlag.exit_process_flag);
                while (true)
                {
                    try
                    {
                        try
                        {
                            int signaled = WaitHandle.WaitAny(wait_handles.ToArray());
                            if (wait_handles[signaled] == settings_not_saved_flag)
                            {
                                // The 2-second pause lets a burst of changes collapse into one
                                // save, since the flag stays set during the pause and is reset
                                // only afterwards.
                                Thread.Sleep(2000);
                                // The lock keeps the save from overlapping any operation that
                                // holds the same lock.
                                lock (service_implementation.mutex_operation_in_progress)
                                {
                                    OutputHandler.SendMessage("[saving settings]", OutputHandler.MessageType.debug);
                                    ItemsStore.SaveSettings();
                                }
                            }
                            else if (wait_handles[signaled] == ExitProcessFlag.exit_process_flag)
                            {
                                return;
                            }
                        }
                        catch (Exception e)
                        {
                            OutputHandler.SendMessage(e.Message, OutputHandler.MessageType.error);
                        }
                    }
                    finally
                    {
                        // Runs after every wake-up, including errors and the exit path, so a
                        // failed save is not retried until something sets the flag again.
                        settings_not_saved_flag.Reset();
                    }
                }
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage("[settings saver error] " + e.Message, OutputHandler.MessageType.debug);
            }
        }

        private static Task BeginWaitForNewEmailInTheQueue()
        {
            return Task.Factory.StartNew(WaitForNewEmailInTheQueue);
        }

        /// <summary>
        /// Each pass first retries failed downloads, then waits up to 3 seconds on every source's
        /// new-email event plus the exit flag; a signaled source has its queue drained email by
        /// email, and a timeout means the queues are quiet, so the batch-finished handlers run.
        /// </summary>
        private static void WaitForNewEmailInTheQueue()
        {
            try
            {
                Thread.CurrentThread.Name = "[email queue thread]";
                List<WaitHandle> list_of_new_email_in_the_queue_events = new List<WaitHandle>();
                // Downloads that threw or returned null, kept for timed retries; the list lives
                // only on this thread.
                List<DequeuedEmailWithFailOnDownload> failed_downloads = new List<DequeuedEmailWithFailOnDownload>();
                while (true)
                {
                    try
                    {
                        if (failed_downloads.Count > 0)
                        {
                            // An entry is dropped 15 minutes after its first failure or as soon as
                            // the email shows as processed.
                            failed_downloads.RemoveAll(item => DateTime.Now - item.first_download_attempt > TimeSpan.FromMinutes(15d)
                                || ProcessedEmailsDB.IsEmailProcessed(item.source_id, item.email_uid));

                            // Due entries first failed over 2 minutes ago and were last tried over
                            // 1 minute ago. Example: a failure at minute 0 is retried on the first
                            // pass after minute 2, then about once a minute until it is dropped
                            // after minute 15.
                            List<DequeuedEmailWithFailOnDownload> due_for_retry = failed_downloads
                                .Where(item => DateTime.Now - item.first_download_attempt > TimeSpan.FromMinutes(2d)
                                    && DateTime.Now - item.last_download_attempt > TimeSpan.FromMinutes(1d))
                                .ToList();
                            foreach (DequeuedEmailWithFailOnDownload failed in due_for_retry)
                            {
                                // The timestamp is updated before the attempt so a failed retry
                                // waits another minute; failed retries stay in the list and are
                                // only logged.
                                failed.last_download_attempt = DateTime.Now;
                                Exception retry_error = null;
                                Model.Email retried_email = null;
                                Source retry_source = null;
                                string retry_uid = failed.email_uid;
                                try
                                {
                                    retry_source = ItemsStore.sources.FirstOrDefault(es => es.id == failed.source_id);
                                    // A source that no longer exists leaves retried_email null,
                                    // which is logged with an empty message.
                                    if (retry_source != null)
                                    {
                                        retried_email = retry_source.GetEmailFromUid(retry_uid);
                                    }
                                }
                                catch (Exception e)
                                {
                                    retry_error = e;
                                }
                                if (retry_error == null && retried_email != null)
                                {
                                    EmailProcessor.ProcessEmail(retry_source, retried_email, retry_uid);
                                }
                                else
                                {
                                    string error_message = retry_error != null ? retry_error.Message : "";
                                    OutputHandler.SendMessage("[email download failed] " + retry_uid + ": " + error_message, OutputHandler.MessageType.debug);
                                }
                            }
                        }

                        // Rebuilt on every pass because the source fixer can replace a source, and
                        // with it the event to wait on.
                        list_of_new_email_in_the_queue_events.Clear();
                        list_of_new_email_in_the_queue_events.AddRange(ItemsStore.sources.Select(es => es.event_new_emails_in_queue));
                        // The exit flag goes last, so in a pass where sources are also signaled a
                        // source wins; exit is then seen by the per-email check or on the next
                        // pass.
                        list_of_new_email_in_the_queue_events.Add(ExitProcessFlag.exit_process_flag);

                        int signaled_event = WaitHandle.WaitAny(list_of_new_email_in_the_queue_events.ToArray(), 3000);
                        if (signaled_event != WaitHandle.WaitTimeout)
                        {
                            if (list_of_new_email_in_the_queue_events[signaled_event] == ExitProcessFlag.exit_process_flag)
                            {
                                return;
                            }
                            WaitHandle signaled_handle = list_of_new_email_in_the_queue_events[signaled_event];
                            // Maps the signaled handle back to its source by reference.
                            Source source = ItemsStore.sources.FirstOrDefault(es => es.event_new_emails_in_queue == signaled_handle);
                            // Draining stops once the queue is empty or the source is disposed,
                            // detached from the items tree or disabled.
                            while (source.IsThereAnyEmailsInTheQueue() && !source.IsBeingDisposedOrIsNotPartOfTheItemsTreeOrIsNotEnabled())
                            {
                                try
                                {
                                    string email_uid = source.DequeueEmail();
                                    Model.Email email = null;
                                    Exception download_error = null;
                                    try
                                    {
                                        email = source.GetEmailFromUid(email_uid);
                                    }
                                    catch (Exception e)
                                    {
                                        download_error = e;
                                    }
                                    if (download_error == null && email != null)
                                    {
                                        EmailProcessor.ProcessEmail(source, email, email_uid);
                                    }
                                    else
                                    {
                                        string error_message = download_error != null ? download_error.Message : "";
                                        OutputHandler.SendMessage("[email download failed] " + email_uid + ": " + error_message + " [will retry]", OutputHandler.MessageType.debug);
                                        // The uid is already out of the queue, so recording it
                                        // here is the only way it gets another attempt.
                                        failed_downloads.Add(new DequeuedEmailWithFailOnDownload
                                        {
                                            email_uid = email_uid,
                                            source_id = source.id,
                                            first_download_attempt = DateTime.Now,
                                            last_download_attempt = DateTime.Now
                                        });
                                    }
                                }
                                catch (Exception e)
                                {
                                    // An unexpected error discards the uids still in this source's
                                    // queue rather than retrying them one by one.
                                    OutputHandler.SendMessage("[email processing error] " + e.Message, OutputHandler.MessageType.error);
                                    source.ClearQueue();
                                }
                                // Checked after every email so that a long queue does not delay
                                // shutdown.
                                if (ExitProcessFlag.exit_process_flag.WaitOne(0))
                                {
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // Three seconds with no event is taken as the end of a batch.
                            RunOnFinishedProcessingABatchOfEmailsHandlers();
                        }
                    }
                    catch (Exception e)
                    {
                        // A failed pass is logged and followed by a 3-second pause before the next
                        // pass.
                        OutputHandler.SendMessage("[email queue error] " + e.Message, OutputHandler.MessageType.debug);
                        Thread.Sleep(3000);
                    }
                }
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage("[email queue error] " + e.Message, OutputHandler.MessageType.debug);
            }
        }

        /// <summary>
        /// Notifies, in this order, all sources, filters, parsers, fields and actions that a batch
        /// has finished; an exception from any of them skips the rest and is caught by the email
        /// loop.
        /// </summary>
        private static void RunOnFinishedProcessingABatchOfEmailsHandlers()
        {
            foreach (Source source in ItemsStore.sources)
            {
                source.OnFinishedProcessingABatchOfEmails();
            }
            foreach (Model.Filters.Filter filter in ItemsStore.filters)
            {
                filter.OnFinishedProcessingABatchOfEmails();
            }
            foreach (Model.Parsers.Parser parser in ItemsStore.parsers)
            {
                parser.OnFinishedProcessingABatchOfEmails();
            }
            foreach (Model.Fields.Field field in ItemsStore.fields)
            {
                field.OnFinishedProcessingABatchOfEmails();
            }
            foreach (Model.Actions.Action action in ItemsStore.actions)
            {
                action.OnFinishedProcessingABatchOfEmails();
            }
        }

        private static Task BeginFixBrokenEmailSources()
        {
            return Task.Factory.StartNew(FixBrokenEmailSources);
        }

        /// <summary>
        /// Every 35 seconds, replaces each enabled source whose consecutive check-for-new-email
        /// error counter exceeds 3 with a fresh clone, and stops when the exit flag is set.
        /// </summary>
        private static void FixBrokenEmailSources()
        {
            Thread.CurrentThread.Name = "[source fixer thread]";
            try
            {
                do
                {
                    // Iterates over a copy because the body writes into ItemsStore.sources.
                    foreach (Source source in ItemsStore.sources.ToList())
                    {
                        if (source.consecutive_check_for_new_email_errors.IsGreaterThan(3))
                        {
                            if (source.enabled)
                            {
                                OutputHandler.SendMessage("[restarting source] " + source.name + " (" + source.id.ToString() + ")", OutputHandler.MessageType.debug);
                                // The index is looked up again because the source may have left
                                // the list after the copy was taken; a null clone leaves the list
                                // entry unchanged.
                                int index = ItemsStore.sources.IndexOf(source);
                                if (index >= 0)
                                {
                                    Source new_source = source.CloneAndDispose();
                                    if (new_source != null)
                                    {
                                        ItemsStore.sources[index] = new_source;
                                    }
                                }
                            }
                        }
                    }
                }
                while (!ExitProcessFlag.exit_process_flag.WaitOne(35000));
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage("[source fixer error] " + e.Message, OutputHandler.MessageType.debug);
            }
        }

        private static Task BeginCheckForTooHighMemoryUse()
        {
            return Task.Factory.StartNew(CheckForTooHighMemoryUse);
        }

        /// <summary>
        /// Sleeps 5 seconds, records private memory as a baseline, then every 45 seconds checks two
        /// limits: more than 5 times the baseline, measured only while the email processor is idle
        /// and after trimming; and more than 2 GiB at any time. Either one sets the exit flag and
        /// ends the loop. Example: a 60 MB baseline triggers exit above 300 MB when idle.
        /// </summary>
        private static void CheckForTooHighMemoryUse()
        {
            try
            {
                Thread.CurrentThread.Name = "[memory check thread]";
                Thread.Sleep(5000);
                long initial_memory = Process.GetCurrentProcess().PrivateMemorySize64;
                while (true)
                {
                    try
                    {
                        // Waiting on the exit flag doubles as the 45-second interval, so shutdown
                        // ends this loop at once.
                        if (ExitProcessFlag.exit_process_flag.WaitOne(45000))
                        {
                            return;
                        }
                        if (EmailProcessor.IsIdle())
                        {
                            // Trimming runs before the idle measurement so the baseline comparison
                            // sees memory after old output and cache entries are removed.
                            OutputHandler.DeleteOldEntriesIfAllowedMemorySizeExceeded();
                            EmailCache.DeleteOldCachedEmailsAndDeleteOldEntriesIfAllowedMemorySizeExceeded();
                            long idle_memory = Process.GetCurrentProcess().PrivateMemorySize64;
                            if (idle_memory > initial_memory * 5L)
                            {
                                OutputHandler.SendMessage("[memory use too high] " + idle_memory.ToString() + " [exiting]", OutputHandler.MessageType.debug);
                                ExitProcessFlag.exit_process_flag.Set();
                                return;
                            }
                        }
                        long current_memory = Process.GetCurrentProcess().PrivateMemorySize64;
                        // 2147483648 bytes is 2 GiB; this limit applies whether or not the
                        // processor is idle.
                        if (current_memory > 2147483648L)
                        {
                            OutputHandler.SendMessage("[memory use too high] " + current_memory.ToString() + " [exiting]", OutputHandler.MessageType.debug);
                            ExitProcessFlag.exit_process_flag.Set();
                            return;
                        }
                    }
                    catch (Exception e)
                    {
                        OutputHandler.SendMessage("[memory check error] " + e.Message, OutputHandler.MessageType.debug);
                    }
                }
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage("[memory check error] " + e.Message, OutputHandler.MessageType.debug);
            }
        }

        /// <summary>
        /// Builds and opens a host for the given instance with a named-pipe binding without
        /// security, 15-second timeouts and enlarged message quotas, plus a metadata endpoint
        /// beside the service endpoint; the caller receives the host already open.
        /// </summary>
        private static ServiceHost CreateNamedPipeHost(Api.Service service_implementation)
        {
            ServiceHost host = new ServiceHost(service_implementation);
            NetNamedPipeBinding binding = new NetNamedPipeBinding(NetNamedPipeSecurityMode.None);
            binding.OpenTimeout = new TimeSpan(0, 0, 15);
            binding.CloseTimeout = new TimeSpan(0, 0, 15);
            binding.SendTimeout = new TimeSpan(0, 0, 15);
            binding.ReceiveTimeout = new TimeSpan(0, 0, 15);
            binding.ReaderQuotas.MaxDepth = 32;
            // 1048576 is 1 MiB for arrays; 52428800 is 50 MiB, both for string content and for a
            // whole received message.
            binding.ReaderQuotas.MaxArrayLength = 1048576;
            binding.ReaderQuotas.MaxStringContentLength = 52428800;
            binding.MaxReceivedMessageSize = 52428800L;

            string process_id = Process.GetCurrentProcess().Id.ToString();
            bool started_by_front_end = false;
            try
            {
                // If the lookup fails, the backend counts as not started by the frontend and gets
                // the per-process address.
                started_by_front_end = GetParentProcess().ProcessName.Equals(front_end_process_name, StringComparison.InvariantCultureIgnoreCase);
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage("[parent process lookup failed] " + e.Message, OutputHandler.MessageType.debug);
            }
            if (started_by_front_end)
            {
                host.AddServiceEndpoint(typeof(Api.Service), binding, pipe_address);
            }
            else
            {
                host.AddServiceEndpoint(typeof(Api.Service), binding, pipe_address + process_id);
            }

            ServiceMetadataBehavior metadata_behavior = new ServiceMetadataBehavior();
            try
            {
                // A method of its own (the lambda), so that where the runtime lacks the setter only
                // this call fails and not the whole of CreateNamedPipeHost.
                new System.Action(() => metadata_behavior.MetadataExporter.PolicyVersion = PolicyVersion.Policy15)();
            }
            catch (Exception e)
            {
                OutputHandler.SendMessage("[metadata policy version not set] " + e.Message, OutputHandler.MessageType.debug);
            }
            host.Description.Behaviors.Add(metadata_behavior);
            // Endpoints[0] is the service endpoint here because the metadata endpoint is added
            // only afterwards.
            host.Description.Endpoints[0].EndpointBehaviors.Add(new ShowChannelErrorsOnTheConsoleBehavior());

            string mex_address;
            if (started_by_front_end)
            {
                mex_address = pipe_address + "/mex";
            }
            else
            {
                // The metadata address follows the same choice, so it is always the service
                // address plus /mex.
                mex_address = pipe_address + process_id + "/mex";
            }
            host.AddServiceEndpoint("IMetadataExchange", MetadataExchangeBindings.CreateMexNamedPipeBinding(), mex_address);
            // An exception from Open propagates to Main's outer catch, which ends the process with
            // -2.
            host.Open();
            return host;
        }

        /// <summary>
        /// Finds the parent through Windows performance counters: first the current process's
        /// counter instance name, then that instance's Creating Process ID. Throws if the counters
        /// are unavailable or the parent has already exited; callers catch this.
        /// </summary>
        private static Process GetParentProcess()
        {
            return FindPidFromIndexedProcessName(FindIndexedProcessName(Process.GetCurrentProcess().Id));
        }

        /// <summary>
        /// Counter instances of processes sharing a name are called name, name#1, name#2 and so on;
        /// each is probed until its ID Process value equals pid. Example: for two processes named X
        /// it tries X, then X#1. With no match it returns the last name tried, or null when the
        /// list is empty.
        /// </summary>
        private static string FindIndexedProcessName(int pid)
        {
            string process_name = Process.GetProcessById(pid).ProcessName;
            Process[] processes_by_name = Process.GetProcessesByName(process_name);
            string indexed_process_name = null;
            for (int index = 0; index < processes_by_name.Length; index++)
            {
                indexed_process_name = index == 0 ? process_name : process_name + "#" + index.ToString();
                PerformanceCounter process_id_counter = new PerformanceCounter("Process", "ID Process", indexed_process_name);
                if ((int)process_id_counter.NextValue() == pid)
                {
                    return indexed_process_name;
                }
            }
            return indexed_process_name;
        }

        private static Process FindPidFromIndexedProcessName(string indexedProcessName)
        {
            PerformanceCounter parent_id_counter = new PerformanceCounter("Process", "Creating Process ID", indexedProcessName);
            // The counter yields a float, cast to int to form the process id.
            return Process.GetProcessById((int)parent_id_counter.NextValue());
        }

        /// <summary>
        /// Requires Main to have created service_implementation first.
        /// </summary>
        public static void DebugClearFinishedTasks()
        {
            service_implementation.DebugClearFinishedTasks();
        }

        /// <summary>
        /// One failed download, identified by source id and uid; the two times drive the 2-minute,
        /// 1-minute and 15-minute rules of the retry loop.
        /// </summary>
        private class DequeuedEmailWithFailOnDownload
        {
            public int source_id;
            public string email_uid;
            public DateTime first_download_attempt;
            public DateTime last_download_attempt;
        }

        /// <summary>
        /// Numeric codes Windows passes to a console control handler; SignalHandler treats each
        /// named one as a request to exit.
        /// </summary>
        private enum CtrlType
        {
            CTRL_C_EVENT = 0,
            CTRL_BREAK_EVENT = 1,
            CTRL_CLOSE_EVENT = 2,
            CTRL_LOGOFF_EVENT = 5,
            CTRL_SHUTDOWN_EVENT = 6,
        }

        /// <summary>
        /// Matches the native handler signature: receives the event code and returns whether it was
        /// handled.
        /// </summary>
        private delegate bool SetConsoleCtrlEventHandler(CtrlType sig);
    }
}
