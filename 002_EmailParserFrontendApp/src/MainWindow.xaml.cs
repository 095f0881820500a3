using System;
using System.Windows;
using System.IO;
using System.Reflection;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Linq;
using System.Windows.Controls;
using System.ComponentModel;
using EmailParserFrontendApp.InternalServices;
using System.Windows.Input;
using EmailParserFrontendApp.Settings;
using EmailParserFrontendApp.Tabs;
using EmailParserFrontendApp.ApiClient;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using EmailParserFrontendApp.ApiClient.Model;
using System.Threading;
using System.ServiceModel;
using EmailParserFrontendApp.ApiClient.Model.Sources;
using EmailParserFrontendApp.ApiClient.Model.Parsers;
using EmailParserFrontendApp.ApiClient.Model.Fields;
using EmailParserFrontendApp.ApiClient.Model.Actions;

namespace EmailParserFrontendApp
{
    public partial class MainWindow : Window
    {
        #region Commands
        /// <summary>
        /// Defines a command just like a button has a Click event, but allowing
        /// to store key commands externally to this window, and access them
        /// from toolbar buttons as well as the keyboard shortcuts.
        /// </summary>
        public static RoutedCommand RunCommand = new RoutedCommand();
        public static RoutedCommand StopCommand = new RoutedCommand();
        public static RoutedCommand ShowDebugDialogCommand = new RoutedCommand();
        #endregion

        /// <summary>
        /// Reading gives the rendered width of the left column. Writing sets a fixed pixel width,
        /// replacing any star or auto sizing.
        /// </summary>
        public double splitter_distance
        {
            get
            {
                return grid_below_toolbar.ColumnDefinitions[0].ActualWidth;
            }
            set
            {

                grid_below_toolbar.ColumnDefinitions[0].Width = new GridLength(value);
            }
        }

        public enum UIState
        {
            None,
            Loading,
            LoadingError,
            Loaded
        }
        private UIState current_ui_state = UIState.None;

        /// <summary>
        /// This AutoResetEvent is used to forece the backend polling thread create by background_worker_continuosly_read_output_and_events
        /// of checking if there is something new to show on the output or events.
        /// </summary>
        public AutoResetEvent force_output_and_event_refresh = new AutoResetEvent(false);
        /// <summary>
        /// Initial states: the connection thread runs at once, polling waits for the first
        /// connection, and exit has not been requested.
        /// </summary>
        public ManualResetEvent is_reconnecting_thread_active = new ManualResetEvent(true);
        public ManualResetEvent is_output_and_event_polling_active = new ManualResetEvent(false);
        public ManualResetEvent we_are_exiting = new ManualResetEvent(false);

        /// <summary>
        /// Shared by the connection and polling threads; read and written only under
        /// mutex_history_ids_holder.
        /// </summary>
        private HistoryIdsHolder history_ids_holder = new HistoryIdsHolder();
        private object mutex_history_ids_holder = new object();

        private BackgroundWorker background_worker_continuosly_read_output_and_events = new BackgroundWorker();
        private BackgroundWorker background_worker_check_backend_connection = new BackgroundWorker();
        private BackgroundWorker background_worker_keep_backend_running = new BackgroundWorker();
        private BackgroundWorker background_worker_load_other_UI_things = new BackgroundWorker();


        /// <summary>
        /// An empty string means no settings file is waiting to be loaded.
        /// </summary>
        private string delayed_load_of_epsettings_path = "";
        private object mutex_delayed_load_of_epsettings_path = new object();

        private class HistoryIdsHolder
        {
            public ulong last_known_event;
            public ulong last_known_output;
        }

        public MainWindow()
        {
            InitializeComponent();


            // The gestures go onto static commands shared by every window instance.
            RunCommand.InputGestures.Add(new KeyGesture(Key.F5));
            StopCommand.InputGestures.Add(new KeyGesture(Key.Escape));
            ShowDebugDialogCommand.InputGestures.Add(new KeyGesture(Key.F10));

            /*
             if size and position were saved in a previous run, restore that configuration
             */
            var restored_size_and_position = UIPositionsAndSizes.RestorePositionAndSize(this);
        }


