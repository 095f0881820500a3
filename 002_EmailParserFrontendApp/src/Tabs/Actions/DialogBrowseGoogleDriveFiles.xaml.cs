using EmailParserFrontendApp.ApiClient;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;

namespace EmailParserFrontendApp.Tabs.Actions
{
    /// <summary>
    /// Interaction logic for DialogBrowseGoogleDriveFiles.xaml
    /// Lets you browse, create, rename, delete and choose the Google Sheets available to a Google Sheet action.
    /// </summary>
    public partial class DialogBrowseGoogleDriveFiles : Window
    {
        /// <summary>
        /// Conext data
        /// </summary>
        ApiClient.Model.Actions.ActionInsertToGoogleSheet current_google_sheet_action;


        /// <summary>
        /// Name and ID of the chosen Google Drive file.
        /// </summary>
        public string currently_selected_google_drive_file_name;
        /// <summary>
        /// These fields return the choice to the caller. The ID is also read on load to preselect
        /// an item, and rename and delete overwrite it, so it is only meaningful when the dialog
        /// result is true.
        /// </summary>
        public string currently_selected_google_drive_file_id;

        /// <summary>
        /// Google Drive items retrieved from the API.
        /// </summary>
        ObservableCollection<object> retrieved_list_of_items { get; set; } = new ObservableCollection<object>();

        /// <summary>
        /// One worker serves the first load and every reload. Its DoWork handler is attached only
        /// in Window_Loaded.
        /// </summary>
        BackgroundWorker background_worker_get_google_drive_items = new BackgroundWorker();

        /// <summary>
        /// action_google_sheet is dereferenced right away, so it must not be null. Its id is used
        /// for every API call.
        /// </summary>
        public DialogBrowseGoogleDriveFiles(ApiClient.Model.Actions.ActionInsertToGoogleSheet action_google_sheet)
        {
            InitializeComponent();

            // set context
            current_google_sheet_action = action_google_sheet;
            // The XAML title ends with "- ", so the address is appended after it.
            Title = Title + action_google_sheet.email_address;
        }


        /// <summary>
        /// Change the UI state. Uses the Dispatcher, so it can be called from any thread.
        /// String param error_message is used
        /// only if you change to the error state.
        /// </summary>
        /// <param name="new_ui_state"></param>
        private void ChangeUIState(UIState new_ui_state, string error_message = "")
        {
            // Invoke is synchronous: a worker thread waits here until the UI has applied the
            // state. On the UI thread it runs inline, so nested calls from inside another Invoke
            // are fine.
            Dispatcher.Invoke((Action)(() =>
            {
                switch (new_ui_state)
                {
                    case UIState.loaded:

                        // show listview
                        listview_available_google_sheets.Visibility = System.Windows.Visibility.Visible;
                        // hide spinner icon
                        icon_loading.Visibility = System.Windows.Visibility.Hidden;
                        // show check mark icon
                        icon_loaded.Visibility = System.Windows.Visibility.Visible;
                        // allow creating 
                        button_create_new.IsEnabled = true;
                        // allow refreshing 
                        button_refresh.IsEnabled = true;
                        // hide error text
                        textblock_error.Visibility = System.Windows.Visibility.Hidden;
                        // hide no files available
                        textblock_no_spreadsheets.Visibility = System.Windows.Visibility.Hidden;
                        // allow choose selected file   
                        button_choose_this_file.IsEnabled = true;

                        break;

                    case UIState.working:

                        // show listview
                        listview_available_google_sheets.Visibility = System.Windows.Visibility.Visible;
                        // show spinner icon
                        icon_loading.Visibility = System.Windows.Visibility.Visible;
                        // hide check mark icon
                        icon_loaded.Visibility = System.Windows.Visibility.Hidden;
                        // disallow creating 
                        button_create_new.IsEnabled = false;
                        // disallow refreshing 
                        button_refresh.IsEnabled = false;
                        // hide error text
                        textblock_error.Visibility = System.Windows.Visibility.Hidden;
                        // hide no files available
                        textblock_no_spreadsheets.Visibility = System.Windows.Visibility.Hidden;
                        // disallow choose selected file   
                        button_choose_this_file.IsEnabled = false;

                        break;

                    case UIState.no_items:

                        // hide listview
                        listview_available_google_sheets.Visibility = System.Windows.Visibility.Hidden;
                        // hide spinner icon
                        icon_loading.Visibility = System.Windows.Visibility.Hidden;
                        // show check mark icon
                        icon_loaded.Visibility = System.Windows.Visibility.Visible;
                        // allow creating 
                        button_create_new.IsEnabled = true;
                        // allow refreshing 
                        button_refresh.IsEnabled = true;
                        // hide error text
                        textblock_error.Visibility = System.Windows.Visibility.Hidden;
                        // show no files available
                        textblock_no_spreadsheets.Visibility = System.Windows.Visibility.Visible;
                        // disallow choose selected file
                        button_choose_this_file.IsEnabled = false;

                        break;

                    case UIState.error:

                        // hide listview
                        listview_available_google_sheets.Visibility = System.Windows.Visibility.Hidden;
                        // hide spinner icon
                        icon_loading.Visibility = System.Windows.Visibility.Hidden;
                        // show check mark icon
                        icon_loaded.Visibility = System.Windows.Visibility.Visible;
                        // allow creating 
                        button_create_new.IsEnabled = true;
                        // allow refreshing 
                        button_refresh.IsEnabled = true;
                        // show error text
                        textblock_error.Visibility = System.Windows.Visibility.Visible;
                        // hide no files available
                        textblock_no_spreadsheets.Visibility = System.Windows.Visibility.Hidden;
                        // set error text
                        textblock_error.Text = error_message;
                        // disallow choose selected file
                        button_choose_this_file.IsEnabled = false;

                        break;
                }
            }));
        }



