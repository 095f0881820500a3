/*
 * Hosts the left panel's toolbars and menus that act on the items selected in the item list: edit,
 * delete, clone, reorder, enable or disable, and move to another group. Each action reads the
 * selection from ep_items_list and passes it to the shared ItemsStore, the tab manager or the list
 * itself. Local edits then start a one-shot 400 ms timer, whose tick reads the selection again and
 * runs the same enable/disable logic used on a selection change. ChangeUIState passes the
 * application state to the child controls and allows interaction only once loading has finished.
 * Cloning asks the client for new ids on a worker thread and applies the clone back on the UI
 * thread.
 */
using EmailParserFrontendApp;
using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Fields;
using EmailParserFrontendApp.ApiClient.Model.Parsers;
using static EmailParserFrontendApp.ApiClient.Proxy;
using EmailParserFrontendApp.InternalServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;

namespace EmailParserFrontendApp.LeftPanel
{
    /// <summary>
    /// Логика взаимодействия для LeftPanel.xaml
    /// </summary>
    public partial class LeftPanel : UserControl
    {
        /// <summary>
        /// Found in UserControl_Loaded; until then it is null, so every handler that reaches into
        /// the main window depends on Loaded having run first.
        /// </summary>
        MainWindow main_window = null;
        /// <summary>
        /// One-shot timer: handlers call Start after a local change, and the tick stops it before
        /// refreshing the toolbar state, so each Start gives a single refresh.
        /// </summary>
        DispatcherTimer dispatcher_timer_delayed_call_to_enable_or_disable_toolbar_buttons = new DispatcherTimer();


        public LeftPanel()
        {
            InitializeComponent();

            // Starts disabled, so no tick fires until a handler calls Start.
            dispatcher_timer_delayed_call_to_enable_or_disable_toolbar_buttons.IsEnabled = false;
            // The refresh runs 400 ms after Start, not at once.
            dispatcher_timer_delayed_call_to_enable_or_disable_toolbar_buttons.Interval = TimeSpan.FromMilliseconds(400);
            // The tick handler stops the timer itself, which is what makes it fire only once per
            // Start.
            dispatcher_timer_delayed_call_to_enable_or_disable_toolbar_buttons.Tick += Delayed_call_to_enable_or_disable_toolbar_buttons_Tick;
        }


        /* ------------------ EVENTS ------------------ */
        /* -- UserControl -- */
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Can be null if the control is not hosted in a MainWindow; the later handlers
            // dereference it without a check.
            main_window = Window.GetWindow(this) as MainWindow;

            // Queued on the dispatcher so the tweak runs after this handler returns instead of
            // inside it.
            Dispatcher.InvokeAsync(() => {
                // OverflowButton and MainPanelBorder are named parts of the standard WPF ToolBar
                // template; each lookup is null-checked, so a custom template without them is
                // skipped quietly.
                try
                {
                    // Hide overflow button
                    FrameworkElement r_ctrl = toolbar_left_panel_item_operations.Template.FindName("OverflowButton", toolbar_left_panel_item_operations) as FrameworkElement;
                    if (r_ctrl != null)
                    {
                        // Collapsing the overflow toggle keeps the toolbar from reserving room for
                        // it.
                        r_ctrl.Visibility = Visibility.Collapsed;
                    }
                    FrameworkElement r_ctrl2 = toolbar_left_panel_item_operations.Template.FindName("MainPanelBorder", toolbar_left_panel_item_operations) as FrameworkElement;
                    if (r_ctrl2 != null)
                    {
                        // Zeroing the border margin lets the toolbar items sit flush with the
                        // panel edges.
                        r_ctrl2.Margin = new Thickness(0);
                    }
                    FrameworkElement r_ctrl3 = toolbar_left_panel_settings.Template.FindName("OverflowButton", toolbar_left_panel_settings) as FrameworkElement;
                    if (r_ctrl3 != null)
                    {
                        r_ctrl3.Visibility = Visibility.Collapsed;
                    }
                    FrameworkElement r_ctrl4 = toolbar_left_panel_settings.Template.FindName("MainPanelBorder", toolbar_left_panel_settings) as FrameworkElement;
                    if (r_ctrl4 != null)
                    {
                        r_ctrl4.Margin = new Thickness(0);
                    }
                }
                catch (Exception err)
                {
                    // A failure here affects only the look, so it is reported to the debug output
                    // and loading goes on.
                    main_window.tab_manager.output_panel.ShowDebugMessageFromClient("couldn't hide toolbar exceed button in UserControl_Loaded: " + err.Message);
                }
            });
        }

