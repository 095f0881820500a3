using EmailParserFrontendApp.ApiClient;
using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Sources;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace EmailParserFrontendApp.Tabs.Sources
{
    /// <summary>
    /// Browses the emails of the source in the DataContext through the backend: a page of uids
    /// (BeginTaskGetEmailUids), their headers (BeginTaskGetListOfBriefEmails), one email
    /// (BeginTaskGetEmail) shown in a browser with its attachments (saved by
    /// DialogSaveAttachment), the .eml download (DownloadEmailFile) and the processing queue
    /// (AddEmailUidsToTheProcessingQueue). In pick mode a click on the body reports the element's
    /// XPath through ScriptManager.
    /// </summary>
    public partial class PanelEmailViewer : UserControl
    {
        private const int emails_per_page = 50;
        private const int download_chunk_size = 512 * 1024;

        /// <summary>
        /// Set by ScriptManager when an element is clicked in pick mode, just before
        /// event_selected_html is set.
        /// </summary>
        public string selected_html_xpath;
        public EventWaitHandle event_selected_html = new EventWaitHandle(false, EventResetMode.AutoReset);
        /// <summary>
        /// Makes the shown bodies report clicks (for an HTML tag field). Set before DataContext.
        /// </summary>
        public bool pick_html_element_mode;
        /// <summary>
        /// HTML body of the email being shown.
        /// </summary>
        public string current_email_html;

        private int page_number = 1;
        private int total_number_of_emails;
        private string current_email_uid;
        /// <summary>
        /// Each load takes a new number; an answer to an older load is dropped.
        /// </summary>
        private int load_generation;

        public PanelEmailViewer()
        {
            InitializeComponent();
            this.webbrowser_email_body.ObjectForScripting = new ScriptManager(this);
            this.combobox_sort_order.SelectedItem = EmailSortOrder.by_date_descending;
        }

        private Source source
        {
            get { return this.DataContext as Source; }
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            this.textblock_pick_html_element_hint.Visibility = pick_html_element_mode ? Visibility.Visible : Visibility.Collapsed;
            this.page_number = 1;
            LoadPage();
        }

        #region list of emails

        /// <summary>
        /// Gets the uids of the current page, then their brief descriptions, and lists them.
        /// </summary>
        private void LoadPage()
        {
            if (source == null) { return; }
            int source_id = source.id;
            string search_query = this.textbox_search.Text;
            var sort_order = this.combobox_sort_order.SelectedItem is EmailSortOrder ? (EmailSortOrder)this.combobox_sort_order.SelectedItem : EmailSortOrder.by_date_descending;
            int page = this.page_number;
            int generation = ++load_generation;
            ShowWorking("Getting the list of emails...");

            Task.Run(() =>
            {
                try
                {
                    int task_id = Proxy.client.BeginTaskGetEmailUids(search_query, sort_order, source_id, page, emails_per_page);
                    TaskResultOfEmailUidsSubset uids_task;
                    while (true)
                    {
                        uids_task = Proxy.client.GetTaskResultGetEmailUids(task_id);
                        if (uids_task.status != ApiClient.Model.TaskStatus.Running || generation != load_generation) { break; }
                        ShowProgress(generation, uids_task.progress_message);
                        Thread.Sleep(500);
                    }
                    if (uids_task.status == ApiClient.Model.TaskStatus.Errored) { throw new Exception(uids_task.error_message); }
                    if (generation != load_generation) { return; }

                    var brief_emails = new ObservableCollection<BriefEmail>();
                    if (uids_task.result.uids != null && uids_task.result.uids.Count > 0)
                    {
                        task_id = Proxy.client.BeginTaskGetListOfBriefEmails(source_id, uids_task.result.uids);
                        TaskResultOfArrayOfBriefEmail brief_task;
                        while (true)
                        {
                            brief_task = Proxy.client.GetTaskResultGetListOfBriefEmails(task_id);
                            if (brief_task.status != ApiClient.Model.TaskStatus.Running || generation != load_generation) { break; }
                            ShowProgress(generation, brief_task.progress_message);
                            Thread.Sleep(500);
                        }
                        if (brief_task.status == ApiClient.Model.TaskStatus.Errored) { throw new Exception(brief_task.error_message); }
                        brief_emails = brief_task.result;
                    }

                    Dispatcher.Invoke(() =>
                    {
                        if (generation != load_generation) { return; }
                        this.total_number_of_emails = uids_task.result.number;
                        this.listview_emails.ItemsSource = brief_emails;
                        int number_of_pages = Math.Max(1, (total_number_of_emails + emails_per_page - 1) / emails_per_page);
                        this.textblock_page.Text = "Page " + page_number + " of " + number_of_pages;
                        this.button_previous_page.IsEnabled = page_number > 1;
                        this.button_next_page.IsEnabled = page_number < number_of_pages;
                        ShowDone(total_number_of_emails + " email(s).");
                    });
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() => { if (generation == load_generation) { ShowDone("Could not get the list of emails: " + ex.Message); } });
                }
            });
        }

        private void button_previous_page_Click(object sender, RoutedEventArgs e)
        {
            if (page_number > 1) { page_number--; LoadPage(); }
        }

        private void button_next_page_Click(object sender, RoutedEventArgs e)
        {
            page_number++;
            LoadPage();
        }

        private void button_refresh_Click(object sender, RoutedEventArgs e)
        {
            LoadPage();
        }

        private void textbox_search_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)
            {
                page_number = 1;
                LoadPage();
            }
        }

        private void combobox_sort_order_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (this.IsLoaded) { page_number = 1; LoadPage(); }
        }

        #endregion list of emails

        #region one email

        private void listview_emails_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var brief_email = this.listview_emails.SelectedItem as BriefEmail;
            if (brief_email == null || source == null || brief_email.uid == current_email_uid) { return; }
            OpenEmail(source.id, brief_email.uid);
        }

        /// <summary>
        /// Downloads one email through the backend and shows its HTML body and attachment names.
        /// </summary>
        private void OpenEmail(int source_id, string uid)
        {
            current_email_uid = uid;
            this.combobox_attachments.ItemsSource = null;
            this.button_save_attachment.IsEnabled = false;
            ShowWorking("Opening the email...");

            Task.Run(() =>
            {
                try
                {
                    int task_id = Proxy.client.BeginTaskGetEmail(source_id, uid);
                    TaskResultOfEmail email_task;
                    while (true)
                    {
                        email_task = Proxy.client.GetTaskResultGetEmail(task_id);
                        if (email_task.status != ApiClient.Model.TaskStatus.Running) { break; }
                        Thread.Sleep(300);
                    }
                    if (email_task.status == ApiClient.Model.TaskStatus.Errored) { throw new Exception(email_task.error_message); }

                    Email email = email_task.result;
                    Dispatcher.Invoke(() =>
                    {
                        if (uid != current_email_uid) { return; }
                        current_email_html = GetFieldValues(email, "#body_html").FirstOrDefault() ?? "";
                        this.webbrowser_email_body.NavigateToString(pick_html_element_mode ? current_email_html + pick_html_element_script : AsDocument(current_email_html));
                        this.combobox_attachments.ItemsSource = GetFieldValues(email, "#attached_file");
                        ShowDone("");
                    });
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() => ShowDone("Could not open the email: " + ex.Message));
                }
            });
        }

        /// <summary>
        /// NavigateToString refuses an empty string.
        /// </summary>
        private static string AsDocument(string html)
        {
            return string.IsNullOrEmpty(html) ? "<html><body></body></html>" : html;
        }

        /// <summary>
        /// Reports the XPath of the clicked element (positions counted among same-named siblings,
        /// from 1) to ScriptManager.SelectedHTMLElement; outlines the element under the mouse.
        /// </summary>
        private const string pick_html_element_script = @"
