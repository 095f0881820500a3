using EmailParserFrontendApp.ApiClient;
using System;
using System.ComponentModel;
using System.IO;
using System.Threading.Tasks;
using System.Windows;

namespace EmailParserFrontendApp.Settings
{
    /// <summary>
    /// Uploads a settings file to the backend in chunks (UploadSettingsFile), showing the
    /// progress, then has the backend load it (LoadEPSettingsFile), which replaces its lists and
    /// sends lists_reset. Closes by itself when done (DialogResult true); on error shows it.
    /// </summary>
    public partial class DialogLoadSettingsShowProgress : Window
    {
        private const int CHUNK_SIZE = 512 * 1024;

        private string settings_file_path;
        private bool is_working = false;

        public DialogLoadSettingsShowProgress(string settings_file_path)
        {
            InitializeComponent();
            this.settings_file_path = settings_file_path;
        }

        private async void Window_Loaded(object sender, RoutedEventArgs e)
        {
            is_working = true;
            try
            {
                await Task.Run(() =>
                {
                    var data = File.ReadAllBytes(settings_file_path);
                    long offset = 0;
                    do
                    {
                        var size = (int)Math.Min(CHUNK_SIZE, data.Length - offset);
                        var chunk = new byte[size];
                        Array.Copy(data, offset, chunk, 0, size);
                        Proxy.client.UploadSettingsFile(chunk, offset, size, data.Length);
                        offset += size;
                        var percent = data.Length == 0 ? 100 : offset * 100.0 / data.Length;
                        Dispatcher.Invoke(() => progressbar_upload.Value = percent);
                    }
                    while (offset < data.Length);

                    Dispatcher.Invoke(() =>
                    {
                        textblock_status.Text = "Loading the settings...";
                        progressbar_upload.IsIndeterminate = true;
                    });
                    Proxy.client.LoadEPSettingsFile(false);
                });
                is_working = false;
                DialogResult = true;
            }
            catch (Exception ex)
            {
                is_working = false;
                progressbar_upload.IsIndeterminate = false;
                textblock_status.Text = "The settings file could not be loaded: " + ex.Message;
                button_close.IsEnabled = true;
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // a half-sent file cannot be taken back: the window waits for the end
            e.Cancel = is_working;
        }

        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
