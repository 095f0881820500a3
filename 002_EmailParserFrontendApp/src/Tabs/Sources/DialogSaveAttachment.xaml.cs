/*
 * Downloads one email attachment through the API into a local file, chunk by chunk, on a
 * BackgroundWorker while the window shows progress. The constructor packs the download details
 * into a parameters object, which Window_Loaded passes to the worker. The worker reaches the UI
 * only through Dispatcher.Invoke. Cancel sets a token that is checked between chunks; on success
 * the window closes itself, and on error it shows the message and swaps Cancel for Close.
 */
using System;
using System.Windows;
using System.ComponentModel;
using EmailParserFrontendApp.ApiClient;
using System.Threading;
using System.IO;
using FontAwesome5;

namespace EmailParserFrontendApp.Tabs.Sources {
	/// <summary>
	/// Interaction logic for DialogSaveAttachment.xaml
	/// </summary>
	public partial class DialogSaveAttachment : Window {

		/// <summary>
		/// Set by the Cancel button and read by the worker after each chunk is written.
		/// </summary>
		CancellationTokenSource cancel_clicked = new CancellationTokenSource();

		/*
		 * Background worker for downloading the attachment. Params used to pass outside
		 * data to the background worker (e.g. Path to file to be kept, size of file, etc).
		 */
		BackgroundWorker download_file_background_worker = new BackgroundWorker();
		BackgroundWorkerParameters background_worker_parameters = new BackgroundWorkerParameters();

		public DialogSaveAttachment(
			int email_source_id, 
			string email_uid, 
			int attachment_index, 
			long attachment_size, 
			string file_to_be_saved_path
		) {
			InitializeComponent();

			background_worker_parameters.email_uid = email_uid;
			background_worker_parameters.email_source_id = email_source_id;
			background_worker_parameters.attachment_index = attachment_index;
			background_worker_parameters.file_to_be_saved_path = file_to_be_saved_path;
			background_worker_parameters.attachment_size = attachment_size;
			download_file_background_worker.DoWork += Download_file_background_worker_DoWork;
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			download_file_background_worker.RunWorkerAsync(background_worker_parameters);
		}

		private void Download_file_background_worker_DoWork(object sender, DoWorkEventArgs args) {
			FileStream save_file = null;
			try {
				var background_worker_parameters = args.Argument as BackgroundWorkerParameters;

				int chunk_size = 512 * 1024;

				// FileMode.Create overwrites any existing file at the path.
				save_file = new FileStream(background_worker_parameters.file_to_be_saved_path, FileMode.Create, FileAccess.Write);

				Dispatcher.Invoke(() => {
					label_progress.Text = "Saving attachment to file (" + GetHumanReadableFileSize(background_worker_parameters.attachment_size) + ")";
				});
				
				// Integer division plus one: a 700,000-byte attachment gives 700,000 / 524,288 + 1
				// = 2 requests, at offsets 0 and 524,288.
				long number_of_chunks = background_worker_parameters.attachment_size / chunk_size + 1;
				for (int i = 0; i < number_of_chunks; i++) {
					var chunk = Proxy.client.DownloadEmailAttachment(background_worker_parameters.email_source_id, background_worker_parameters.email_uid, background_worker_parameters.attachment_index, i * chunk_size, chunk_size);

					save_file.Write(chunk.chunk_byte_array, 0, Convert.ToInt32(chunk.chunk_byte_array.Length));

					// Checked after the write, so the chunk just fetched is kept; breaking out
					// still closes the file and the window, leaving the bytes written so far.
					if (cancel_clicked.IsCancellationRequested)
						break;

					Dispatcher.Invoke(() => {
						// Invoke is synchronous, so the lambda sees the current i; with 2 chunks
						// the bar shows 0 and then 50, and the window closes before it reaches
						// 100.
						progress_bar.Value = (i * 100 / number_of_chunks);
					});
				}

				save_file.Close();

				Dispatcher.Invoke(() => this.Close());
			} catch (Exception ex) {
				if (save_file != null)
					save_file.Close();
				Dispatcher.Invoke(() => {
					label_progress.Text = ex.Message;
					button_close.Visibility = Visibility.Visible;
					button_cancel.Visibility = Visibility.Hidden;
				});
			}
		}

		/// <summary>
		/// Divides by 1024 until the value is below 1024 or the unit is TB: 1,572,864 becomes 1536
		/// and then 1.5, formatted with up to two decimals as "1.5 MB".
		/// </summary>
		private string GetHumanReadableFileSize(double len) {
			string[] sizes = { "B", "kB", "MB", "GB", "TB" };
			int order = 0;
			while (len >= 1024 && order < sizes.Length - 1) {
				order++;
				len = len / 1024;
			}
			string result = String.Format("{0:0.##} {1}", len, sizes[order]);
			return result;
		}

		private void button_cancel_Click(object sender, RoutedEventArgs e) {
			cancel_clicked.Cancel();
		}

		private void button_close_Click(object sender, RoutedEventArgs e) {
			this.Close();
		}

		private class BackgroundWorkerParameters {
			public string file_to_be_saved_path;
			public string email_uid;
			public int email_source_id;
			public int attachment_index;
			public long attachment_size;
		}
	}
}