        /// <summary>
        /// We know that the parameter "settings_file_path" is a valid option because it came from the command line and because
        /// the (potentially) precompiled frontenda checked the options before trying anything. If the settings file does not exist, we notify the user an exit,
        /// we go back to a clean state.
        /// 
        /// If the settings file already exist, we ask the user for confirmation to overwrite the old settings with the received ones. We go back to a clean state as well.
        /// 
        /// It may happend that before receiving a second istance message -in which there is a new settings_file_path - we are not still 
        /// not not loaded. In those cases we store the value and use it later when we do load. As for now we only store the last received one.
        /// 
        /// In some other cases, we are already loaded and we simply go ahead an ask for a confirmaton and load the settings file.
        /// 
        /// This function has 2 entry points, the command line (Main()) and from other instances attempting to get talk with us (if allowed only one istance of the front end
        /// with the signal_file_path were to load.
        /// </summary>
        /// <param name="settings_file_path"></param>
        private void LoadSettingsFileAskingForConfirmationAndShowingLoadingProgress(string settings_file_path)
        {
            // Any exception, including one from either dialog, is shown in the output panel and
            // not rethrown.
            try
            {

                // Before the UI reaches Loaded the path is only stored, and
                // OnFirstBackendConnection loads it later. Only the last path received is kept;
                // earlier ones are overwritten.
                if (current_ui_state != UIState.Loaded)
                {
                    lock (mutex_delayed_load_of_epsettings_path)
                    {
                        this.delayed_load_of_epsettings_path = settings_file_path;
                    }

                    return;
                }

                if (File.Exists(settings_file_path) == false)
                {
                    MessageBox.Show("The file '" + settings_file_path + "' does not exist, did someone close the other instance before this one get's loaded?");
                    return;
                }

                var can_load_settings = true;
                // Confirmation is asked only when sources, parsers or actions already exist;
                // filters, fields and groups are not counted. Only the Replace result lets the
                // load continue.
                if (ItemsStore.sources.Count > 0 || ItemsStore.parsers.Count > 0 || ItemsStore.actions.Count > 0)
                {
                    var dialog_confirm_load_settings = new DialogConfirmLoadSettings(settings_file_path);
                    dialog_confirm_load_settings.Owner = this;
                    var result = dialog_confirm_load_settings.ShowDialog();
                    can_load_settings = dialog_confirm_load_settings.dialog_result == DialogConfirmLoadSettings.DialogConfirmLoadSettingsResult.Replace;
                }

                if (can_load_settings)
                {

                    var dialog_load_settings_show_progress = new DialogLoadSettingsShowProgress(settings_file_path);
                    dialog_load_settings_show_progress.Owner = this;
                    var result = dialog_load_settings_show_progress.ShowDialog();
                    // This runs whatever the progress dialog returned.
                    tab_manager.CloseAllTabs();

                }
            }
            catch(Exception ex)
            {
                tab_manager.output_panel.ShowDebugMessageFromClient(ex.Message);
            }
        }

        #region Window_Loaded and backend connection with auto-reconnection
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            /*
             * The user may have left the Windows Service running and then launched a fresh copy of the GUI, if t
             * hat happens we should not try to start a new copy of the service as if we did it would fail but actually
             * Windows would have connected to the already running instance (the backend is multithreaded af multiple instances of email parser as a Windows service
             * would have nothing to do). 
             * 
             * We currarently ask the user if the backend was running at startup because we woudl connect to it even if we
             * did not want to if we auto-detected the service and started directly in connect to windows sevice mode.
             * 
             */

            if (WindowsServiceHelper.IsRunning())
            {
                // The question is skipped when the saved mode already is the Windows service mode.
                // Choosing to connect saves that mode, so later runs do not ask. Declining keeps
                // the mode, and the question comes back next time.
                if (Properties.Settings.Default.RunMode != (int)DialogSettings.RunMode.ExternalWindowsServiceAssumeReceivedANstance)
                {
                    var dialog = new Settings.DialogRunningServiceDetectedConectOrNot();
                    dialog.Owner = this;
                    var result = dialog.ShowDialog();
                    if (dialog.dialog_result == Settings.DialogRunningServiceDetectedConectOrNot.DialogRunningServiceDetectedConectOrNotResult.ConnectToService)
                    {
                        Properties.Settings.Default.RunMode = (int)DialogSettings.RunMode.ExternalWindowsServiceAssumeReceivedANstance;
                        Properties.Settings.Default.Save();
                    }
                }
            }

            // Online mode is not kept. The dialog is shown once and the mode is saved as
            // RunEmbedded, so later runs start the embedded backend.
            if (Properties.Settings.Default.RunMode == (int)DialogSettings.RunMode.EmailParserOnline)
            {
                var new_home_info_dialog = new Settings.DialogEpOnlineHasBeenMoved();
                new_home_info_dialog.Owner = this;
                new_home_info_dialog.ShowDialog();
                Properties.Settings.Default.RunMode = (int)DialogSettings.RunMode.RunEmbedded;
                Properties.Settings.Default.Save();
            }


            // The connection and polling loops never return. Only the keep-running loop stops,
            // once we_are_exiting is set.
            background_worker_check_backend_connection.DoWork += Background_worker_check_backend_connection_DoWork;
            background_worker_check_backend_connection.RunWorkerAsync();

            background_worker_continuosly_read_output_and_events.DoWork += Background_worker_continuosly_read_output_and_events_DoWork;
            background_worker_continuosly_read_output_and_events.RunWorkerAsync();

            background_worker_keep_backend_running.DoWork += Background_worker_keep_backend_running_DoWork;
            background_worker_keep_backend_running.RunWorkerAsync();

            background_worker_load_other_UI_things.DoWork += Background_worker_load_other_UI_things_DoWork;
            background_worker_load_other_UI_things.RunWorkerAsync();

