using System;
using System.Windows;
using System.ComponentModel;
using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Sources;
using EmailParserFrontendApp.ApiClient;
using EmailParserFrontendApp.InternalServices;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Input;

namespace EmailParserFrontendApp.Tabs.Sources {
	/// <summary>
	/// Lists the folders of an Office 365 mailbox through the backend's folder task
	/// (BeginTaskGetOffice365Folders / GetTaskResultGetOffice365Folders).
	/// </summary>
	public partial class BrowseOffice365FoldersDialog : Window {

		BackgroundWorker get_folders_worker;
		SourceOffice365 email_source_to_browse_folders;
		/// <summary>
		/// Read by the caller when the dialog closes with true.
		/// </summary>
		public Office365FolderInfo currently_selected_folder;

		public BrowseOffice365FoldersDialog(SourceOffice365 email_source_to_browse_folders_param, Office365FolderInfo currently_selected_folder_param) {
			InitializeComponent();
			listview_folders.Visibility = Visibility.Hidden;
			textblock_error.Visibility = Visibility.Hidden;

			email_source_to_browse_folders = email_source_to_browse_folders_param;
			currently_selected_folder = currently_selected_folder_param;

			Title = Title + email_source_to_browse_folders.name;

			get_folders_worker = new BackgroundWorker();
			get_folders_worker.DoWork += Get_folders_worker_DoWork;
			get_folders_worker.RunWorkerCompleted += Get_folders_worker_RunWorkerCompleted;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			// The backend reads the mailbox with its own copy of the source (the name is the
			// account), so the edited source is sent first.
			ItemsStore.ManuallyTriggerItemUpdateInTheBackend(email_source_to_browse_folders);
			get_folders_worker.RunWorkerAsync(email_source_to_browse_folders);
		}

		private void Get_folders_worker_DoWork(object sender, DoWorkEventArgs e) {
			try {
				SourceOffice365 email_source = (e.Argument as SourceOffice365);
				int task_id = Proxy.client.BeginTaskGetOffice365Folders(email_source.id);

				ApiClient.Model.TaskResultOfArrayOfOffice365FolderInfo task = null;
				// At most 30 polls, one a second.
				for (int times_tried = 0; times_tried < 30; times_tried++) {
					Thread.Sleep(1000);
					task = Proxy.client.GetTaskResultGetOffice365Folders(task_id);
					if (task.status != ApiClient.Model.TaskStatus.Running)
						break;
				}

				if (task.status == ApiClient.Model.TaskStatus.Errored)
					throw new Exception("Error while retrieving the folders from Office 365: " + task.error_message);

				if (task.status == ApiClient.Model.TaskStatus.Running)
					throw new Exception("Timed out while retrieving the folders from Office 365.");

				e.Result = task.result;
			} catch (Exception ex) {
				e.Result = ex.Message;
			}
		}

		private void Get_folders_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			try {
				stackpanel_running_animation.Visibility = Visibility.Hidden;
				if (e.Result is System.Collections.Generic.IEnumerable<Office365FolderInfo>) {
					foreach (var folder in (e.Result as System.Collections.Generic.IEnumerable<Office365FolderInfo>)) {
						int index = listview_folders.Items.Add(folder);
						if (currently_selected_folder != null && folder.entity_id == currently_selected_folder.entity_id)
							listview_folders.SelectedIndex = index;
					}
					listview_folders.Visibility = Visibility.Visible;
				} else if (e.Result is string) {
					textblock_error.Visibility = Visibility.Visible;
					textblock_error.Text = e.Result as string;
				}
			} catch {
			}
		}

		private void button_ok_Click(object sender, RoutedEventArgs e) {
			this.DialogResult = listview_folders.SelectedItems.Count > 0;
		}

		private void listview_folders_SelectionChanged(object sender, SelectionChangedEventArgs e) {
			if (e.AddedItems.Count > 0)
				currently_selected_folder = e.AddedItems[0] as Office365FolderInfo;
		}

		private void listview_folders_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			button_ok_Click(sender, e);
		}
	}
}