        /// <summary>
        /// Get files
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Attached once here, so the worker runs a single handler per RunWorkerAsync.
            background_worker_get_google_drive_items.DoWork += Background_worker_get_google_drive_items_DoWork;
            background_worker_get_google_drive_items.RunWorkerAsync();
        }



        /// <summary>
        /// Get a list of all Google Drive items (currently, only spreadsheets) and fill the items control
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Background_worker_get_google_drive_items_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread. All UI access goes through the Dispatcher.
            try
            {
                // show working state
                ChangeUIState(UIState.working);


                // start task
                int task_id = ApiClient.Proxy.client.BeginTaskGetDriveItems(current_google_sheet_action.id);

                // loop until we get a result (but no more than 20s)
                EmailParserFrontendApp.ApiClient.Model.TaskResultOfArrayOfGoogleDriveItemInfo google_drive_items_task_result;
                int count = 0;
                // The result is fetched before each one-second sleep, so at most 20 polls are made
                // over about 20 seconds. The loop ends on the first status other than Running.
                do
                {
                    // retrieve task result
                    google_drive_items_task_result = ApiClient.Proxy.client.GetTaskResultGetDriveItems(task_id);

                    // wait 1s
                    System.Threading.Thread.Sleep(1000);

                    // inc count
                    count++;

                } while (google_drive_items_task_result.status == ApiClient.Model.TaskStatus.Running && count < 20);


                // throw exception if finished with error
                if (google_drive_items_task_result.status != ApiClient.Model.TaskStatus.Finished)
                {
                    // This also fires when the task is still InProgress after 20 polls, because
                    // that status is not Finished either.
                    throw new Exception("Could not retrieve the list of Google Drive files.");
                }

                // throw exception if 20sec passed without a result
                if (count >= 20)
                {
                    throw new Exception("Alas, 20 seconds have passed and the call is still in progress :'(");
                }

                // update UI
                Dispatcher.Invoke((Action)(() =>
                {
                    // An empty result only switches the state. The listbox is hidden rather than
                    // cleared, so it keeps the previous items.
                    if (google_drive_items_task_result.result.Count == 0)
                    {
                        // display no results
                        ChangeUIState(UIState.no_items);
                    }
                    else
                    {
                        // clear local collection
                        retrieved_list_of_items.Clear();

                        // bind first, so the selection below finds the items
                        listview_available_google_sheets.ItemsSource = retrieved_list_of_items;

                        // copy from API proxy to filter out images - we are actually doing filtering on the API, but might as well to it twice
                        foreach (var item in google_drive_items_task_result.result)
                        {
                            // spreadsheets
                            if ("application/vnd.google-apps.spreadsheet".Equals(item.extra))
                            {
                                // Only items with the spreadsheet MIME type are kept. A non-empty
                                // result with no spreadsheets still ends in the loaded state with
                                // an empty list, not in no_items.
                                retrieved_list_of_items.Add(item);

                                // check for EXISTING file ID and make it selected
                                if (item.file_id.Equals(currently_selected_google_drive_file_id))
                                {
                                    // The caller can set the remembered ID before the dialog
                                    // loads, and rename or delete can also set it, so it is
                                    // reselected after each reload. After a delete the ID no
                                    // longer matches, so the first item gets selected instead.
                                    // With no ID set, Equals(null) is false and nothing matches.
                                    listview_available_google_sheets.SelectedItem = item;
                                }
                            }
                        }

                        // if it didnt change, select first one and ensure itss visible
                        if (listview_available_google_sheets.SelectedIndex == -1)
                        {
                            listview_available_google_sheets.SelectedIndex = 0;
                        }

                        // scroll into view
                        if (listview_available_google_sheets.SelectedItem != null)
                        {
                            listview_available_google_sheets.ScrollIntoView(listview_available_google_sheets.SelectedItem);
                        }

                        // assign source
                        listview_available_google_sheets.ItemsSource = retrieved_list_of_items;

                        // change UI state
                        ChangeUIState(UIState.loaded);
                    }
                }));
            }
            catch (Exception ex)
            {
                // Any failure while showing the error is ignored, so the worker still finishes.
                try
                {
                    ChangeUIState(UIState.error, ex.Message);
                }
                catch
                {

                }
            }
        }




        private void button_close_Click(object sender, RoutedEventArgs e)
        {
            ChooseSelectedFileAndCloseDialog();
        }


        /// <summary>
        /// Create and choose new sheet
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_create_new_Click(object sender, RoutedEventArgs e)
        {
            ChangeUIState(UIState.working);

            // create and refresh
            System.Threading.Tasks.Task t = Task.Run(() =>
            {
                try
                {
                    // create
                    ApiClient.Proxy.client.CreateNewSpreadSheet(current_google_sheet_action);

                    // refresh
                    ReloadAvailableSpreadsheets();

                }
                catch (Exception ex)
                {
                    ChangeUIState(UIState.error, ex.Message);
                }
            });
        }

        /// <summary>
        /// Retry getting files
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void hyperlink_check_again_Click(object sender, RoutedEventArgs e)
        {
            ReloadAvailableSpreadsheets();
        }

        /// <summary>
        /// Retry getting files
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_refresh_Click(object sender, RoutedEventArgs e)
        {
            ReloadAvailableSpreadsheets();
        }

        /// <summary>
        /// Delete sheet
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menu_item_delete_file_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedItem();

        }

        private void DeleteSelectedItem()
        {
            try
            {
                ChangeUIState(UIState.working);

                // get selected item
                currently_selected_google_drive_file_id = (listview_available_google_sheets.SelectedValue as ApiClient.Model.GoogleDriveItemInfo).file_id;

                // show spinning icon
                var container = listview_available_google_sheets.ItemContainerGenerator.ContainerFromIndex(listview_available_google_sheets.SelectedIndex) as ListBoxItem;
                (GetChildOfType<FontAwesome5.SvgAwesome>(container) as FontAwesome5.SvgAwesome).Visibility = Visibility.Visible;

                // ASYNC
                // refresh
                System.Threading.Tasks.Task t = Task.Run(() =>
                {
                    try
                    {
                        // delete
                        ApiClient.Proxy.client.DeleteSpreadSheet(current_google_sheet_action, currently_selected_google_drive_file_id);

                        // refresh
                        ReloadAvailableSpreadsheets();
                    }
                    catch (Exception ex)
                    {
                        ChangeUIState(UIState.error, ex.Message);
                    }
                });
            }
            catch (Exception ex)
            {
                ChangeUIState(UIState.error, ex.Message);
            }
        }



        /// <summary>
        /// Choose selected file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void menu_item_choose_file_Click(object sender, RoutedEventArgs e)
        {
            ChooseSelectedFileAndCloseDialog();
        }


        /// <summary>
        /// Choose selected file
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void button_choose_this_file_Click(object sender, RoutedEventArgs e)
        {
            ChooseSelectedFileAndCloseDialog();
        }



        /// <summary>
        /// Double-clicked on an item. OK.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnItemMouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            ChooseSelectedFileAndCloseDialog();
        }

        private void button_rename_this_file_Click(object sender, RoutedEventArgs e)
        {
            RenameSelectedItem();
        }


        private void button_delete_sheet_Click(object sender, RoutedEventArgs e)
        {
            DeleteSelectedItem();
        }


        /// <summary>
        /// Reload available sheets async
        /// </summary>
        private void ReloadAvailableSpreadsheets()
        {
            // A reload requested while the worker is busy is dropped, not queued. Its DoWork sets
            // its own UI states.
            if (background_worker_get_google_drive_items != null)
            {
                if (background_worker_get_google_drive_items.IsBusy != true)
                {
                    background_worker_get_google_drive_items.RunWorkerAsync();
                }
            }
        }



        private void ChooseSelectedFileAndCloseDialog()
        {
            // Setting DialogResult requires that the dialog was opened with ShowDialog.
            if (listview_available_google_sheets.SelectedValue != null)
            {
                // set returned spreadsheet data
                currently_selected_google_drive_file_id = (listview_available_google_sheets.SelectedValue as ApiClient.Model.GoogleDriveItemInfo).file_id;
                currently_selected_google_drive_file_name = (listview_available_google_sheets.SelectedValue as ApiClient.Model.GoogleDriveItemInfo).file_name;
                // dialog result OK
                this.DialogResult = true;
            }
            else
            {                // set (empty) returned spreadsheet data
                // With no selection the caller gets empty strings, not null, together with a false
                // result.
                currently_selected_google_drive_file_id = "";
                currently_selected_google_drive_file_name = "";
                // dialog result cancelled
                this.DialogResult = false;
            }
            Close();
        }



        /// <summary>
        /// Search the elelemnt tree and look for an element of type T.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="depObj"></param>
        /// <returns></returns>
        public static T GetChildOfType<T>(DependencyObject depObj)
            where T : DependencyObject
        {
            // ContainerFromIndex returns null for an item that has no generated container. That
            // null ends here, and the caller's member access then throws into its catch.
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                // Depth-first, pre-order search that returns the first match. Callers rely on the
                // item template's order: the spinner and the name TextBlock come before the
                // TextBox. Reordering the template changes which element is found.
                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }




        /// <summary>
        /// Losing focus never saves. Only Enter in the TextBox commits a rename.
        /// </summary>
        private void textbox_spreadhseet_filename_LostFocus(object sender, RoutedEventArgs e)
        {
            // hide
            HideSelectedItemTextbox(false);
        }

        private void menu_item_rename_file_Click(object sender, RoutedEventArgs e)
        {
            RenameSelectedItem();
        }



        /// <summary>
        /// Show the textbox of the selected item so it can be renamed
        /// </summary>
        private void RenameSelectedItem()
        {
            // check selection
            if (listview_available_google_sheets.SelectedIndex == -1)
            {
                return;
            }

            // get currently selected item box
            var container = listview_available_google_sheets.ItemContainerGenerator.ContainerFromIndex(listview_available_google_sheets.SelectedIndex) as ListBoxItem;
            if (container == null)
            {
                listview_available_google_sheets.ScrollIntoView(listview_available_google_sheets.SelectedItem);
                listview_available_google_sheets.UpdateLayout();
                container = listview_available_google_sheets.ItemContainerGenerator.ContainerFromIndex(listview_available_google_sheets.SelectedIndex) as ListBoxItem;
            }
            if (container == null)
            {
                return;
            }

            // get listboxitem insides
            var textbox = GetChildOfType<TextBox>(container);
            var textblock = GetChildOfType<TextBlock>(container);

            // show the text field
            textbox.Visibility = Visibility.Visible;
            // Collapsed rather than Hidden, so the TextBox takes the TextBlock's place in the row.
            textblock.Visibility = Visibility.Collapsed;

            // get focus
            var changed_focus = textbox.Focus();
            textbox.SelectAll();

            // mem on which one we are editing
            currently_selected_google_drive_file_id = (listview_available_google_sheets.SelectedValue as ApiClient.Model.GoogleDriveItemInfo).file_id;
        }




        /// <summary>
        /// Hide textbox, show textblock
        /// </summary>
        /// <param name="save_changes"></param>
        private void HideSelectedItemTextbox(bool save_changes)
        {
            try
            {
                // check selection
                if (listview_available_google_sheets.SelectedIndex < 0)
                {
                    return;
                }

                // get currently selected item box
                var container = listview_available_google_sheets.ItemContainerGenerator.ContainerFromIndex(listview_available_google_sheets.SelectedIndex) as ListBoxItem;

                // get listboxitem insides
                var textbox = GetChildOfType<TextBox>(container);
                var textblock = GetChildOfType<TextBlock>(container);
                var spinner = GetChildOfType<FontAwesome5.SvgAwesome>(container);

                // hide textbox, show textblock
                textbox.Visibility = Visibility.Collapsed;
                // The TextBox binding is OneWay, so a typed name never reaches file_name. The new
                // name is copied to the TextBlock by hand and sent to the API.
                textblock.Visibility = Visibility.Visible;

                // if we are saving changes, update name and rename file
                if (save_changes)
                {
                    // copy name
                    var new_name = textbox.Text;

                    // update designation
                    textblock.Text = textbox.Text;

                    // show spinner
                    spinner.Visibility = Visibility.Visible;

                    // rename file
                    Task t = Task.Run(() =>
                    {
                        // new_name is read on the UI thread before Task.Run, because the TextBox
                        // must not be touched from the pool thread.
                        try
                        {
                            ApiClient.Proxy.client.RenameSpreadSheet(current_google_sheet_action, currently_selected_google_drive_file_id, new_name);
                            ReloadAvailableSpreadsheets();
                        }
                        catch (Exception ex)
                        {
                            ChangeUIState(UIState.error, ex.Message);
                        }
                    });
                }
                // revert textbox to the original name
                else
                {
                    // Discards the typed text by restoring the shown name.
                    textbox.Text = textblock.Text;
                }
            }
            catch
            {
                // fail if we double hit enter lol
            }
        }



        /// <summary>
        /// Moving focus to the listbox makes an open rename TextBox raise LostFocus. That discards
        /// the edit, so clicking elsewhere cancels, and only Enter saves.
        /// </summary>
        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // try to switch focus to another thing (anything else than the edited text boxes, which is all in the list box) and the focus away event will fire
            var changed_focus = listview_available_google_sheets.Focus();
        }


        /// <summary>
        /// Hit enter on text field
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void textbox_spreadhseet_filename_KeyDown(object sender, KeyEventArgs e)
        {
            try
            {
                // Without a selection the edited item's container cannot be found, so the key is
                // ignored.
                if (listview_available_google_sheets.SelectedIndex == -1)
                {
                    return;
                }

                if (e.Key == Key.Return)
                {
                    HideSelectedItemTextbox(true);
                }
                else if (e.Key == Key.Escape)
                {
                    HideSelectedItemTextbox(false);
                    // Marking Escape as handled keeps it from bubbling to Window_KeyDown, which
                    // would otherwise close the dialog while only the edit was meant to be
                    // cancelled.
                    e.Handled = true;
                }
            }
            catch
            {
                // fail if we double hit enter lol
            }
        }

        /// <summary>
        /// ESC to close
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                // Closing this way leaves DialogResult unset, so ShowDialog returns false. The
                // public fields can still hold an ID remembered by rename or delete.
                this.Close();
            }
        }


        /// <summary>
        /// Local UI states
        /// </summary>
        enum UIState
        {
            working, // normal
            loaded, // normal
            no_items, // no files available
            error // probably connection or user isnt logged in or ... 
        }
    }
}