            DebugModeHelper.output_panel = tab_manager.output_panel;
        }

        private void Background_worker_check_backend_connection_DoWork(object sender, DoWorkEventArgs e)
        {
            var first_connection_to_backend = true;
            var count = 0;
            while (true)
            {
                try
                {
                    // block untill we are in a state in which we have to stablish a connection
                    is_reconnecting_thread_active.WaitOne();

                    // Loading is posted on every attempt. ChangeUIState ignores a state equal to
                    // the current one, so repeated attempts do not refresh the panels each time.
                    ChangeUIState(UIState.Loading);

                    DebugModeHelper.ShowDebugMessage("Connect to backend attempt: " + count.ToString());

                    // This throws when the backend cannot be reached. The exception lands in the
                    // catch below and counts as a failed attempt.
                    Proxy.InitializeClient((DialogSettings.RunMode)Properties.Settings.Default.RunMode);

                    // did not file an exception here ... we are connected. Get locks and update
                    var last_known = Proxy.client.GetOutputAndEventsLastHistoryIds();
                    // The backend's current last history ids are stored before polling is
                    // released. The polling thread then only asks for output and events newer than
                    // the moment of connection and does not replay older history.
                    lock (mutex_history_ids_holder)
                    {
                        history_ids_holder.last_known_output = last_known.output_history_id;
                        history_ids_holder.last_known_event = last_known.events_history_id;
                    }

                    ShowLicensedToInTheWindowTitle();

                    // unlock and release backend polling for output and events
                    is_reconnecting_thread_active.Reset();
                    // Order matters here. The reconnect event was cleared first, then polling is
                    // released. If a polling failure sets the reconnect event, that signal comes
                    // after the Reset and is not lost.
                    is_output_and_event_polling_active.Set();
                    ChangeUIState(UIState.Loaded);

                    //we connected ok
                    count = 0;

                    // On first connection there are a couple of aditional tasks:
                    if (first_connection_to_backend == true)
                    {
                        first_connection_to_backend = false;
                        // This runs once per process, so later reconnections skip the delayed
                        // settings load and the sample creation.
                        OnFirstBackendConnection();
                    }


                    // go back to the beginning of the loop and wait for signal that we should stablish a connection
                    continue;
                }
                catch(Exception ex)
                {
                    DebugModeHelper.ShowDebugMessage(ex.Message);
                    DebugModeHelper.ShowDebugMessage(ex.StackTrace);
                    if(ex.InnerException != null)
                    {
                        DebugModeHelper.ShowDebugMessage(ex.InnerException.Message);
                        DebugModeHelper.ShowDebugMessage(ex.InnerException.StackTrace);
                    }
                    // first retries are fast, later retries we wait
                    count++;
                    // The pause after a failed attempt grows with count: 100, 200, 500 and 2000
                    // ms, then 2500 ms (5 * 500) for counts 5 to 12. A first outage therefore
                    // sleeps 22.8 s in total across 12 failures before the thirteenth gives up.
                    // count goes back to 0 only after a successful connection.
                    if (count == 1)
                    {
                        System.Threading.Thread.Sleep(100);
                    } else if (count == 2)
                    {
                        System.Threading.Thread.Sleep(200);
                    }
                    else if (count == 3)
                    {
                        System.Threading.Thread.Sleep(500);
                    }
                    else if (count == 4)
                    {
                        System.Threading.Thread.Sleep(2* 1000);
                    }
                    else if (count == 5)
                    {
                        System.Threading.Thread.Sleep(5 * 500);
                    }
                    else if (count == 6)
                    {
                        System.Threading.Thread.Sleep(5 * 500);
                    }
                    else if (count == 7)
                    {
                        System.Threading.Thread.Sleep(5 * 500);
                    }
                    else if (count == 8)
                    {
                        System.Threading.Thread.Sleep(5 * 500);
                    }
                    else if (count == 9)
                    {
                        System.Threading.Thread.Sleep(5 * 500);
                    }
                    else if (count == 10)
                    {
                        System.Threading.Thread.Sleep(5 * 500);
                    }
                    else if (count == 11)
                    {
                        System.Threading.Thread.Sleep(5 * 500);
                    }
                    else if (count == 12)
                    {
                        System.Threading.Thread.Sleep(5 * 500);
                    }
                    else
                    {
                        // The thirteenth failure in a row stops the automatic retries. Resetting
                        // the event makes the next WaitOne block until ForceBackendReconnection or
                        // the polling thread sets it again. Setting count to 6 means a resumed
                        // cycle gets six more attempts with 2.5 s pauses (counts 7 to 12) and
                        // gives up on its seventh failure, instead of starting again with the 100
                        // ms retries.
                        var result = is_reconnecting_thread_active.Reset();
                        count = 6;
                        ChangeUIState(UIState.LoadingError);
                    }
                }
            }
        }