        /* Show the state of the application - in view, edit, or load modes */
        public void ChangeUIState(MainWindow.UIState ui_state)
        {
            // Each child control receives the same state before this panel sets its own.
            this.ep_items_list.ChangeUIState(ui_state);
            this.connection_status_panel.ChangeUIState(ui_state);
            this.ep_items_groups_tabs.ChangeUIState(ui_state);
            this.control_flow_arrows.ChangeUIState(ui_state);

            // Only the Loaded state allows interaction; every other state disables the dock and
            // the item toolbar.
            if (ui_state == MainWindow.UIState.Loaded)
            {
                left_panel_dock.IsEnabled = true;

                toolbar_left_panel_item_operations.IsEnabled = true;
            }
            else
            {
                left_panel_dock.IsEnabled = false;
                toolbar_left_panel_item_operations.IsEnabled = false;
            }

            // Each listed state makes the dock visible; a state not listed leaves Visibility as it
            // was.
            switch (ui_state)
            {
                case MainWindow.UIState.Loading:
                    this.left_panel_dock.Visibility = Visibility.Visible;
                    break;

                case MainWindow.UIState.LoadingError:
                    this.left_panel_dock.Visibility = Visibility.Visible;
                    break;

                case MainWindow.UIState.Loaded:
                    this.left_panel_dock.Visibility = Visibility.Visible;
                    break;
            }
        }

        /* -- LeftPanel -- */


        /* Settings */
        private void toolbar_button_settings_Click(object sender, RoutedEventArgs e)
        {
            // Opens the settings dialog with 0 as its argument.
            main_window.ShowSettingsDialog(0);
        }


        /* Edit */
        private void toolbar_button_edit_Click(object sender, RoutedEventArgs e)
        {
            /* Show edit dialog */
            var selected_ep_items = ep_items_list.GetCurrentlySelectedItemsInCurrentGroup();
            // With no selection there is nothing to edit.
            if (selected_ep_items == null
                || selected_ep_items.Count == 0)
            {
                return;
            }
            if (selected_ep_items[0] == null)
            {
                return;
            }

            // With several items selected, only the first one is opened for editing.
            main_window.tab_manager.ShowTabEditItem(selected_ep_items[0]);
        }
        /* Remove */
        private void toolbar_button_delete_Click(object sender, RoutedEventArgs e)
        {
            // The selection comes from the current group only.
            var selected_ep_items = ep_items_list.GetCurrentlySelectedItemsInCurrentGroup();
            if (selected_ep_items == null
                || selected_ep_items.Count == 0)
            {
                return;
            }

            // Any answer other than Yes, including closing the box, cancels the deletion.
            if (MessageBox.Show("Вы уверены, что хотите удалить выбранные элементы?", "Подтвердите удаление", MessageBoxButton.YesNo, MessageBoxImage.Warning) != MessageBoxResult.Yes)
            {
                return;
            }

            // Changes applied locally
            ItemsStore.DeleteItemsLocal(selected_ep_items);

            // Update controls
            dispatcher_timer_delayed_call_to_enable_or_disable_toolbar_buttons.Start();
        }
        /* Clone */
        private void toolbar_button_clone_Click(object sender, RoutedEventArgs e)
        {
            var selected_ep_items = ep_items_list.GetCurrentlySelectedItemsInCurrentGroup();
            if (selected_ep_items == null
                || selected_ep_items.Count == 0)
            {
                return;
            }

            // The id requests go to the client and may block, so they run on a worker thread off
            // the UI thread.
            Task.Run(() => {
                // Ids go in this order: one for each selected item in selection order, then one
                // for each field of each selected parser. For example, two selected items, one of
                // them a parser with three fields, give five ids. The queue is then handed to
                // CloneItemsLocal.
                Queue<int> new_ids = new Queue<int>();

                // If any id request throws, the whole clone is dropped and nothing is changed.
                try
                {
                    // collecting ids
                    foreach (Item i in selected_ep_items)
                    {
                        // fill the Queue
                        new_ids.Enqueue(client.GetNewId());
                    }

                    // for all selected parsers, lookup again all its fields, produce new ids
                    foreach (Item i in selected_ep_items.Where(i => (i as Parser) != null))
                    {
                        // The Where filter above keeps only items that are Parser instances, so p
                        // is not null here.
                        var p = (i as Parser);
                        // Fields are matched to their parser through belongs_to_the_parser_id in
                        // the shared ItemsStore.fields collection.
                        foreach (Field f in ItemsStore.fields.Where(f => f.belongs_to_the_parser_id == p.id))
                        {
                            new_ids.Enqueue(client.GetNewId());
                        }
                    }
                }
                catch (Exception)
                {
                    // Returning here leaves the partly filled queue unused.
                    return;
                }

                // cloning
                Dispatcher.Invoke(() => {
                    ItemsStore.CloneItemsLocal(selected_ep_items, new_ids);
                });
            });
        }


