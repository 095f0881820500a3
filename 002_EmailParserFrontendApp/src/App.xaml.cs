using System;
using System.IO;
using System.Threading;
using System.Windows;
using EmailParserFrontendApp.InternalServices;

namespace EmailParserFrontendApp
{
    /// <summary>
    /// Entry point. Only one frontend runs per user session: a second start hands its settings file
    /// (or, without one, "come to the top") to the running instance through ListenerOpenFileAndGoToTop
    /// and ends. The first instance shows MainWindow and gives it the settings file of its command line.
    /// </summary>
    public partial class App : Application
    {
        private const string SINGLE_INSTANCE_MUTEX_NAME = "Local\\EmailParserFrontendApp_single_instance";

        [STAThread]
        public static void Main(string[] args)
        {
            // The only argument is the path of a settings file (*.epsettings), e.g. from Explorer's "open with".
            string settings_file_path = null;
            if (args.Length > 0 && string.IsNullOrWhiteSpace(args[0]) == false)
            {
                settings_file_path = Path.GetFullPath(args[0]);
            }

            bool is_first_instance;
            using (var single_instance_mutex = new Mutex(true, SINGLE_INSTANCE_MUTEX_NAME, out is_first_instance))
            {
                if (is_first_instance == false)
                {
                    // The running instance starts listening a moment after its window loads, so a
                    // start right after it may need a few tries.
                    for (var i = 0; i < 20; i++)
                    {
                        if (ListenerOpenFileAndGoToTop.SendMessageToRunningInstance(settings_file_path))
                        {
                            break;
                        }
                        Thread.Sleep(500);
                    }
                    return;
                }

                var app = new App();
                app.InitializeComponent();

                var main_window = new MainWindow();
                main_window.Show();

                if (settings_file_path != null)
                {
                    // Before the backend connection the window only stores the path, and loads it
                    // once connected.
                    main_window.CallbackLoadSettingsOnReceivedMessage(settings_file_path);
                }

                app.Run(main_window);
            }
        }
    }
}
