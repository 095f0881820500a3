using System.Diagnostics;
using System.Net;
using System.Text;
using System.Windows;
using System.Windows.Controls;

namespace EmailParserFrontendApp.Tabs
{
    /// <summary>
    /// Shows the backend's output as the HTML it sends, and the frontend's own messages. Both Show
    /// methods may be called from any thread.
    /// </summary>
    public partial class OutputPanel : UserControl
    {
        private const int MAX_NODES = 5000;

        /// <summary>
        /// HTML received before the browser's document is ready.
        /// </summary>
        private StringBuilder pending_html = new StringBuilder();
        private bool is_document_ready = false;

        public OutputPanel()
        {
            InitializeComponent();
            webbrowser_output.LoadCompleted += (s, e) =>
            {
                is_document_ready = true;
                AppendToDocument(pending_html.ToString());
                pending_html.Clear();
            };
            // a clicked link must not replace the output: web links open in the browser
            webbrowser_output.Navigating += (s, e) =>
            {
                if (is_document_ready && e.Uri != null)
                {
                    e.Cancel = true;
                    if (e.Uri.Scheme == "http" || e.Uri.Scheme == "https")
                    {
                        try { Process.Start(e.Uri.ToString()); } catch { }
                    }
                }
            };
            Loaded += (s, e) =>
            {
                if (webbrowser_output.Document == null)
                {
                    webbrowser_output.NavigateToString("<html><head><meta charset='utf-8'></head><body style='font-family:Segoe UI,sans-serif;font-size:12px'></body></html>");
                }
            };
        }

        public void ShowDebugMessageFromClient(string message)
        {
            ShowHTMLMessage("<div style='color:gray'><pre>" + WebUtility.HtmlEncode(message ?? "") + "</pre></div>");
        }

        public void ShowHTMLMessage(string html)
        {
            Dispatcher.InvokeAsync(() =>
            {
                if (is_document_ready)
                {
                    AppendToDocument(html);
                }
                else
                {
                    pending_html.Append(html);
                }
            });
        }

        private void AppendToDocument(string html)
        {
            try
            {
                if (string.IsNullOrEmpty(html))
                {
                    return;
                }
                dynamic document = webbrowser_output.Document;
                document.body.insertAdjacentHTML("beforeEnd", html);
                // the oldest output goes once the panel holds a lot
                while (document.body.childNodes.length > MAX_NODES)
                {
                    document.body.removeChild(document.body.firstChild);
                }
                document.parentWindow.scrollTo(0, document.body.scrollHeight);
            }
            catch
            {
            }
        }

        private void button_clear_output_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                dynamic document = webbrowser_output.Document;
                document.body.innerHTML = "";
            }
            catch
            {
            }
        }
    }
}