        /* Move Up */
        private void toolbar_button_move_up_Click(object sender, RoutedEventArgs e)
        {
            // Move up and move down share the same guards and differ only in the flag passed to
            // MoveUpOrDownItemsLocal.
            var selected_ep_items = ep_items_list.GetCurrentlySelectedItemsInCurrentGroup();
            if (selected_ep_items == null
                || selected_ep_items.Count == 0)
            {
                return;
            }
            if (selected_ep_items[0] == null
                || selected_ep_items[0] == null)
            {
                return;
            }

            // true moves the selection up; the move down handler passes false.
            ItemsStore.MoveUpOrDownItemsLocal(selected_ep_items, true);

            // Update controls
            dispatcher_timer_delayed_call_to_enable_or_disable_toolbar_buttons.Start();
        }
        /* Move Down */
        private void toolbar_button_move_down_Click(object sender, RoutedEventArgs e)
        {
            var selected_ep_items = ep_items_list.GetCurrentlySelectedItemsInCurrentGroup();
            if (selected_ep_items == null
                || selected_ep_items.Count == 0)
            {
                return;
            }
            if (selected_ep_items[0] == null
                || selected_ep_items[0] == null)
            {
                return;
            }

            ItemsStore.MoveUpOrDownItemsLocal(selected_ep_items, false);

            // Update controls
            dispatcher_timer_delayed_call_to_enable_or_disable_toolbar_buttons.Start();
        }


        /* Enable */
        private void toolbar_button_enable_Click(object sender, RoutedEventArgs e)
        {
            // Enable and disable both call EnableOrDisableItemsLocal and differ only in the flag.
            var selected_ep_items = ep_items_list.GetCurrentlySelectedItemsInCurrentGroup();
            if (selected_ep_items == null
                || selected_ep_items.Count == 0)
            {
                return;
            }
            if (selected_ep_items[0] == null
                || selected_ep_items[0] == null)
            {
                return;
            }

            ItemsStore.EnableOrDisableItemsLocal(selected_ep_items, true);

            // Update controls
            dispatcher_timer_delayed_call_to_enable_or_disable_toolbar_buttons.Start();
        }
        /* Disable */
        private void toolbar_button_disable_Click(object sender, RoutedEventArgs e)
        {
            var selected_ep_items = ep_items_list.GetCurrentlySelectedItemsInCurrentGroup();
            if (selected_ep_items == null
                || selected_ep_items.Count == 0)
            {
                return;
            }

            // false disables every selected item; the enable handler passes true.
            ItemsStore.EnableOrDisableItemsLocal(selected_ep_items, false);

            // Update controls
            dispatcher_timer_delayed_call_to_enable_or_disable_toolbar_buttons.Start();
        }


