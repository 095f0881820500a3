/*
 * Lets the user pick a Gmail label for an email source. When the window loads, a BackgroundWorker
 * asks the API to start a label-fetch task and polls it for the result. It passes either the label
 * collection or an error message to the completion handler, which runs on the UI thread and fills
 * the list or shows the error. The caller reads currently_selected_label after the dialog closes;
 * it starts as the passed-in value and changes only when the user selects a list item.
 */
using System;
using System.Windows;
using System.ComponentModel;
using EmailParserFrontendApp.ApiClient.Model.Sources;
using EmailParserFrontendApp.ApiClient;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Input;

namespace EmailParserFrontendApp.Tabs.Sources {
	/// <summary>
	/// Interaction logic for BrowseGmailLabelsDialog.xaml
	/// </summary>
	public partial class BrowseGmailLabelsDialog : Window {

		BackgroundWorker get_gmail_labels_worker;
		SourceGmail email_source_to_browse_labels;
		/// <summary>
		/// Public so the caller can read the chosen label after the dialog closes; it keeps the
		/// value passed in if nothing is selected.
		/// </summary>
		public string currently_selected_label;

		public BrowseGmailLabelsDialog(SourceGmail email_source_to_browse_labels_param, string currently_selected_label_param) {
			InitializeComponent();
			// All three start hidden; Window_Loaded shows the running animation, and the
			// completion handler reveals either the list or the error text.
			listview_gmail_labels.Visibility = Visibility.Hidden;
			textblock_error.Visibility = Visibility.Hidden;
			stackpanel_running_animation.Visibility = Visibility.Hidden;

			email_source_to_browse_labels = email_source_to_browse_labels_param;
			currently_selected_label = currently_selected_label_param;

			// The source name is appended to the title text defined in XAML.
			Title = Title + email_source_to_browse_labels.name;

			get_gmail_labels_worker = new BackgroundWorker();
			get_gmail_labels_worker.DoWork += Get_gmail_labels_worker_DoWork;
			get_gmail_labels_worker.RunWorkerCompleted += Get_gmail_labels_worker_RunWorkerCompleted;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			stackpanel_running_animation.Visibility = Visibility.Visible;
			get_gmail_labels_worker.RunWorkerAsync(email_source_to_browse_labels);
		}

		private void Get_gmail_labels_worker_DoWork(object sender, DoWorkEventArgs e) {
			try {
				SourceGmail email_source = (e.Argument as SourceGmail);
				int task_id = Proxy.client.BeginTaskGetGmailLabels(email_source.id);

				ApiClient.Model.TaskResultOfArrayOfstring task = null;
				// Polls at most 10 times with a one-second sleep after each poll, so the wait is
				// about 10 seconds at most, and even a task that has already finished costs one
				// second.
				for (int times_tried = 0; times_tried < 10; times_tried++) {
					task = Proxy.client.GetTaskResultGetGmailLabels(task_id);
					Thread.Sleep(1000);
					if (task.status != ApiClient.Model.TaskStatus.Running)
						break;
				}

				if (task.status == ApiClient.Model.TaskStatus.Errored)
					throw new Exception("Error while retrieving labels from Gmail: " + task.error_message);

				// A task still Running after the tenth poll is reported as a timeout.
				if (task.status == ApiClient.Model.TaskStatus.Running)
					throw new Exception("Timed out while retrieving labels from Gmail.");
				
				e.Result = task.result;
			} catch (Exception ex) {
				// Errors are passed on as the plain message string, which the completion handler
				// tells apart from a label collection by its type.
				e.Result = ex.Message;
			}
		}

		private void Get_gmail_labels_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			try {
				stackpanel_running_animation.Visibility = Visibility.Hidden;
				// A result of any other type leaves both the list and the error text hidden.
				if(e.Result is System.Collections.ObjectModel.ObservableCollection<string>){
					foreach (var label in (e.Result as System.Collections.ObjectModel.ObservableCollection<string>)) {
						int listview_item_index = listview_gmail_labels.Items.Add(label);
					}
					listview_gmail_labels.Visibility = Visibility.Visible;
					textblock_error.Visibility = Visibility.Hidden;
				} else if (e.Result is string) {
					listview_gmail_labels.Visibility = Visibility.Hidden;
					textblock_error.Visibility = Visibility.Visible;
					textblock_error.Text = e.Result as string;
				}
			} catch {
				// do nothing
			}
			
		}

		private void button_ok_Click(object sender, RoutedEventArgs e) {
			// With no selection the dialog closes with false and currently_selected_label keeps
			// its earlier value.
			if (listview_gmail_labels.SelectedItems.Count == 0) {
				this.DialogResult = false;
				return;
			}

			this.DialogResult = true;
		}

		private void listview_gmail_labels_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (e.AddedItems.Count > 0)
				currently_selected_label = e.AddedItems[0] as string;
		}

		private void listview_gmail_labels_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			// A double-click acts like OK and accepts the label that the click just selected.
			button_ok_Click(sender, e);
		}
	}
}
