using EmailParserFrontendApp.ApiClient;
using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Fields;
using EmailParserFrontendApp.InternalServices;
using Microsoft.Win32;
using System;
using System.IO;
using System.Security.Cryptography;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace EmailParserFrontendApp.Tabs.Fields
{
    /// <summary>
    /// Test area of PanelField for the attachment reader. The chosen file is uploaded to the
    /// backend in chunks under its MD5 checksum (skipped when the backend already has it), the
    /// field keeps the checksum and path, and TestField reads the file there.
    /// </summary>
    public partial class TestingAreaForAttachments : UserControl
    {
        /// <summary>
        /// Below the backend's 1 MiB array limit.
        /// </summary>
        private const int upload_chunk_size = 512 * 1024;

        public TestingAreaForAttachments()
        {
            InitializeComponent();
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.listbox_results.ItemsSource = null;
            this.textblock_status.Text = "";
            ShowError(null);
        }

        private void button_choose_file_Click(object sender, RoutedEventArgs e)
        {
            var field = this.DataContext as FieldAttachmentReader;
            if (field == null) { return; }

            var dialog = new OpenFileDialog() { Title = "Choose a file to test the attachment reader with" };
            if (dialog.ShowDialog(Window.GetWindow(this)) != true) { return; }

            field.test_file_path = dialog.FileName;
            field.test_file_checksum = "";
            this.textbox_test_file_path.GetBindingExpression(TextBox.TextProperty).UpdateTarget();
            RunTest(field);
        }

        private void button_test_Click(object sender, RoutedEventArgs e)
        {
            var field = this.DataContext as FieldAttachmentReader;
            if (field == null) { return; }
            RunTest(field);
        }

        /// <summary>
        /// Upload (if needed), push the field, TestField; all off the UI thread.
        /// </summary>
        private void RunTest(FieldAttachmentReader field)
        {
            string path = field.test_file_path;
            if (string.IsNullOrEmpty(path))
            {
                ShowError("Choose a file first.");
                return;
            }

            this.button_test.IsEnabled = false;
            this.button_choose_file.IsEnabled = false;
            ShowError(null);
            this.textblock_status.Text = "Testing...";

            Task.Run(() =>
            {
                FieldParsingResults results = null;
                string error = null;
                try
                {
                    string checksum = GetMD5Hash(path);
                    if (!Proxy.client.IsTestFieldAttachedFileAvailable(checksum))
                    {
                        Dispatcher.Invoke(() => this.textblock_status.Text = "Uploading the file...");
                        UploadFile(path, checksum);
                    }

                    // The backend tests its own copy of the field, which must name the file.
                    Dispatcher.Invoke(() =>
                    {
                        field.test_file_checksum = checksum;
                        ItemsStore.ManuallyTriggerItemUpdateInTheBackend(field);
                    });
                    results = Proxy.client.TestField(field.id);
                }
                catch (Exception ex)
                {
                    error = ex.Message;
                }

                Dispatcher.Invoke(() =>
                {
                    this.button_test.IsEnabled = true;
                    this.button_choose_file.IsEnabled = true;
                    if (field != this.DataContext) { return; }
                    if (results == null)
                    {
                        this.textblock_status.Text = "";
                        this.listbox_results.ItemsSource = null;
                        ShowError(error);
                        return;
                    }
                    this.textblock_status.Text = results.field_values.Count == 0 ? "No text was read." : results.field_values.Count + " value(s) read.";
                    ShowError(results.error_message);
                    this.listbox_results.ItemsSource = results.field_values;
                });
            });
        }

        private static void UploadFile(string path, string checksum)
        {
            using (var stream = File.OpenRead(path))
            {
                long total_size = stream.Length;
                var buffer = new byte[upload_chunk_size];
                long offset = 0;
                // An empty file still makes the first call, which creates it in the backend.
                do
                {
                    int read = stream.Read(buffer, 0, buffer.Length);
                    var chunk = new byte[read];
                    Array.Copy(buffer, chunk, read);
                    Proxy.client.UploadTestFieldAttachedFile(chunk, offset, read, total_size, checksum, Path.GetFileName(path));
                    offset += read;
                } while (offset < total_size);
            }
        }

        /// <summary>
        /// Lower-case hex without dashes, as the backend computes it.
        /// </summary>
        private static string GetMD5Hash(string path)
        {
            using (var md5 = MD5.Create())
            using (var stream = File.OpenRead(path))
            {
                return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
            }
        }

        private void ShowError(string message)
        {
            this.textblock_error.Text = message ?? "";
            this.textblock_error.Visibility = string.IsNullOrEmpty(message) ? Visibility.Collapsed : Visibility.Visible;
        }

        /// <summary>
        /// Called by PanelField when its tab closes. Nothing is held between tests.
        /// </summary>
        public void Closing()
        {
        }
    }
}