<script type=""text/javascript"">
function ep_xpath(el) {
  var path = '';
  for (; el && el.nodeType == 1; el = el.parentNode) {
    var i = 1;
    for (var s = el.previousSibling; s; s = s.previousSibling) { if (s.nodeType == 1 && s.nodeName == el.nodeName) i++; }
    path = '/' + el.nodeName.toLowerCase() + '[' + i + ']' + path;
  }
  return path;
}
document.onmouseover = function (e) { e = e || window.event; var t = e.target || e.srcElement; t.style.outline = '2px solid red'; };
document.onmouseout = function (e) { e = e || window.event; var t = e.target || e.srcElement; t.style.outline = ''; };
document.onclick = function (e) { e = e || window.event; var t = e.target || e.srcElement; window.external.SelectedHTMLElement(ep_xpath(t)); return false; };
</script>";

        private static List<string> GetFieldValues(Email email, string field_name)
        {
            ObservableCollection<string> values;
            if (email != null && email.fields != null && email.fields.internal_dict != null && email.fields.internal_dict.TryGetValue(field_name, out values))
            {
                return values.ToList();
            }
            return new List<string>();
        }

        private void combobox_attachments_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            this.button_save_attachment.IsEnabled = this.combobox_attachments.SelectedIndex >= 0;
        }

        /// <summary>
        /// Attachments are numbered in the order of the email's attachment names.
        /// </summary>
        private void button_save_attachment_Click(object sender, RoutedEventArgs e)
        {
            int attachment_index = this.combobox_attachments.SelectedIndex;
            if (attachment_index < 0 || source == null || current_email_uid == null) { return; }

            var dialog = new SaveFileDialog() { FileName = this.combobox_attachments.SelectedItem as string };
            if (dialog.ShowDialog(Window.GetWindow(this)) != true) { return; }

            try
            {
                long attachment_size = Proxy.client.GetAttachmentSize(source.id, current_email_uid, attachment_index);
                var save_dialog = new DialogSaveAttachment(source.id, current_email_uid, attachment_index, attachment_size, dialog.FileName);
                save_dialog.Owner = Window.GetWindow(this);
                save_dialog.ShowDialog();
            }
            catch (Exception ex)
            {
                _ = MessageBox.Show("Could not save the attachment: " + ex.Message);
            }
        }

        /// <summary>
        /// Saves the selected email as an .eml file, fetched in chunks.
        /// </summary>
        private void button_download_email_Click(object sender, RoutedEventArgs e)
        {
            var brief_email = this.listview_emails.SelectedItem as BriefEmail;
            if (brief_email == null || source == null) { return; }

            var dialog = new SaveFileDialog() { FileName = "email.eml", Filter = "Email (*.eml)|*.eml" };
            if (dialog.ShowDialog(Window.GetWindow(this)) != true) { return; }

            int source_id = source.id;
            string uid = brief_email.uid;
            string path = dialog.FileName;
            ShowWorking("Saving the email...");
            Task.Run(() =>
            {
                try
                {
                    using (var file = new FileStream(path, FileMode.Create, FileAccess.Write))
                    {
                        int offset = 0;
                        while (true)
                        {
                            FileChunk chunk = Proxy.client.DownloadEmailFile(uid, source_id, offset, download_chunk_size);
                            // The backend answers null when it cannot read the email.
                            if (chunk == null) { throw new Exception("the backend could not read the email."); }
                            file.Write(chunk.chunk_byte_array, 0, chunk.chunk_byte_array.Length);
                            offset += chunk.chunk_byte_array.Length;
                            if (chunk.chunk_byte_array.Length == 0 || offset >= chunk.total_file_size) { break; }
                        }
                    }
                    Dispatcher.Invoke(() => ShowDone("Email saved to " + path));
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() => ShowDone("Could not save the email: " + ex.Message));
                }
            });
        }

        #endregion one email

        /// <summary>
        /// Queues the selected emails in the backend, which runs them through the source's filters,
        /// parsers and actions as if they had just arrived.
        /// </summary>
        private void button_process_selected_Click(object sender, RoutedEventArgs e)
        {
            if (source == null) { return; }
            var uids = new ObservableCollection<string>(this.listview_emails.SelectedItems.Cast<BriefEmail>().Select(b => b.uid));
            if (uids.Count == 0) { return; }

            int source_id = source.id;
            Task.Run(() =>
            {
                try
                {
                    Proxy.client.AddEmailUidsToTheProcessingQueue(uids, source_id);
                    Dispatcher.Invoke(() =>
                    {
                        ShowDone(uids.Count + " email(s) sent to processing; the results appear in the output.");
                        var main_window = Window.GetWindow(this) as MainWindow;
                        if (main_window != null) { main_window.force_output_and_event_refresh.Set(); }
                    });
                }
                catch (Exception ex)
                {
                    Dispatcher.Invoke(() => ShowDone("Could not send the emails to processing: " + ex.Message));
                }
            });
        }

        private void ShowWorking(string message)
        {
            this.textblock_status.Text = message;
            this.progressbar_working.Visibility = Visibility.Visible;
        }

        private void ShowProgress(int generation, string message)
        {
            if (string.IsNullOrEmpty(message)) { return; }
            Dispatcher.Invoke(() => { if (generation == load_generation) { this.textblock_status.Text = message; } });
        }

        private void ShowDone(string message)
        {
            this.textblock_status.Text = message;
            this.progressbar_working.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Called by the host when the viewer is closed: answers from running loads are dropped.
        /// </summary>
        public void Closing()
        {
            load_generation++;
            current_email_uid = null;
        }
    }
}