        /* ONITEMSLIST Event */
        private void ep_items_list_SelectionChanged(object sender, List<Tuple<ListView, Item>> e)
        {
            // Enable or disable buttons
            if (e.Count == 0)
            {
                // With nothing selected, every item action in the toolbar and the options menu is
                // disabled.
                toolbar_button_edit.IsEnabled = false;
                toolbar_button_delete.IsEnabled = false;
                toolbar_button_clone.IsEnabled = false;
                menu_item_move_up.IsEnabled = false;
                menu_item_move_down.IsEnabled = false;
                menu_item_enable.IsEnabled = false;
                menu_item_disable.IsEnabled = false;

                this.toolbar_button_move_item_up.IsEnabled = false;
                this.toolbar_button_move_item_down.IsEnabled = false;
                this.toolbar_button_enable_item.IsEnabled = false;
                this.toolbar_button_disable_item.IsEnabled = false;
                this.toolbar_button_move_to_group.IsEnabled = false;
            }
            else if (e.Count == 1)
            {
                toolbar_button_edit.IsEnabled = true;
                toolbar_button_delete.IsEnabled = true;
                toolbar_button_clone.IsEnabled = true;

                // Each tuple pairs an item with the ListView that holds it, so the position is
                // taken within that item's own list.
                int idx = e[0].Item1.Items.IndexOf(e[0].Item2);
                int count = e[0].Item1.Items.Count;

                // A sole item cannot move. Otherwise, with five items, index 0 allows only down,
                // index 4 allows only up, and indices 1 to 3 allow both.
                if (count == 1)
                {
                    menu_item_move_up.IsEnabled = false;
                    menu_item_move_down.IsEnabled = false;

                    this.toolbar_button_move_item_up.IsEnabled = false;
                    this.toolbar_button_move_item_down.IsEnabled = false;
                }
                else if (idx == 0)
                {
                    menu_item_move_up.IsEnabled = false;
                    menu_item_move_down.IsEnabled = true;

                    this.toolbar_button_move_item_up.IsEnabled = false;
                    this.toolbar_button_move_item_down.IsEnabled = true;
                }
                else if (idx == count - 1)
                {
                    menu_item_move_up.IsEnabled = true;
                    menu_item_move_down.IsEnabled = false;

                    this.toolbar_button_move_item_up.IsEnabled = true;
                    this.toolbar_button_move_item_down.IsEnabled = false;
                }
                else
                {
                    menu_item_move_up.IsEnabled = true;
                    menu_item_move_down.IsEnabled = true;

                    this.toolbar_button_move_item_up.IsEnabled = true;
                    this.toolbar_button_move_item_down.IsEnabled = true;
                }


                // Only the action that changes the item's current state is offered: an enabled
                // item can only be disabled, and a disabled one can only be enabled.
                if (e[0].Item2.enabled)
                {
                    menu_item_enable.IsEnabled = false;
                    menu_item_disable.IsEnabled = true;

                    this.toolbar_button_enable_item.IsEnabled = false;
                    this.toolbar_button_disable_item.IsEnabled = true;
                }
                else
                {
                    menu_item_enable.IsEnabled = true;
                    menu_item_disable.IsEnabled = false;

                    this.toolbar_button_enable_item.IsEnabled = true;
                    this.toolbar_button_disable_item.IsEnabled = false;
                }

                this.toolbar_button_move_to_group.IsEnabled = true;
            }
            else
            {
                // With several items selected, the move entries in the menu are enabled. The
                // toolbar move buttons are not set in this branch and keep their previous state.
                toolbar_button_edit.IsEnabled = true;
                toolbar_button_delete.IsEnabled = true;
                toolbar_button_clone.IsEnabled = true;
                menu_item_move_up.IsEnabled = true;
                menu_item_move_down.IsEnabled = true;

                // All selected items enabled means only disable is offered. A mix of enabled and
                // disabled items offers both. All disabled means only enable is offered.
                if (e.All(i => i.Item2.enabled))
                {
                    menu_item_enable.IsEnabled = false;
                    menu_item_disable.IsEnabled = true;

                    this.toolbar_button_enable_item.IsEnabled = false;
                    this.toolbar_button_disable_item.IsEnabled = true;
                }
                else if (e.Any(i => !i.Item2.enabled))
                {
                    // To reach this point, at least one selected item is disabled; if another is
                    // enabled, the selection is mixed.
                    if (e.Any(i => i.Item2.enabled))
                    {
                        menu_item_enable.IsEnabled = true;
                        menu_item_disable.IsEnabled = true;

                        this.toolbar_button_enable_item.IsEnabled = true;
                        this.toolbar_button_disable_item.IsEnabled = true;
                    }
                    else
                    {
                        // To reach this point, no selected item is enabled, so this branch always
                        // offers only enable.
                        if (e.All(i => !i.Item2.enabled))
                        {
                            menu_item_enable.IsEnabled = true;
                            menu_item_disable.IsEnabled = false;

                            this.toolbar_button_enable_item.IsEnabled = true;
                            this.toolbar_button_disable_item.IsEnabled = false;
                        }
                        else
                        {
                            menu_item_enable.IsEnabled = true;
                            menu_item_disable.IsEnabled = true;

                            this.toolbar_button_enable_item.IsEnabled = true;
                            this.toolbar_button_disable_item.IsEnabled = true;
                        }
                    }
                }
                else if (e.All(i => !i.Item2.enabled))
                {
                    menu_item_enable.IsEnabled = true;
                    menu_item_disable.IsEnabled = false;

                    this.toolbar_button_enable_item.IsEnabled = true;
                    this.toolbar_button_disable_item.IsEnabled = false;
                }
                else
                {
                    menu_item_enable.IsEnabled = true;
                    menu_item_disable.IsEnabled = true;

                    this.toolbar_button_enable_item.IsEnabled = true;
                    this.toolbar_button_disable_item.IsEnabled = true;
                }

                this.toolbar_button_move_to_group.IsEnabled = true;
            }
        }

