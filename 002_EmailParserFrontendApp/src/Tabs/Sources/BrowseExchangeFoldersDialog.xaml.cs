using System;
using System.Windows;
using System.ComponentModel;
using EmailParserFrontendApp.ApiClient.Model.Sources;
using EmailParserFrontendApp.ApiClient;
using EmailParserFrontendApp.InternalServices;
using System.Windows.Controls;
using System.Threading;
using System.Windows.Input;

namespace EmailParserFrontendApp.Tabs.Sources {
	/// <summary>
	/// Lists the folders of an Exchange mailbox through the backend's folder task
	/// (BeginTaskGetExchangeFolders / GetTaskResultGetExchangeFolders).
	/// </summary>
	public partial class BrowseExchangeFoldersDialog : Window {

		BackgroundWorker get_folders_worker;
		SourceExchange email_source_to_browse_folders;
		/// <summary>
		/// Never null: the caller reads its Length whatever the dialog result.
		/// </summary>
		public string currently_selected_folder;

		public BrowseExchangeFoldersDialog(SourceExchange email_source_to_browse_folders_param, string currently_selected_folder_param) {
			InitializeComponent();
			listview_folders.Visibility = Visibility.Hidden;
			textblock_error.Visibility = Visibility.Hidden;

			email_source_to_browse_folders = email_source_to_browse_folders_param;
			currently_selected_folder = currently_selected_folder_param ?? "";

			Title = Title + email_source_to_browse_folders.name;

			get_folders_worker = new BackgroundWorker();
			get_folders_worker.DoWork += Get_folders_worker_DoWork;
			get_folders_worker.RunWorkerCompleted += Get_folders_worker_RunWorkerCompleted;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			// The backend connects with its own copy of the source, so the URL and
			// credentials being edited are sent first.
			ItemsStore.ManuallyTriggerItemUpdateInTheBackend(email_source_to_browse_folders);
			get_folders_worker.RunWorkerAsync(email_source_to_browse_folders);
		}

		private void Get_folders_worker_DoWork(object sender, DoWorkEventArgs e) {
			try {
				SourceExchange email_source = (e.Argument as SourceExchange);
				int task_id = Proxy.client.BeginTaskGetExchangeFolders(email_source.id);

				ApiClient.Model.TaskResultOfArrayOfstring task = null;
				// At most 30 polls, one a second.
				for (int times_tried = 0; times_tried < 30; times_tried++) {
					Thread.Sleep(1000);
					task = Proxy.client.GetTaskResultGetExchangeFolders(task_id);
					if (task.status != ApiClient.Model.TaskStatus.Running)
						break;
				}

				if (task.status == ApiClient.Model.TaskStatus.Errored)
					throw new Exception("Error while retrieving the folders from Exchange: " + task.error_message);

				if (task.status == ApiClient.Model.TaskStatus.Running)
					throw new Exception("Timed out while retrieving the folders from Exchange.");

				e.Result = task.result;
			} catch (Exception ex) {
				e.Result = ex.Message;
			}
		}

		private void Get_folders_worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {
			try {
				stackpanel_running_animation.Visibility = Visibility.Hidden;
				if (e.Result is System.Collections.Generic.IEnumerable<string>) {
					foreach (var folder in (e.Result as System.Collections.Generic.IEnumerable<string>)) {
						int index = listview_folders.Items.Add(folder);
						if (folder == currently_selected_folder)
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
				currently_selected_folder = e.AddedItems[0] as string;
		}

		private void listview_folders_MouseDoubleClick(object sender, MouseButtonEventArgs e) {
			button_ok_Click(sender, e);
		}
	}
}
