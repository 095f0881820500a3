using EmailParserFrontendApp.ApiClient.Model.Actions;
using EmailParserFrontendApp.Tabs.Actions;
using System.Windows;
using System.Windows.Controls;

namespace EmailParserFrontendApp.Tabs
{
    /// <summary>
    /// Tab of a Google Sheets action: shows its spreadsheet and opens DialogBrowseGoogleDriveFiles;
    /// the chosen file is stored in the action.
    /// </summary>
    public class ActionGoogleSheetTab : EpItemSubPanel
    {
        private TextBlock textblock_current = new TextBlock() { Margin = new Thickness(0, 0, 0, 8), TextWrapping = TextWrapping.Wrap };

        public ActionGoogleSheetTab()
        {
            var button_browse = new Button() { Content = "Choose Google Sheets file...", HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(8, 2, 8, 2) };
            button_browse.Click += button_browse_Click;
            var panel = new StackPanel() { Margin = new Thickness(10) };
            panel.Children.Add(textblock_current);
            panel.Children.Add(button_browse);
            Content = panel;
            DataContextChanged += (s, e) => ShowCurrent();
        }

        private void ShowCurrent()
        {
            var action = DataContext as ActionInsertToGoogleSheet;
            textblock_current.Text = action == null ? "" : "Spreadsheet: " +
                (string.IsNullOrEmpty(action.google_drive_file_name) ? "(none chosen)" : action.google_drive_file_name);
        }

        private void button_browse_Click(object sender, RoutedEventArgs e)
        {
            var action = DataContext as ActionInsertToGoogleSheet;
            if (action == null)
            {
                return;
            }
            var dialog = new DialogBrowseGoogleDriveFiles(action);
            dialog.Owner = Window.GetWindow(this);
            dialog.currently_selected_google_drive_file_id = action.google_drive_file_id;
            if (dialog.ShowDialog() == true)
            {
                action.google_drive_file_id = dialog.currently_selected_google_drive_file_id;
                action.google_drive_file_name = dialog.currently_selected_google_drive_file_name;
                ShowCurrent();
            }
        }
    }

    /// <summary>
    /// Tab of an AWS Lambda action: shows its function and opens DialogBrowseLambdaFunctions; the
    /// chosen function is stored in the action.
    /// </summary>
    public class ActionAwsLambdaTab : EpItemSubPanel
    {
        private TextBlock textblock_current = new TextBlock() { Margin = new Thickness(0, 0, 0, 8), TextWrapping = TextWrapping.Wrap };

        public ActionAwsLambdaTab()
        {
            var button_browse = new Button() { Content = "Choose Lambda function...", HorizontalAlignment = HorizontalAlignment.Left, Padding = new Thickness(8, 2, 8, 2) };
            button_browse.Click += button_browse_Click;
            var panel = new StackPanel() { Margin = new Thickness(10) };
            panel.Children.Add(textblock_current);
            panel.Children.Add(button_browse);
            Content = panel;
            DataContextChanged += (s, e) => ShowCurrent();
        }

        private void ShowCurrent()
        {
            var action = DataContext as ActionAwsLambda;
            textblock_current.Text = action == null ? "" : "Function: " +
                (string.IsNullOrEmpty(action.function_name) ? "(none chosen)" : action.function_name);
        }

        private void button_browse_Click(object sender, RoutedEventArgs e)
        {
            var action = DataContext as ActionAwsLambda;
            if (action == null)
            {
                return;
            }
            var dialog = new DialogBrowseLambdaFunctions(action.id);
            dialog.Owner = Window.GetWindow(this);
            dialog.currently_selected_awe_function_name = action.function_name;
            if (dialog.ShowDialog() == true)
            {
                action.function_name = dialog.currently_selected_awe_function_name;
                ShowCurrent();
            }
        }
    }
}
