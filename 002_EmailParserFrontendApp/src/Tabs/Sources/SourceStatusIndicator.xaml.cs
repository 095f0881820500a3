using EmailParserFrontendApp.ApiClient;
using EmailParserFrontendApp.ApiClient.Model;
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace EmailParserFrontendApp.Tabs.Sources
{
    /// <summary>
    /// Shows the status of the source in the DataContext, read from the backend with
    /// GetSourceStatus every two seconds until the hosting editor calls Closing.
    /// </summary>
    public partial class SourceStatusIndicator : UserControl
    {
        private DispatcherTimer dispatcher_timer_poll_status = new DispatcherTimer();
        /// <summary>
        /// Keeps a slow call from stacking up more calls.
        /// </summary>
        private bool request_in_progress;

        public SourceStatusIndicator()
        {
            InitializeComponent();

            this.dispatcher_timer_poll_status.Interval = TimeSpan.FromSeconds(2);
            this.dispatcher_timer_poll_status.Tick += Dispatcher_timer_poll_status_Tick;
        }

        private void UserControl_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (e.NewValue is Item)
            {
                this.dispatcher_timer_poll_status.Start();
                Dispatcher_timer_poll_status_Tick(this, EventArgs.Empty);
            }
            else
            {
                this.dispatcher_timer_poll_status.Stop();
            }
        }

        private void Dispatcher_timer_poll_status_Tick(object sender, EventArgs e)
        {
            var item = this.DataContext as Item;
            if (item == null || this.request_in_progress) { return; }

            int id = item.id;
            this.request_in_progress = true;
            Task.Run(() =>
            {
                string status;
                try
                {
                    status = Proxy.client.GetSourceStatus(id);
                }
                catch (Exception ex)
                {
                    status = null;
                    Dispatcher.Invoke(() => ShowStatus("Status unavailable: " + ex.Message, Brushes.Gray));
                }

                Dispatcher.Invoke(() =>
                {
                    this.request_in_progress = false;
                    if (status == null) { return; }
                    ShowStatus(status.Length == 0 ? "Starting..." : status, ColourOfStatus(status));
                });
            });
        }

        /// <summary>
        /// Statuses are free text: failures carry "error", "failed" or "missing", a disabled
        /// source says so, anything else is taken as working.
        /// </summary>
        private static Brush ColourOfStatus(string status)
        {
            string lower = status.ToLowerInvariant();
            if (lower.Contains("error") || lower.Contains("failed") || lower.Contains("missing") || lower.Contains("time out"))
            {
                return Brushes.Red;
            }
            if (lower.StartsWith("disabled") || status.Length == 0)
            {
                return Brushes.Gray;
            }
            return Brushes.LimeGreen;
        }

        private void ShowStatus(string text, Brush colour)
        {
            this.textblock_status.Text = "Status: " + text;
            this.ellipse_status.Fill = colour;
        }

        /// <summary>
        /// Called by the source editor when its tab closes.
        /// </summary>
        public void Closing()
        {
            this.dispatcher_timer_poll_status.Stop();
        }
    }
}