        private void Background_worker_continuosly_read_output_and_events_DoWork(object sender, DoWorkEventArgs e)
        {
            var sleep_time = 500;
            ulong output;
            ulong events;
            var builder = new StringBuilder();
            while (true)
            {
                try
                {
                    
                    // This waits up to sleep_time ms, and a Set on force_output_and_event_refresh
                    // ends the wait early and resets the interval to 500 ms. Being an
                    // AutoResetEvent, one Set wakes one wait and then clears itself. The polling
                    // WaitOne below then blocks while the connection thread has not released
                    // polling, so no request is made while disconnected.
                    if (force_output_and_event_refresh.WaitOne(sleep_time))
                    {
                        // forced refresh, repond a little faster
                        sleep_time = 500;
                    }

                    // block untill the backend thread that keeps the connection alive sends a message, means that its ok to connect to backend and get events
                    is_output_and_event_polling_active.WaitOne();

                    Api.TupleOfOutputAndEventsLists output_and_events;

                    // get current values
                    lock (mutex_history_ids_holder)
                    {
                        output = history_ids_holder.last_known_output;
                        events = history_ids_holder.last_known_event;
                    }

                    // The event id is passed first and the output id second. Both were read
                    // together under the lock, so the pair always comes from the same update.
                    output_and_events = Proxy.client.GetOutputAndEvents(events, output);

                    if (output_and_events.output_list.Count > 0)
                    {
                        lock (mutex_history_ids_holder)
                        {
                            // The stored id becomes the history_id of the last item received, and
                            // the next request continues from there. When a list is empty its id
                            // stays unchanged.
                            history_ids_holder.last_known_output = output_and_events.output_list.Last().history_id;
                        }
                        builder.Clear();
                        foreach (var message in output_and_events.output_list)
                        {
                            builder.AppendLine(message.content);
                        }
                        tab_manager.output_panel.ShowHTMLMessage(builder.ToString());
                    }
                    if (output_and_events.event_list.Count > 0)
                    {
                        lock (mutex_history_ids_holder)
                        {
                            history_ids_holder.last_known_event = output_and_events.event_list.Last().history_id;
                        }

                        foreach (var ev in output_and_events.event_list)
                        {
                            EmailParserFrontendApp.InternalServices.EventRedirector.FeedWithEvent(ev.ev);
                        }
                    }

                    // Adaptive poll interval. After any output or event the next wait is 200 ms,
                    // and each empty poll adds 100 ms up to 2000 ms. Starting from 200 ms, 18
                    // empty polls reach the 2000 ms cap.
                    if (output_and_events.event_list.Count > 0 || output_and_events.output_list.Count > 0)
                    {
                        sleep_time = 200;
                    }
                    else
                    {
                        if (sleep_time < 2000)
                        {
                            sleep_time += 100;
                        }
                    }
                }
                catch(Exception ex)
                {

                    tab_manager.output_panel.ShowDebugMessageFromClient(
                        "--------------------------------------------------------------------\r\n" + 
                        ex.StackTrace + "--------------------------------------------------------------------\r\n" +
                        ex.Message);


                    // some error, back to the sleeper till we are away
                    is_reconnecting_thread_active.Set();
                    // On any failure the poller hands control back to the connection thread. It
                    // then blocks at the polling WaitOne until a new connection stores fresh ids
                    // and releases it. The exception is only shown in the output panel.
                    is_output_and_event_polling_active.Reset();
                }
            }
        }

        /// <summary>
        /// Keeps the embedded backend alive: when running in embedded mode and no backend process exists in the
        /// current session, the backend executable is started and waited on until it exits.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Background_worker_keep_backend_running_DoWork(object sender, DoWorkEventArgs e)
        {
            while (true)
            {
                try
                {
                    // WaitOne(0) tests the event without blocking. This is the only worker that
                    // checks we_are_exiting, and only once per pass, so a backend being waited on
                    // below keeps this thread blocked until it exits.
                    if (we_are_exiting.WaitOne(0))
                    {
                        // it seems that WaitOne() does not progress inmediatly if the application is going to die soon
                        break;
                    }

                    // Only backend processes in this Windows session count. A copy running in
                    // another user's session does not stop the embedded one from being started
                    // here.
                    var currentSessionID = Process.GetCurrentProcess().SessionId;

                    var process_count = (from p in Process.GetProcessesByName("email_parser_api")
                                         where p.SessionId == currentSessionID
                                         select p).Count();
                    
                        if (Properties.Settings.Default.RunMode == (int)DialogSettings.RunMode.RunEmbedded && process_count == 0)
                        {

                            var start_info = new ProcessStartInfo(GetEmailParserBackendApiExePath());
                            start_info.CreateNoWindow = false;
                            start_info.WindowStyle = ProcessWindowStyle.Hidden;
                            DebugModeHelper.ShowDebugMessage("Backend process bar not running, restart '" + start_info.FileName + "'");
                            // This blocks until the backend exits. The loop then checks again at
                            // once and restarts it if the mode is still RunEmbedded, with no pause
                            // between exit and restart.
                            Process.Start(start_info).WaitForExit();
                        }
                    else
                    {
                        // Not embedded, or already running, so check again every 2 s.
                        Thread.Sleep(2000);
                    }

                }
                catch (Exception ex)
                {
                    DebugModeHelper.ShowDebugMessage("Backend process bar exception: " + ex.Message);
                    // This includes the case where no backend executable is found: the path search
                    // throws, and the loop tries again every 2 s.
                    Thread.Sleep(2000);
                }
            }
        }

