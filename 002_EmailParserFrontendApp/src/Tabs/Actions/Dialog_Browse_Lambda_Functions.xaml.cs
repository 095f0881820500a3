/*
 * Fetches the AWS Lambda functions available for one action id from the backend, lists them, and
 * returns the user's pick. Window_Loaded starts a BackgroundWorker whose handler makes the
 * blocking Proxy.client call off the UI thread. It then marshals the results onto the dispatcher,
 * fills an observable collection bound to the list view, and preselects the entry named in
 * currently_selected_awe_function_name. ChangeUIState moves the controls between working, loaded,
 * empty and error views. The choose button, menu item and double-click all end in
 * ChooseSelectedFileAndCloseDialog, which writes the chosen name back into that same public field
 * and sets DialogResult.
 */
using EmailParserFrontendApp.ApiClient;
using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Actions;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EmailParserFrontendApp.Tabs.Actions
{
  /// <summary>
  /// Interaction logic for DialogBrowseLambdaFunctions.xaml
  /// </summary>
  public partial class DialogBrowseLambdaFunctions : Window
  {
    /// <summary>
    /// One collection instance is reused across reloads and cleared before each refill, so the list
    /// view's binding to it stays valid.
    /// </summary>
    private ObservableCollection<Object> retrieved_list_of_items { get; set; } = new ObservableCollection<Object>();
    /// <summary>
    /// Created once and reused by every refresh, so its DoWork handler is attached only in
    /// Window_Loaded.
    /// </summary>
    private BackgroundWorker background_worker_get_google_drive_items = new BackgroundWorker();
    private ActionInsertToGoogleSheet current_google_sheet_action;

    /// <summary>
    /// Serves as both input and output: it is read when the list loads to preselect a name, and
    /// overwritten when the dialog closes through a choose action.
    /// </summary>
    public string currently_selected_awe_function_name;
    /// <summary>
    /// Sent to the backend on every load and refresh to scope which functions are listed.
    /// </summary>
    int aws_action_id;
    public DialogBrowseLambdaFunctions(int aws_lambda_action_id)
    {
      InitializeComponent();

      aws_action_id = aws_lambda_action_id;
    }

    enum UIState
    {
      working = 0,
      loaded = 1,
      no_items = 2,
      error = 3,
    }

    /// <summary>
    /// Each state sets the same six control properties, so no earlier state's settings linger.
    /// error_message is used only by the error state. Dispatcher.Invoke lets the worker thread call
    /// this; on the UI thread it runs synchronously.
    /// </summary>
    private void ChangeUIState(UIState new_ui_state, string error_message = "")
    {
      this.Dispatcher.Invoke(() =>
      {
        switch (new_ui_state)
        {
          default:
            break;

          case UIState.loaded:
            listview_available_lambda_functions.Visibility = Visibility.Visible;
            icon_loading.Visibility = Visibility.Collapsed;
            icon_loaded.Visibility = Visibility.Visible;
            button_refresh.IsEnabled = true;
            textblock_error.Visibility = Visibility.Collapsed;
            button_choose_this_file.IsEnabled = true;
            break;

          case UIState.working:
            listview_available_lambda_functions.Visibility = Visibility.Visible;
            icon_loading.Visibility = Visibility.Visible;
            icon_loaded.Visibility = Visibility.Collapsed;
            button_refresh.IsEnabled = false;
            textblock_error.Visibility = Visibility.Collapsed;
            button_choose_this_file.IsEnabled = false;
            break;

          case UIState.no_items:
            listview_available_lambda_functions.Visibility = Visibility.Collapsed;
            icon_loading.Visibility = Visibility.Collapsed;
            icon_loaded.Visibility = Visibility.Visible;
            button_refresh.IsEnabled = true;
            textblock_error.Visibility = Visibility.Collapsed;
            button_choose_this_file.IsEnabled = false;
            break;

          case UIState.error:
            listview_available_lambda_functions.Visibility = Visibility.Collapsed;
            icon_loading.Visibility = Visibility.Collapsed;
            icon_loaded.Visibility = Visibility.Visible;
            button_refresh.IsEnabled = true;
            textblock_error.Visibility = Visibility.Visible;
            textblock_error.Text = error_message;
            button_choose_this_file.IsEnabled = false;
            break;

        }
      });
    }

    private void Window_Loaded(object sender, RoutedEventArgs e)
    {
      // The handler is attached here rather than in the constructor, so the first fetch starts
      // only once the window is shown.
      background_worker_get_google_drive_items.DoWork += Background_worker_get_available_lambda_functions_DoWork;

      background_worker_get_google_drive_items.RunWorkerAsync();
    }

    private void Background_worker_get_available_lambda_functions_DoWork(object sender, DoWorkEventArgs e)
    {
      try
      {
        ChangeUIState(UIState.working);
        // Runs on the worker thread and blocks until the backend replies; any exception here or in
        // the UI update skips straight to the error state.
        var list = Proxy.client.ListAvailableAwsLambdaFunctions(aws_action_id);

        this.Dispatcher.Invoke(() =>
        {
          if (list.Count == 0)
          {
            ChangeUIState(UIState.no_items);
          }
          else
          {
            // Bound before filling so the selection below finds the items in the list.
            listview_available_lambda_functions.ItemsSource = retrieved_list_of_items;
            retrieved_list_of_items.Clear();
            foreach (var item in list)
            {
              retrieved_list_of_items.Add(item);

              // When several items share the name, the last one added stays selected. For example,
              // with current name "b" and items [a, b, c], b is selected.
              if (item.name.Equals(this.currently_selected_awe_function_name))
              {
                listview_available_lambda_functions.SelectedItem = item;
              }
            }

            // this is a fallback
            if (listview_available_lambda_functions.SelectedIndex == -1)
            {
              // If the current name is "x" and the items are [a, b, c], nothing matched above and
              // a is selected.
              listview_available_lambda_functions.SelectedIndex = 0;
            }

            if (listview_available_lambda_functions.SelectedItem != null)
            {
              listview_available_lambda_functions.ScrollIntoView(listview_available_lambda_functions.SelectedItem);
            }

            listview_available_lambda_functions.ItemsSource = retrieved_list_of_items;

            ChangeUIState(UIState.loaded);
          }
        });
      }
      catch (Exception ex)
      {
        try
        {
          // This inner try discards any failure from showing the error, so the worker handler
          // never throws.
          ChangeUIState(UIState.error, ex.Message);
        }
        catch { }
      }
    }

    private void button_close_Click(object sender, RoutedEventArgs e)
    {
      ChooseSelectedFileAndCloseDialog();
    }

    private void hyperlink_check_again_Click(object sender, RoutedEventArgs e)
    {
      ReloadAvailableFunctions();
    }

    private void button_refresh_Click(object sender, RoutedEventArgs e)
    {
      ReloadAvailableFunctions();
    }

    private void menu_item_choose_file_Click(object sender, RoutedEventArgs e)
    {
      ChooseSelectedFileAndCloseDialog();
    }

    private void Button_Click(object sender, RoutedEventArgs e)
    {
      ChooseSelectedFileAndCloseDialog();
    }

    private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
      ChooseSelectedFileAndCloseDialog();
    }

    void ReloadAvailableFunctions()
    {
      if (background_worker_get_google_drive_items != null)
      {
        // RunWorkerAsync throws while a run is in progress, so clicks during a load are ignored
        // rather than queued.
        if (!background_worker_get_google_drive_items.IsBusy)
        {
          background_worker_get_google_drive_items.RunWorkerAsync();
        }
      }
    }

    private void ChooseSelectedFileAndCloseDialog()
    {
      // SelectedValue holds the LambdaFunctionInfo item itself, as no SelectedValuePath is set
      // here, which is why the cast below works.
      if (listview_available_lambda_functions.SelectedValue != null)
      {
        currently_selected_awe_function_name = ((LambdaFunctionInfo)listview_available_lambda_functions.SelectedValue).name;
        DialogResult = true;
      }
      else
      {
        // Closing with no selection clears the name instead of keeping the one passed in.
        currently_selected_awe_function_name = "";
        DialogResult = false;
      }

      this.Close();
    }

    #region Generics
    /// <summary>
    /// Does a depth-first search of the visual tree. Each child is tested before its own subtree,
    /// and the first match is returned, or null if there is none or depObj is null.
    /// </summary>
    public static T GetChildOfType<T>(DependencyObject depObj)
    where T : DependencyObject
    {
      if (depObj == null)
      {
        return null;
      }

      for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
      {
        var child = VisualTreeHelper.GetChild(depObj, i);

        var result = (child as T) ?? GetChildOfType<T>(child);

        if (result != null)
        {
          return result;
        }
      }

      return null;
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      {
        // Escape closes without setting DialogResult or touching
        // currently_selected_awe_function_name, so the caller still sees the name it passed in.
        this.Close();
      }
    }
    #endregion

  }
}