        /* RUN DELAYED */
        private void Delayed_call_to_enable_or_disable_toolbar_buttons_Tick(object sender, EventArgs e)
        {
            // Stopping first makes the tick one-shot; otherwise it would refresh every 400 ms.
            dispatcher_timer_delayed_call_to_enable_or_disable_toolbar_buttons.Stop();

            // The selection is read again across all lists, after the local change, and fed
            // through the same logic a selection change uses.
            ep_items_list_SelectionChanged(this, this.ep_items_list.GetCurrentlySelectedItemsAcrossLists2());
        }

        /* More options */
        private void toolbar_button_item_options_Click(object sender, RoutedEventArgs e)
        {
            // Opens the button's own context menu on a normal left click, placed directly below
            // the button.
            this.toolbar_button_item_options.ContextMenu.PlacementTarget = this.toolbar_button_item_options;
            this.toolbar_button_item_options.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.toolbar_button_item_options.ContextMenu.IsOpen = true;
        }

        /* Move to group */
        private void toolbar_button_move_to_group_Click(object sender, RoutedEventArgs e)
        {
            // Opens the list of target groups below the button. Each entry in it is handled by
            // context_menu_item_move_to_group_clicked.
            this.toolbar_button_move_to_group.ContextMenu.PlacementTarget = this.toolbar_button_move_to_group;
            this.toolbar_button_move_to_group.ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
            this.toolbar_button_move_to_group.ContextMenu.IsOpen = true;
        }

        /* DataGrid */
        private void DataGrid_Documents_RequestBringIntoView(object sender, RequestBringIntoViewEventArgs e)
        {
            // Marking the request handled stops it from bubbling up, so enclosing scroll
            // containers do not scroll to the element that asked to be shown.
            e.Handled = true;
        }


        /* Context menu in the left toolbar, a group has been chosen */
        private void context_menu_item_move_to_group_clicked(object sender, RoutedEventArgs e)
        {
            // Only menu entries bound to an ItemGroup can act. Any other sender or data context is
            // ignored.
            if (!(sender is MenuItem))
            {
                return;
            }
            MenuItem menu_item = sender as MenuItem;

            if (menu_item.DataContext == null)
            {
                return;
            }
            if (!(menu_item.DataContext is ItemGroup))
            {
                return;
            }

            ItemGroup group = (menu_item.DataContext as ItemGroup);

            var selected_ep_items = ep_items_list.GetCurrentlySelectedItemsInCurrentGroup();
            if (selected_ep_items == null
                || selected_ep_items.Count == 0)
            {
                return;
            }

            // The target group is identified by its number. This path does not start the refresh
            // timer.
            ep_items_list.MoveItemsToAnotherGroup(selected_ep_items, group.number);
        }
    }
}