        private delegate void RunCallback();

        private void Background_worker_load_other_UI_things_DoWork(object sender, DoWorkEventArgs e)
        {
            /*
             * This thread has 2 purposes. 
             * 
             * Namely, one is that it takes longer than we would like for inicializing context helpers like the text editor
             * or the regular expression helper, whish are located in another DLL.
             * 
             * The second thing it does is to open the listener for receiving messages from other istances in which they want
             * to pass files for opening or a signal to go to top everything, that our window in the foreground and in
             * the toppest level.
             * 
             */


            /*
             * This callback hookup is on the secondary thread, from the block below is for showing a file from other instances.
             * Other instances are simply instaces that if you ask for configs pass the information to the current one. We take
             * advantage of this feature to make easier for the user do Explorer open this documet with email parser.
             */
            ListenerOpenFileAndGoToTop.InitializeListener(CallbackLoadSettingsOnReceivedMessage, CallbackGoToTopOnReceivedMessage, this);

            try
            {
                // This loads the editor assembly ahead of use, and a failure is ignored.
                var prefeftch = Assembly.Load("EmailParserFrontendEditorDLL");
            }catch
            { }
            

        }



        #endregion

        private string GetEmailParserBackendApiExePath()
        {
            var path = "C:\\Program Files\\EmailParser\\EmailParserBackend\\email_parser_api.exe";

            if (System.IO.File.Exists(path))
            {   
                return path;
            }

            path = "C:\\Program Files (x86)\\EmailParser\\EmailParserBackend\\email_parser_api.exe";

            if (System.IO.File.Exists(path))
            {
                return path;
            }

            // This relative path is resolved against whatever the current directory is at this
            // moment.
            path = "emailparser-api/executable/email_parser_api.exe";
            
            if (System.IO.File.Exists(path))
            {
                return path;
            }

            // This changes the current directory of the whole process, not just this lookup. The
            // relative path below, and any later relative path, then resolve against the
            // application's base directory.
            Directory.SetCurrentDirectory(System.AppDomain.CurrentDomain.BaseDirectory);

            if (System.IO.File.Exists(path))
            {
                return path;
            }

            // Last resort: the executable placed next to this assembly.
            var path2 = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + "\\email_parser_api.exe";

            if (System.IO.File.Exists(path2))
            {
                return path2;
            }

            // The keep-running loop catches this, logs it and tries again 2 s later.
            throw new Exception("Could not find the the email_parser_api.exe anywhere");
        }

        #region UI functicions
        private void ChangeUIState(UIState ui_state)
        {
            // This is posted asynchronously so worker threads can call it without waiting for the
            // UI thread. The comparison with current_ui_state happens on the UI thread, so the
            // same state twice updates the panels only once. Exceptions from the panels are
            // ignored.
            this.Dispatcher.InvokeAsync(() =>
            {
                try
                {
                    if (current_ui_state == ui_state)
                    {
                        return;
                    }
                    else
                    {
                        current_ui_state = ui_state;
                    }
                    left_panel.ChangeUIState(ui_state);
                    tab_manager.ChangeUIState(ui_state);

                    // An open settings dialog is kept in the same state as the window.
                    if (settings_dialog != null)
                    {
                        settings_dialog.ChangeUIState(ui_state);
                    }
                }
                catch
                { }
            });
        }


        #endregion

        #region Event handlers
        private void button_go_to_email_parser_website_Click(object sender, RoutedEventArgs e)
        {
            var proc = Process.Start("http://emailparser.online");
        }

        private void CommandNeedsConnection_CanExecute(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = current_ui_state == UIState.Loaded;
        }

