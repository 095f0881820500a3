using System;
using System.Diagnostics;
using System.IO;
using System.IO.Pipes;
using System.Threading;
using System.Windows;

namespace EmailParserFrontendApp.InternalServices
{
    /// <summary>
    /// Single-instance messaging over a named pipe of this user's session: a second copy of the
    /// frontend hands its settings file (or just "come to the top") to the running one and exits.
    /// </summary>
    public static class ListenerOpenFileAndGoToTop
    {
        public delegate void LoadSettingsFileMessageReceived(string settings_file_path);
        public delegate void ShowOnTopMessageReceived();

        private const string OPEN_FILE = "open:";
        private const string GO_TO_TOP = "top";

        private static Thread listener_thread;

        private static string PipeName
        {
            get { return "EmailParserFrontendApp_" + Environment.UserName + "_" + Process.GetCurrentProcess().SessionId; }
        }

        /// <summary>
        /// Starts listening on its own thread; each message calls one of the callbacks on that
        /// thread (the callbacks marshal to the window themselves). A second call does nothing.
        /// </summary>
        public static void InitializeListener(LoadSettingsFileMessageReceived on_load_settings_file, ShowOnTopMessageReceived on_show_on_top, Window window)
        {
            if (listener_thread != null)
            {
                return;
            }
            listener_thread = new Thread(() =>
            {
                while (true)
                {
                    try
                    {
                        using (var server = new NamedPipeServerStream(PipeName, PipeDirection.In, 1))
                        {
                            server.WaitForConnection();
                            string message;
                            using (var reader = new StreamReader(server))
                            {
                                message = reader.ReadLine() ?? "";
                            }
                            if (message.StartsWith(OPEN_FILE))
                            {
                                on_load_settings_file(message.Substring(OPEN_FILE.Length));
                            }
                            else if (message == GO_TO_TOP)
                            {
                                on_show_on_top();
                            }
                        }
                    }
                    catch
                    {
                        // a broken connection or a failing callback must not stop the listener
                        Thread.Sleep(200);
                    }
                }
            });
            listener_thread.IsBackground = true;
            listener_thread.Start();
        }

        /// <summary>
        /// Sends the settings file path (null or empty: only "go to top") to a running instance.
        /// False when no instance listens, so the caller should run as the first instance.
        /// </summary>
        public static bool SendMessageToRunningInstance(string settings_file_path)
        {
            try
            {
                using (var client = new NamedPipeClientStream(".", PipeName, PipeDirection.Out))
                {
                    client.Connect(500);
                    using (var writer = new StreamWriter(client))
                    {
                        writer.WriteLine(string.IsNullOrEmpty(settings_file_path) ? GO_TO_TOP : OPEN_FILE + Path.GetFullPath(settings_file_path));
                    }
                }
                return true;
            }
            catch
            {
                return false;
            }
        }
    }
}