        /// <summary>
        /// F5: the selected sources (all enabled ones when none is selected) are restarted: each is
        /// replaced by a fresh source with the same settings and id, which logs in again and goes on
        /// watching for new emails; emails already seen are not processed again.
        /// </summary>
        private void RunCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var selected_sources = left_panel.ep_items_list.GetCurrentlySelectedItemsInCurrentGroup().OfType<Source>().ToList();
            var ids = (selected_sources.Count > 0 ? selected_sources : ItemsStore.sources.Where(s => s.enabled).ToList()).Select(s => s.id).ToList();
            Task.Run(() =>
            {
                try
                {
                    foreach (var id in ids)
                    {
                        Proxy.client.ResetSource(id);
                    }
                    force_output_and_event_refresh.Set();
                }
                catch (Exception ex)
                {
                    tab_manager.output_panel.ShowDebugMessageFromClient(ex.Message);
                }
            });
        }

        /// <summary>
        /// Esc: the selected sources stop taking in emails (they are disabled).
        /// </summary>
        private void StopCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            var selected_sources = left_panel.ep_items_list.GetCurrentlySelectedItemsInCurrentGroup().OfType<Source>().Cast<Item>().ToList();
            ItemsStore.EnableOrDisableItemsLocal(selected_sources, false);
        }

        /// <summary>
        /// F10: the settings dialog on its Debug tab.
        /// </summary>
        private void ShowDebugDialogCommand_Executed(object sender, ExecutedRoutedEventArgs e)
        {
            ShowSettingsDialog(1);
        }

        /// <summary>
        /// This wakes the connection loop, also after it has stopped retrying on its own.
        /// </summary>
        public void ForceBackendReconnection()
        {
            var result = is_reconnecting_thread_active.Set();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // we_are_exiting is set in finally, so the keep-running worker is told to stop even
            // when saving the window layout fails.
            try
            {
                UIPositionsAndSizes.SavePositionAndSize(this);
            }
            catch(Exception ex)
            {
                tab_manager.output_panel.ShowDebugMessageFromClient(ex.Message);
            }
            finally
            {
                //signal threads to finish
                we_are_exiting.Set();
            }
        }

        public void CallbackLoadSettingsOnReceivedMessage(string path)
        {
            try
            {
                // When called from the listener's thread, the method re-enters itself on the UI
                // thread through a synchronous Invoke. The caller waits until the load dialogs
                // close.
                if (this.Dispatcher.CheckAccess() == false)
                {
                    /*
                     * We have been called from another thread, as we are part of the UI we need to marshal
                     * the call to the window thread itself.
                     */
                    var run_function = new ListenerOpenFileAndGoToTop.LoadSettingsFileMessageReceived(CallbackLoadSettingsOnReceivedMessage);

                    var arguments = new object[] { path };

                    var op = this.Dispatcher.Invoke(run_function, arguments);
                }
                else // we are in the main thread, do the actual work
                {
                    if (WindowState == WindowState.Minimized)
                    {
                        WindowState = WindowState.Normal;
                    }

                    // Windows will deny us unless we have a trace of user input ...
                    var result = this.Activate();
                    result = this.Focus();

                    LoadSettingsFileAskingForConfirmationAndShowingLoadingProgress(path);
                }
            }
            catch(Exception ex)
            {

                tab_manager.output_panel.ShowDebugMessageFromClient(ex.Message);
            }
        }

        public void CallbackGoToTopOnReceivedMessage()
        {
            try
            {
                // Same marshalling as for loading settings, without the load.
                if (this.Dispatcher.CheckAccess() == false)
                {
                    /*
                     * We have been called from another thread, as we are part of the UI we need to marshal
                     * the call to the window thread itself.
                     */
                    var run_function = new ListenerOpenFileAndGoToTop.ShowOnTopMessageReceived(CallbackGoToTopOnReceivedMessage);

                    var arguments = new object[] { };

                    var op = this.Dispatcher.Invoke(run_function, arguments);
                }
                else // we are in the main thread, do the actual work
                {
                    if (WindowState == WindowState.Minimized)
                    {
                        WindowState = WindowState.Normal;
                    }

                    // Windows will deny us unless we have a trace of user input ...
                    var result = this.Activate();
                    result = this.Focus();
                }
            }
            catch(Exception ex)
            {
                tab_manager.output_panel.ShowDebugMessageFromClient(ex.Message);
            }


        }

        /// <summary>
        /// Some pending tasks that the user may need after first load
        /// </summary>
        private void OnFirstBackendConnection()
        {
            var operation = this.Dispatcher.InvokeAsync(() =>
            {
                lock (mutex_delayed_load_of_epsettings_path)
                {
                    // An empty string means no file is waiting.
                    if (this.delayed_load_of_epsettings_path != null)
                    {
                        if (this.delayed_load_of_epsettings_path.Length > 0)
                        {
                            LoadSettingsFileAskingForConfirmationAndShowingLoadingProgress(this.delayed_load_of_epsettings_path);
                        }
                    }
                }

                // This check runs after the delayed load has finished, because that load's dialogs
                // are modal. If the load brought in sources, parsers or actions, no sample is
                // created.
                if (EmailParserFrontendApp.InternalServices.ItemsStore.sources.Count == 0 &&
                    EmailParserFrontendApp.InternalServices.ItemsStore.parsers.Count == 0 &&
                    EmailParserFrontendApp.InternalServices.ItemsStore.actions.Count == 0)
                {
                    CreateSampleConfiguration();
                }
            });
        }

        /// <summary>
        /// Leaving the editing panel returns the UI to Loaded.
        /// </summary>
        private void editing_panel_unloaded(object sender, RoutedEventArgs e)
        {
            ChangeUIState(UIState.Loaded);
        }
        #endregion


        private void ShowLicensedToInTheWindowTitle()
        {
            // The license lookup runs off the UI thread, and any failure leaves the title
            // unchanged. Only licensed or expired licenses add the text.
            var task = Task.Run(() =>
            {
                try
                {
                    var license_status = Proxy.client.GetLicenseStatus();
                    this.Dispatcher.Invoke(() =>
                    {
                        if (license_status.license_status == LicenseStatus.licensed || license_status.license_status == LicenseStatus.license_expired)
                        {
                            Title = Title + " - licensed to " + license_status.licensed_to + " for " + (((license_status.license_expires_on.Year - license_status.license_issued_on.Year) * 12) + license_status.license_expires_on.Month - license_status.license_issued_on.Month) + " months (from purchase data)";
                        }
                    });
                }
                catch
                {
                }
            });
        }

        private DialogSettings settings_dialog = null;

        public void ShowSettingsDialog(int initially_selected_tab_index = 0)
        {
            try
            {
                // Only one settings dialog can be open at a time. A dialog closed with true stays
                // referenced, so it cannot be opened again in this run.
                if(settings_dialog != null)
                {
                    // do not reopen a new dialog is one is already open.
                    return;
                }

                settings_dialog = new DialogSettings(initially_selected_tab_index);
                settings_dialog.Owner = this;
                settings_dialog.ChangeUIState(current_ui_state);
                var result = settings_dialog.ShowDialog();

                // if dialog was canceled allow opening it again. If saved, we will recover when restarted
                if (settings_dialog.DialogResult.HasValue)
                {
                    if (settings_dialog.DialogResult.Value == true)
                    {
                        // all ok
                    }
                    else
                    {
                        settings_dialog = null;
                    }
                }
                else
                {
                    settings_dialog = null;
                }
            }
            catch(Exception ex)
            {
                tab_manager.output_panel.ShowDebugMessageFromClient(ex.Message);


                settings_dialog = null;
            }
        }


        private void CreateSampleConfiguration()
        {
            var task = Task.Run(() =>
            {
                // Exactly seven ids are fetched: one each for the source, the filter, the parser,
                // three fields and the Excel action. The Dequeue calls below must match this
                // count. If any call fails, no sample is created at all.
                var new_ids = new Queue<int>();

                try
                {
                    for (var i = 0; i < 7; i++)
                    {
                        new_ids.Enqueue(Proxy.client.GetNewId());
                    }
                }
                catch
                {
                    return;
                }

                this.Dispatcher.Invoke(() =>
                {
                    // Any failure while building the sample is ignored.
                    try
                    {
                        // the first group is the one that will be used by default
                        if (EmailParserFrontendApp.InternalServices.ItemsStore.groups.Count == 0)
                        {
                            EmailParserFrontendApp.InternalServices.ItemsStore.groups.Add(new ItemGroup()
                            {
                                name = "Nuevo grupo de ejemplo",
                                number = 0
                            });
                        }

                        // Sample items go into the first group, whatever number it has.
                        var group_number = EmailParserFrontendApp.InternalServices.ItemsStore.groups[0].number;

                        // The sample folder lives under the per-user application data path, and
                        // the sample source reads from it.
                        var sample_path = Path.GetFullPath(System.Windows.Forms.Application.UserAppDataPath + "\\sample_emails");

                        var sample_email_source = new SourceFileSystemFolder();
                        sample_email_source.name = "Demo email Example Folder";
                        sample_email_source.enabled = true;
                        sample_email_source.id = new_ids.Dequeue();
                        sample_email_source.folder_path = sample_path;
                        sample_email_source.group_number = group_number;

                        EmailParserFrontendApp.InternalServices.ItemsStore.sources.Add(sample_email_source);

                        var filter = new EmailParserFrontendApp.ApiClient.Model.Filters.Filter();
                        filter.filters_email_from_the_email_source_id = sample_email_source.id;
                        filter.id = new_ids.Dequeue();
                        filter.name = "Filter to ignore unsolicited emails";
                        filter.enabled = true;

                        filter.subject = "Calculo ERTE";
                        filter.apply_subject = true;

                        filter.filters_email_from_the_email_source_id = sample_email_source.id;
                        filter.ids_of_additional_filters = new ObservableCollection<int>();


                        filter.script_cs_referenced_assemblies = new ObservableCollection<string>();
                        filter.script_filter_cs = "";
                        filter.script_filter_js = "";

                        filter.group_number = group_number;
                        EmailParserFrontendApp.InternalServices.ItemsStore.filters.Add(filter);

                        var parser = new EmailParserFrontendApp.ApiClient.Model.Parsers.Parser();
                        parser.id = new_ids.Dequeue();
                        parser.enabled = true;
                        parser.name = "Demo email parser";
                        // The sample forms a chain: the filter reads from the source, the parser
                        // reads the filter's output, the fields belong to the parser, and the
                        // Excel action takes the parser's output.
                        parser.applied_to_emails_from_emailsource_or_filter_id = filter.id;
                        parser.group_number = group_number;
                        EmailParserFrontendApp.InternalServices.ItemsStore.parsers.Add(parser);

                        var field_2 = new EmailParserFrontendApp.ApiClient.Model.Fields.FieldStartsWithContinuesUntil();
                        field_2.id = new_ids.Dequeue();
                        field_2.name = "NOMBRE";
                        field_2.get_field_from = "#body_text";
                        field_2.start_delimiter_type = FieldStartsWithContinuesUntil.DelimiterType.text;
                        field_2.start_delimiter = "Con el email ";
                        field_2.end_delimiter_type = FieldStartsWithContinuesUntil.DelimiterType.end_of_line;
                        field_2.end_delimiter = "";
                        field_2.this_field_may_appear_multiple_times_in_the_same_email = false;
                        field_2.test_input_text = "Con el email usuario__ejemplo@example.com\r\nC.I.F.suministrador~ ~\r\n";
                        field_2.enabled = true;
                        field_2.belongs_to_the_parser_id = parser.id;
                        field_2.group_number = group_number;
                        EmailParserFrontendApp.InternalServices.ItemsStore.fields.Add(field_2);

                        var field_3 = new FieldRegExp();
                        field_3.id = new_ids.Dequeue();
                        field_3.name = "COD_SUM_DESDE";
                        field_3.get_field_from = "#body_text";
                        field_3.expression = "SUM[0-9]{10}(?= )";
                        field_3.has_multiple_values = false;
                        field_3.test_input_text = "\r\nN\u00FAmero de contrato~20050403401~\r\nPunto de suministro~SUM0001586782 	REINIANO LL SUM0001814841  -Av\r\nC.I.F.suministrador~A-80013270~\r\nC\u00F3digo de instalaci\u00F3n~0121001789~\r\nTitular del contrato~20050403401~\r\nC\u00F3d. Postal~36210~";
                        field_3.enabled = true;
                        field_3.belongs_to_the_parser_id = parser.id;
                        field_3.group_number = group_number;
                        EmailParserFrontendApp.InternalServices.ItemsStore.fields.Add(field_3);

                        var field_4 = new FieldStartsWithContinuesUntil();
                        field_4.id = new_ids.Dequeue();
                        field_4.name = "CIF_SUMINISTRADOR";
                        field_4.get_field_from = "#body_text";
                        field_4.start_delimiter_type = FieldStartsWithContinuesUntil.DelimiterType.text;
                        field_4.start_delimiter = "C.I.F.suministrador~";
                        field_4.end_delimiter_type = FieldStartsWithContinuesUntil.DelimiterType.end_of_line;
                        field_4.end_delimiter = "";
                        field_4.this_field_may_appear_multiple_times_in_the_same_email = false;
                        field_4.test_input_text = "Con el email usuario__ejemplo@example.com\r\nC.I.F.suministrador~ ~\r\n";
                        field_4.enabled = true;
                        field_4.belongs_to_the_parser_id = parser.id;
                        field_4.group_number = group_number;
                        EmailParserFrontendApp.InternalServices.ItemsStore.fields.Add(field_4);

                        var excel = new EmailParserFrontendApp.ApiClient.Model.Actions.ActionExcel();
                        excel.enabled = true;
                        excel.name = "Albaranes.xlsx";
                        excel.id = new_ids.Dequeue();
                        excel.apply_to_output_from_id = parser.id;
                        excel.excel_file_path = Environment.GetFolderPath(Environment.SpecialFolder.Desktop) + "\\Albaranes.xlsx";
                        excel.excel_sheet_name = "Sheet1";

                        excel.columns = new ObservableCollection<string>();
                        // These column entries match the names of the three fields defined above.
                        excel.columns.Add("COD_SUM_DESDE");
                        excel.columns.Add("NOMBRE");
                        excel.columns.Add("CIF_SUMINISTRADOR");

                        excel.group_number = group_number;
                        EmailParserFrontendApp.InternalServices.ItemsStore.actions.Add(excel);

                        if (Directory.Exists(sample_path) == false)
                        {
                            Directory.CreateDirectory(sample_path);
                        }

                        // The sample message is written into the folder the sample source reads.
                        File.WriteAllBytes(sample_path + "\\comunicacion_contrato.eml", Properties.Resources.sample_eml);

                        var task2 = Task.Run(() =>
                        {
                            try
                            {
                                // The reset runs 3 s later on another thread, and its failures are
                                // ignored. force_output_and_event_refresh then wakes the polling
                                // loop, so the output appears without waiting out the idle
                                // interval.
                                Thread.Sleep(3000);
                                Proxy.client.ResetSource(sample_email_source.id);
                                force_output_and_event_refresh.Set();
                            }
                            catch
                            {
                            }
                        }
                        );

                        left_panel.example_settings_tip.Visibility = System.Windows.Visibility.Visible;

                    }
                    catch
                    {
                    }
                });
            }
            );
        }
    }
}
