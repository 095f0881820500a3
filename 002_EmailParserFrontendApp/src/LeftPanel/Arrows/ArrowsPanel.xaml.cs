/*
 * Draws the links between items of the selected group as Arrow controls on a canvas and lets the
 * user select, delete or re-route them. Layout changes from the item graph, collapsed lists and
 * group switches only start a 250 ms DispatcherTimer. Its tick rebuilds every arrow in one pass
 * and sizes the panel to fit them. One pair of invisible Thumb controls is shared by all arrows
 * and is moved onto whichever arrow is hovered or selected. Dragging a thumb shows a gray preview
 * snapped to the nearest attachable item, and the drop asks ItemsStore to change the connection.
 * The handlers share last_hovered_arrow as the target of drags and the context menu, and
 * selected_arrow as the target of deletion; main_window is only set once the Loaded handler has
 * run.
 */
using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Actions;
using EmailParserFrontendApp.ApiClient.Model.Fields;
using EmailParserFrontendApp.ApiClient.Model.Filters;
using EmailParserFrontendApp.ApiClient.Model.Parsers;
using EmailParserFrontendApp.ApiClient.Model.Sources;
using EmailParserFrontendApp.InternalServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;
using Action = EmailParserFrontendApp.ApiClient.Model.Actions.Action;

namespace EmailParserFrontendApp.LeftPanel.Arrows
{
    /// <summary>
    /// Interaction logic for ArrowsPanel.xaml
    /// </summary>
    public partial class ArrowsPanel : Canvas
    {
        /// <summary>
        /// Set in ArrowsPanel_Loaded; the redraw, selection and drag handlers reach the items list
        /// through it to get item positions.
        /// </summary>
        MainWindow main_window;
        /// <summary>
        /// Number of the group tab being shown; only links that start or end in this group are
        /// drawn. It stays 0 until the first SelectedGroupChanged.
        /// </summary>
        int selected_ep_items_group;
        /// <summary>
        /// Canvas tops of both thumbs captured when a drag starts, so that on drop the items the
        /// link joined before the drag can be found again.
        /// </summary>
        double drag_start_top_thumb_position;
        double drag_start_bottom_thumb_position;
        /// <summary>
        /// Redraws are debounced: every change only starts this timer, and the tick stops it and
        /// redraws once, so several changes inside 250 ms give a single redraw.
        /// </summary>
        DispatcherTimer dispatcher_timer_redraw_arrows = new DispatcherTimer();
        /// <summary>
        /// One pair of thumbs serves every arrow: the start thumb is centred on an arrow's start y
        /// and the end thumb on its end y.
        /// </summary>
        Thumb thumb_on_arrow_start;
        Thumb thumb_on_arrow_end;
        /// <summary>
        /// Gray copy of the dragged arrow; created on the first DragDelta and removed on drop, on
        /// select and on unselect.
        /// </summary>
        Arrow arrow_drag_and_drop_preview;

        /// <summary>
        /// Arrow the thumbs were last placed on by hovering; drags, thumb mouse-over and the
        /// context menu all act on this arrow.
        /// </summary>
        Arrow last_hovered_arrow;
        /// <summary>
        /// Arrow whose IsSelected is set; the Delete command removes this arrow's link.
        /// </summary>
        Arrow selected_arrow;

        /// <summary>
        /// One menu shared by both thumbs; its only item selects the hovered arrow and deletes its
        /// link.
        /// </summary>
        private ContextMenu thumbs_context_menu;

        public static RoutedCommand DeleteCommand = new RoutedCommand();

        public ArrowsPanel()
        {
            InitializeComponent();

            this.AllowDrop = true;

            try
            {
                // Focusable lets The_arrow_Selected give the panel keyboard focus, so that the
                // Delete key gesture reaches the command binding below.
                this.Focusable = true;

                thumbs_context_menu = new ContextMenu();
                thumbs_context_menu.Items.Add(new MenuItem { Header = "Delete item connection" });
                (thumbs_context_menu.Items[0] as MenuItem).Click += ArrowsPanel_ContextMenuDeleteLink;

                thumb_on_arrow_start = new Thumb();
                thumb_on_arrow_start.ContextMenu = thumbs_context_menu;
                // Opacity 0 keeps the thumb invisible while it can still be grabbed; its Width of
                // 10 is replaced by the arrow's horizontal offset when it is placed.
                thumb_on_arrow_start.Opacity = 0;
                thumb_on_arrow_start.Cursor = System.Windows.Input.Cursors.SizeNS;
                thumb_on_arrow_start.Width = 10;
                thumb_on_arrow_start.Height = 10;
                // Both thumbs share the drag handlers, and DragDelta tells them apart by e.Source.
                thumb_on_arrow_start.DragStarted += The_thumb_DragStarted;
                thumb_on_arrow_start.DragDelta += The_thumb_DragDelta;
                thumb_on_arrow_start.DragCompleted += The_thumb_DragCompleted;
                thumb_on_arrow_start.MouseEnter += Thumb_on_arrow_start_MouseEnter;
                thumb_on_arrow_start.MouseLeave += Thumb_on_arrow_start_MouseLeave;
                // Selects the hovered arrow before the thumb handles the press, so the context
                // menu and the Delete key act on the arrow under the mouse.
                thumb_on_arrow_start.PreviewMouseDown += Thumb_on_arrow_start_PreviewMouseDown;
                // Stays collapsed until an arrow is hovered or selected.
                thumb_on_arrow_start.Visibility = System.Windows.Visibility.Collapsed;
                this.Children.Add(thumb_on_arrow_start);

                thumb_on_arrow_end = new Thumb();
                thumb_on_arrow_end.ContextMenu = thumbs_context_menu;
                thumb_on_arrow_end.Opacity = 0;
                thumb_on_arrow_end.Cursor = System.Windows.Input.Cursors.SizeNS;
                thumb_on_arrow_end.Width = 10;
                thumb_on_arrow_end.Height = 10;
                thumb_on_arrow_end.DragStarted += The_thumb_DragStarted;
                thumb_on_arrow_end.DragDelta += The_thumb_DragDelta;
                thumb_on_arrow_end.DragCompleted += The_thumb_DragCompleted;
                thumb_on_arrow_end.MouseEnter += Thumb_on_arrow_end_MouseEnter;
                thumb_on_arrow_end.MouseLeave += Thumb_on_arrow_end_MouseLeave;
                thumb_on_arrow_end.PreviewMouseDown += Thumb_on_arrow_end_PreviewMouseDown;
                thumb_on_arrow_end.Visibility = System.Windows.Visibility.Collapsed;
                this.Children.Add(thumb_on_arrow_end);

                // Delete with no modifier raises DeleteCommand, and this binding sends it to the
                // same handler used by the context menu and Arrow.Deleted.
                DeleteCommand.InputGestures.Add(new KeyGesture(Key.Delete, ModifierKeys.None));
                this.CommandBindings.Add(new CommandBinding(DeleteCommand,
                        new ExecutedRoutedEventHandler(DeleteCommandOnTheItemsCommandHappened)));


                // Idle until a change starts it; after 250 ms without being stopped it fires one
                // redraw.
                dispatcher_timer_redraw_arrows.IsEnabled = false;
                dispatcher_timer_redraw_arrows.Interval = TimeSpan.FromMilliseconds(250);
                dispatcher_timer_redraw_arrows.Tick += Dispatcher_timer_redraw_arrows_Tick; ;
            }
            catch { }
        }

        /// <summary>
        /// Window.GetWindow only finds the window after the panel is in the visual tree, which is
        /// why the subscriptions are made here and not in the constructor.
        /// </summary>
        private void ArrowsPanel_Loaded(object sender, RoutedEventArgs e)
        {
            try
            {
                main_window = Window.GetWindow(this) as MainWindow;

                // A tab switch changes which links belong on the panel.
                main_window.left_panel.ep_items_groups_tabs.SelectedGroupChanged += Ep_items_groups_tabs_SelectedGroupChanged;

                // Any change to the links or items schedules a redraw instead of drawing at once.
                ItemsStore.ItemGraphUpdated += ItemsStore_ItemGraphUpdated;
                // a collapsed or expanded list moves the items below it
                CollapsedFiltersAndFieldsLists.ItemCollapsedStateChanged += ItemsStore_ItemGraphUpdated;
            }
            catch { }
        }


        /// <summary>
        /// Every state except Loaded drops the arrow selection and hides the thumbs, so a stale
        /// selection cannot be deleted or dragged.
        /// </summary>
        public void ChangeUIState(MainWindow.UIState ui_state)
        {
            switch (ui_state)
            {
                case MainWindow.UIState.Loaded:
                    break;

                default:
                    ClearSelectedArrow();
                    break;
            }
        }


        /// <summary>
        /// Only starts the timer, so a burst of graph updates is drawn once on the next tick.
        /// </summary>
        private void ItemsStore_ItemGraphUpdated(object sender, EventArgs e)
        {
            dispatcher_timer_redraw_arrows.Start();
        }

        /// <summary>
        /// When the group change happens we have to update all links
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Ep_items_groups_tabs_SelectedGroupChanged(object sender, ApiClient.Model.ItemGroup e)
        {
            // The number is stored first because the tick filters links by it.
            selected_ep_items_group = e.number;
            // All items moved so we have to recalculate all arrows
            dispatcher_timer_redraw_arrows.Start();
        }

        /// <summary>
        /// Draw links
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Dispatcher_timer_redraw_arrows_Tick(object sender, EventArgs e)
        {
            try
            {
                // Stopped first so that each burst of changes produces one redraw and the timer
                // does not keep firing.
                dispatcher_timer_redraw_arrows.Stop();

                // Remove all arrows
                Children.Clear();

                // First put lanes on both sides then draw the arrows
                UsedLanesManager calculator = new UsedLanesManager();

                // Clearing the children also removed the shared thumbs, so they are put back and
                // hidden until the next hover or selection places them.
                int t = this.Children.Add(thumb_on_arrow_start);
                int t2 = this.Children.Add(thumb_on_arrow_end);
                thumb_on_arrow_start.Visibility = System.Windows.Visibility.Collapsed;
                thumb_on_arrow_end.Visibility = System.Windows.Visibility.Collapsed;

                // Draw a link if it belongs to this group
                foreach (var link_between_items in ItemsStore.graph_of_items.Where(l => l.StartsOrEndsOnThisGroup(selected_ep_items_group)))
                {
                    // Each arrow gets its link, the items list it reads item positions from, and
                    // the group being shown.
                    Arrow arrow = new Arrow(link_between_items, main_window.left_panel.ep_items_list, selected_ep_items_group);
                    arrow.Selected += The_arrow_Selected;
                    arrow.MouseHoverIn += The_arrow_Hovered;
                    arrow.Deleted += DeleteCommandOnTheItemsCommandHappened;

                    // One calculator instance is passed to every arrow in this pass and to the
                    // recalculation below.
                    arrow.CalculatePoints(calculator);
                    int a = this.Children.Add(arrow);
                }

                // Arrows that go into many groups
                if (this.Children.OfType<Arrow>().Count() > 0)
                {
                    // Panel width is the widest arrow's occupied horizontal space plus a 15
                    // margin; for example, a widest arrow of 60 gives a width of 75.
                    this.Width = this.Children.OfType<Arrow>().Max(arr => arr.GetArrowOccupedHorizontalSpace()) + 15;

                    foreach (Arrow arrow in this.Children.OfType<Arrow>())
                    {
                        // Cross-group arrows are calculated again once the width is known, because
                        // they read panel_width; arrows inside one group keep the points from the
                        // first pass.
                        if (arrow.link_data.origin_item_group != arrow.link_data.destination_item_group)
                        {
                            arrow.panel_width = this.Width;
                            arrow.CalculatePoints(calculator);
                        }
                    }
                }
                else
                {
                    // With no arrows the panel takes no horizontal space.
                    this.Width = 0;
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Move thumb to the hovered arrow
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void The_arrow_Hovered(object sender, EventArgs e)
        {
            try
            {
                // Don't change a thing when Thumbs are being manipulated
                if (last_hovered_arrow == sender)
                    return;

                // Both thumbs are shown first; the end thumb may be hidden again further down.
                thumb_on_arrow_end.Visibility = System.Windows.Visibility.Visible;
                thumb_on_arrow_start.Visibility = System.Windows.Visibility.Visible;

                Arrow arrow = sender as Arrow;
                last_hovered_arrow = arrow;

                // Each thumb covers the arrow's horizontal part from the left edge and is centred
                // on the arrow's end; with a height of 10 and an end_y_position of 120, its top is
                // 115.
                thumb_on_arrow_end.Width = arrow.horizontal_offset_vertical_part;
                Canvas.SetLeft(thumb_on_arrow_end, 0);
                Canvas.SetTop(thumb_on_arrow_end,
                    arrow.end_y_position - thumb_on_arrow_end.Height / 2); // Half it's height

                thumb_on_arrow_start.Width = arrow.horizontal_offset_vertical_part;
                Canvas.SetLeft(thumb_on_arrow_start, 0);
                Canvas.SetTop(thumb_on_arrow_start,
                    arrow.start_y_position - thumb_on_arrow_start.Height / 2); // Half it's height

                // Where the two thumbs overlap, the one with ZIndex 99 gets the mouse: the end
                // thumb for outgoing unused-point arrows and the start thumb for incoming ones.
                if (arrow.link_data.link_type == LinkType.UnusedLinkPointOutgoingArrow)
                {
                    Panel.SetZIndex(thumb_on_arrow_end, 99);
                    Panel.SetZIndex(thumb_on_arrow_start, 98);
                }
                else if (arrow.link_data.link_type == LinkType.UnusedLinkPointIncomingArrow)
                {
                    Panel.SetZIndex(thumb_on_arrow_end, 98);
                    Panel.SetZIndex(thumb_on_arrow_start, 99);
                }
                else
                {
                    Panel.SetZIndex(thumb_on_arrow_end, 99); 
                    Panel.SetZIndex(thumb_on_arrow_start, 99); 
                }



                // Field links can only be re-routed from their start, so the end thumb is hidden
                // but still takes part in layout.
                if (arrow.link_data.link_type == LinkType.BetweenNormalFields ||
                    arrow.link_data.link_type == LinkType.BetweenDefaultFieldAndNormalField)
                {
                    thumb_on_arrow_end.Visibility = System.Windows.Visibility.Hidden;
                }

            }
            catch { }

        }

        /// <summary>
        /// Clears the selected arrow's flag and drops any drag preview; the selected_arrow
        /// reference itself is kept.
        /// </summary>
        private void The_arrow_Unselected(object sender, EventArgs e)
        {
            if (this.selected_arrow != null)
                this.selected_arrow.IsSelected = false;

            if (this.arrow_drag_and_drop_preview != null)
            {
                this.Children.Remove(this.arrow_drag_and_drop_preview);
                this.arrow_drag_and_drop_preview = null;
            }
        }

        private void The_arrow_Selected(object sender, EventArgs e)
        {
            try
            {
                // Also called from the thumb handlers with a null EventArgs, so only the sender is
                // checked.
                if (!(sender is Arrow))
                    return;

                // Only one arrow is selected at a time: the previous one loses its flag first.
                if (this.selected_arrow != null)
                    this.selected_arrow.IsSelected = false;

                this.selected_arrow = sender as Arrow;

                selected_arrow.IsSelected = true;

                this.Focus(); // The user can select a items link by clicking on it
                // Selecting an arrow clears selections in the items list views, so that an item
                // and a link are not selected together.
                main_window.left_panel.ep_items_list.ClearSelectionsFromListViews(null);


                // Drag and drop arrow preview
                if (this.arrow_drag_and_drop_preview != null)
                {
                    this.Children.Remove(this.arrow_drag_and_drop_preview);
                    this.arrow_drag_and_drop_preview = null;
                }


                // Cannot be edited (link is too long) so just select it
                if (selected_arrow.link_data.GoesAcrossGroups())
                {
                    this.thumb_on_arrow_end.Visibility = System.Windows.Visibility.Collapsed;
                    this.thumb_on_arrow_start.Visibility = System.Windows.Visibility.Collapsed;
                }
                else if (selected_arrow.link_data.IsOfUnusedLinkPoints())
                {
                    // Unused link point arrows get 30-wide thumbs at the left edge; only the thumb
                    // on the open side stays visible, the start thumb for incoming arrows and the
                    // end thumb for outgoing ones.
                    Panel.SetZIndex(thumb_on_arrow_start, 99);
                    Canvas.SetTop(thumb_on_arrow_start,
                        selected_arrow.start_y_position - thumb_on_arrow_start.Height / 2);

                    Panel.SetZIndex(thumb_on_arrow_end, 99);
                    Canvas.SetTop(thumb_on_arrow_end,
                        selected_arrow.end_y_position - thumb_on_arrow_end.Height / 2);

                    thumb_on_arrow_start.Width = 30;
                    thumb_on_arrow_end.Width = 30;

                    switch (selected_arrow.link_data.link_type)
                    {
                        case LinkType.UnusedLinkPointIncomingArrow:
                            Canvas.SetLeft(thumb_on_arrow_end, 0);
                            Canvas.SetLeft(thumb_on_arrow_start, 0);

                            thumb_on_arrow_end.Visibility = System.Windows.Visibility.Hidden;
                            thumb_on_arrow_start.Visibility = System.Windows.Visibility.Visible;
                            break;

                        case LinkType.UnusedLinkPointOutgoingArrow:
                            Canvas.SetLeft(thumb_on_arrow_end, 0);
                            Canvas.SetLeft(thumb_on_arrow_start, 0);

                            thumb_on_arrow_end.Visibility = System.Windows.Visibility.Visible;
                            thumb_on_arrow_start.Visibility = System.Windows.Visibility.Hidden;
                            break;
                    }

                }
                else if (selected_arrow.link_data.IsBetweenFields())
                {
                    // Field links show only the start thumb, matching the hover behaviour that
                    // hides the end thumb for field links.
                    this.thumb_on_arrow_start.Visibility = System.Windows.Visibility.Visible;
                    this.thumb_on_arrow_end.Visibility = System.Windows.Visibility.Collapsed;

                    thumb_on_arrow_start.Width = selected_arrow.horizontal_offset_vertical_part;
                    thumb_on_arrow_end.Width = selected_arrow.horizontal_offset_vertical_part;

                    Panel.SetZIndex(thumb_on_arrow_start, 99);
                    Canvas.SetLeft(thumb_on_arrow_start, 0);
                    Canvas.SetTop(thumb_on_arrow_start,
                        selected_arrow.start_y_position - thumb_on_arrow_start.Height / 2); // Half it's height
                }
                else
                {

                    // Every other link can be re-routed from either end, so both thumbs go on its
                    // endpoints.
                    this.thumb_on_arrow_end.Visibility = System.Windows.Visibility.Visible;
                    this.thumb_on_arrow_start.Visibility = System.Windows.Visibility.Visible;

                    thumb_on_arrow_end.Width = selected_arrow.horizontal_offset_vertical_part;
                    Panel.SetZIndex(thumb_on_arrow_end, 99);
                    Canvas.SetLeft(thumb_on_arrow_end, 0);
                    Canvas.SetTop(thumb_on_arrow_end,
                        selected_arrow.end_y_position - thumb_on_arrow_end.Height / 2); // Half it's height

                    thumb_on_arrow_start.Width = selected_arrow.horizontal_offset_vertical_part;
                    Panel.SetZIndex(thumb_on_arrow_start, 99);
                    Canvas.SetLeft(thumb_on_arrow_start, 0);
                    Canvas.SetTop(thumb_on_arrow_start,
                        selected_arrow.start_y_position - thumb_on_arrow_start.Height / 2); // Half it's height

                }
            }
            catch { }
        }

        /// <summary>
        /// The Delete key, the context menu and Arrow.Deleted all call this, so the sender and
        /// arguments are ignored and only selected_arrow is used.
        /// </summary>
        private void DeleteCommandOnTheItemsCommandHappened(object sender, EventArgs e)
        {
            try
            {
                // Nothing happens without a selected arrow that still has link data.
                if (selected_arrow == null || selected_arrow.link_data == null)
                    return;

                thumb_on_arrow_end.Visibility = System.Windows.Visibility.Collapsed;
                thumb_on_arrow_start.Visibility = System.Windows.Visibility.Collapsed;

                // Delete from the API and the dictionary
                if (selected_arrow.link_data.IsBetweenFields())
                {
                    // A field connection is identified by its destination id alone, while an item
                    // connection needs both the origin and the destination id.
                    ItemsStore.DeleteFieldConnection(selected_arrow.link_data.destination_id);
                }
                else
                {
                    ItemsStore.DeleteItemsConnection(selected_arrow.link_data.origin_id,
                        selected_arrow.link_data.destination_id);
                }

            }
            catch
            {
            }
        }

        /// <summary>
        /// Can be used from the Items list when the user clicks it then
        /// links are unselected
        /// </summary>
        public void ClearSelectedArrow(Arrow except_this_arrow = null)
        {
            // Without a selection there is nothing to clear, and the thumbs are left as they are.
            if (selected_arrow == null) return;

            // except_this_arrow keeps its IsSelected flag while the panel forgets it as its
            // selection.
            if (selected_arrow != except_this_arrow)
                selected_arrow.IsSelected = false;

            selected_arrow = null;

            thumb_on_arrow_end.Visibility = System.Windows.Visibility.Collapsed;
            thumb_on_arrow_start.Visibility = System.Windows.Visibility.Collapsed;
        }

        #region Handle Thumbs

        #region Drag and drop
        private void The_thumb_DragStarted(object sender, DragStartedEventArgs e)
        {
            try
            {
                // Both tops are recorded whichever thumb is dragged; the thumb that is not dragged
                // still marks the link's unchanged end.
                drag_start_top_thumb_position = Canvas.GetTop(thumb_on_arrow_start);
                drag_start_bottom_thumb_position = Canvas.GetTop(thumb_on_arrow_end);
            }
            catch
            {

            }
        }

        private void The_thumb_DragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                // Drags work on the hovered arrow, which the thumbs were last placed on, and not
                // on the selected arrow.
                if (last_hovered_arrow == null)
                    return;

                UIElement moving_node = e.Source as UIElement;

                // The preview is created on the first movement only; later deltas reuse it.
                if (this.arrow_drag_and_drop_preview == null)
                {
                    this.arrow_drag_and_drop_preview = new Arrow();
                    this.arrow_drag_and_drop_preview.ArrowColor = Brushes.Gray;
                    arrow_drag_and_drop_preview.IsSelected = true;
                    int t = this.Children.Add(this.arrow_drag_and_drop_preview);
                }

                // Move the thumb which is being dragged
                Canvas.SetTop(moving_node, Canvas.GetTop(moving_node) + e.VerticalChange);

                // The real arrow is hidden while its preview is shown; it comes back on the redraw
                // after the drop.
                last_hovered_arrow.Visibility = Visibility.Collapsed;

                double preview_top;
                double preview_bottom;

                // For field links the start snaps to the nearest field within 25 that
                // AreItemsAttachable accepts, then to the nearest default field. If neither exists
                // the handler returns and the preview stays where it was; the bottom stays on the
                // link's destination field.
                if (last_hovered_arrow.link_data.IsBetweenFields())
                {
                    var destination_fields = main_window.left_panel.ep_items_list.GetItemIdsSortedByDistanceToPosition(
                        Canvas.GetTop(moving_node), 25).Where(id => AreItemsAttachable(id, last_hovered_arrow.link_data.destination_id)).ToList();

                    var destination_default_fields = main_window.left_panel.ep_items_list.GetDefaultFieldsByDistanceToPosition(
                        Canvas.GetTop(moving_node), 25);

                    if (destination_fields.Count() == 0 && destination_default_fields.Count() == 0)
                        preview_top = Canvas.GetTop(this.thumb_on_arrow_start) + this.thumb_on_arrow_start.Height / 2;

                    if (destination_fields.Count() > 0)
                        preview_top = main_window.left_panel.ep_items_list.GetPositionOfItem(
                            destination_fields[0], this, ItemsList.ItemAttachPointType.LeftDown).Y;
                    else if (destination_default_fields.Count() > 0)
                        preview_top = main_window.left_panel.ep_items_list.GetPositionOfDefaultField(
                            destination_default_fields[0], this, ItemsList.ItemAttachPointType.LeftDown).Y;
                    else
                        return;

                    preview_bottom = main_window.left_panel.ep_items_list.GetPositionOfItem(
                        last_hovered_arrow.link_data.destination_id, this, ItemsList.ItemAttachPointType.LeftTop).Y;
                }
                else if (moving_node == thumb_on_arrow_start)
                {
                    // Dragging the start snaps the top to the nearest item within 25 that may link
                    // to the current destination, or else follows the thumb's centre (top plus 5).
                    // The bottom stays on the destination.
                    var start_ids = main_window.left_panel.ep_items_list.GetItemIdsSortedByDistanceToPosition(
                        Canvas.GetTop(moving_node), 25).Where(id => AreItemsAttachable(id, last_hovered_arrow.link_data.destination_id)).ToList();

                    if (start_ids.Count() > 0)
                        preview_top = main_window.left_panel.ep_items_list.GetPositionOfItem(
                            start_ids[0], this, ItemsList.ItemAttachPointType.LeftDown).Y;
                    else
                        preview_top = Canvas.GetTop(this.thumb_on_arrow_start) + this.thumb_on_arrow_start.Height / 2;

                    preview_bottom = main_window.left_panel.ep_items_list.GetPositionOfItem(
                        last_hovered_arrow.link_data.destination_id, this, ItemsList.ItemAttachPointType.LeftTop).Y;
                }
                else if (moving_node == thumb_on_arrow_end)
                {
                    // Dragging the end keeps the top on the origin and snaps the bottom to the
                    // nearest item within 25 that the origin may link to, or else to the thumb's
                    // centre.
                    preview_top = main_window.left_panel.ep_items_list.GetPositionOfItem(
                        last_hovered_arrow.link_data.origin_id, this, ItemsList.ItemAttachPointType.LeftDown).Y;

                    var end_ids = main_window.left_panel.ep_items_list.GetItemIdsSortedByDistanceToPosition(
                        Canvas.GetTop(moving_node), 25).Where(id => AreItemsAttachable(last_hovered_arrow.link_data.origin_id, id)).ToList();

                    if (end_ids.Count() > 0)
                        preview_bottom = main_window.left_panel.ep_items_list.GetPositionOfItem(
                            end_ids[0], this, ItemsList.ItemAttachPointType.LeftTop).Y;
                    else
                        preview_bottom = Canvas.GetTop(this.thumb_on_arrow_end) + this.thumb_on_arrow_end.Height / 2;
                }
                else
                    return;

                // The preview reuses the hovered arrow's horizontal offsets, so it is drawn in the
                // same lane as the link it replaces.
                arrow_drag_and_drop_preview.CalculatePoints(
                preview_top,
                preview_bottom,
                last_hovered_arrow.horizontal_offset_start,
                last_hovered_arrow.horizontal_offset_vertical_part,
                last_hovered_arrow.horizontal_offset_end);

            }
            catch
            {

            }
        }

        /// <summary>
        /// Checks whether a link may go from the start item to the end item
        /// </summary>
        /// <param name="start_item_id"></param>
        /// <param name="end_item_id"></param>
        /// <returns></returns>
        private bool AreItemsAttachable(int start_item_id, int end_item_id)
        {
            // Ids missing from the store are never attachable.
            if (!ItemsStore.dict_item_by_id.ContainsKey(start_item_id) ||
                 !ItemsStore.dict_item_by_id.ContainsKey(end_item_id))
            {
                return false;
            }

            Item start_item = ItemsStore.dict_item_by_id[start_item_id];
            Item end_item = ItemsStore.dict_item_by_id[end_item_id];

            // Allowed directions are Source or Filter to Parser or Action, Parser to Action,
            // Action to Action and Field to Field. Every other pair falls through to false, so
            // Parser to Parser is refused.
            if (start_item is Source)
            {
                if (end_item is Parser)
                    return true;
                else if (end_item is Action)
                    return true;
            }

            if (start_item is Filter)
            {
                if (end_item is Parser)
                    return true;
                else if (end_item is Action)
                    return true;
            }

            if (start_item is Parser)
            {
                if (end_item is Action)
                    return true;
            }

            if (start_item is Action)
            {
                if (end_item is Action)
                    return true;
            }

            if (start_item is Field)
            {
                if (end_item is Field)
                    return true;
            }

            return false;
        }


        private void The_thumb_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            try
            {
                // Without a hovered arrow there is no link to change.
                if (last_hovered_arrow == null)
                    return;

                // No preview means the thumb was pressed and released without moving, so the
                // thumbs are only hidden.
                if (this.arrow_drag_and_drop_preview == null)
                {
                    this.thumb_on_arrow_end.Visibility = System.Windows.Visibility.Collapsed;
                    this.thumb_on_arrow_start.Visibility = System.Windows.Visibility.Collapsed;
                    return;
                }

                // The arrow stays hidden; the redraw started by the store update or by a failed
                // drop draws it again.
                last_hovered_arrow.Visibility = Visibility.Collapsed;

                this.Children.Remove(this.arrow_drag_and_drop_preview);
                this.arrow_drag_and_drop_preview = null;

                // Field drops use a 15 radius, narrower than the 25 used by the preview. A default
                // field takes precedence over a normal item, and a normal item is only used if it
                // is a Field. The link's destination field is then reconnected to the source field
                // by name.
                if (last_hovered_arrow.link_data.IsBetweenFields())
                {
                    var destination_fields = main_window.left_panel.ep_items_list.GetDefaultFieldsByDistanceToPosition(
                        Canvas.GetTop(thumb_on_arrow_start), 15);
                    var destination_ids = main_window.left_panel.ep_items_list.GetItemIdsSortedByDistanceToPosition(
                        Canvas.GetTop(thumb_on_arrow_start), 15);

                    if (destination_fields != null && destination_fields.Count > 0)
                    {
                        ItemsStore.UpdateFieldsConnection(
                            last_hovered_arrow.link_data.destination_id,
                            destination_fields[0].name);
                    }
                    else if (destination_ids != null && destination_ids.Count > 0 &&
                        ItemsStore.dict_item_by_id[destination_ids[0]] is Field)
                    {
                        ItemsStore.UpdateFieldsConnection(
                            last_hovered_arrow.link_data.destination_id,
                            (ItemsStore.dict_item_by_id[destination_ids[0]] as Field).name);
                    }
                    else
                    {
                        // Dropped on a wrong connector
                        dispatcher_timer_redraw_arrows.Start();
                    }
                }
                else
                {
                    // The old endpoints come from the tops saved at DragStarted and the new ones
                    // from the thumbs' current tops, each taken as the nearest item within 25. If
                    // any lookup finds nothing, a redraw restores the arrows and collapses the
                    // thumbs.
                    var prev_top_ids = main_window.left_panel.ep_items_list.GetItemIdsSortedByDistanceToPosition(
                    drag_start_top_thumb_position, 25);
                    if (prev_top_ids == null || prev_top_ids.Count == 0)
                    {
                        // Dropped on a wrong connector
                        dispatcher_timer_redraw_arrows.Start();
                        return;
                    }
                    int previous_start_id = prev_top_ids[0];

                    var prev_bottom_ids = main_window.left_panel.ep_items_list.GetItemIdsSortedByDistanceToPosition(
                        drag_start_bottom_thumb_position, 25);
                    if (prev_bottom_ids == null || prev_bottom_ids.Count == 0)
                    {
                        // Dropped on a wrong connector
                        dispatcher_timer_redraw_arrows.Start();
                        return;
                    }
                    int previous_end_id = prev_bottom_ids[0];

                    var start_ids = main_window.left_panel.ep_items_list.GetItemIdsSortedByDistanceToPosition(
                        Canvas.GetTop(this.thumb_on_arrow_start), 25);
                    if (start_ids == null || start_ids.Count == 0)
                    {
                        // Dropped on a wrong connector
                        dispatcher_timer_redraw_arrows.Start();
                        return;
                    }
                    int new_start_id = start_ids[0];

                    var end_ids = main_window.left_panel.ep_items_list.GetItemIdsSortedByDistanceToPosition(
                        Canvas.GetTop(this.thumb_on_arrow_end), 25);
                    if (end_ids == null || end_ids.Count == 0)
                    {
                        // Dropped on a wrong connector
                        dispatcher_timer_redraw_arrows.Start();
                        return;
                    }
                    int new_end_id = end_ids[0];


                    // The store is only updated when the new pair may be linked and differs from
                    // the old pair; dropping a thumb back on its own item counts as no change.
                    if (AreItemsAttachable(new_start_id, new_end_id) &&
                        !(previous_start_id == new_start_id && previous_end_id == new_end_id))
                    {
                        ItemsStore.UpdateItemsConnections(previous_start_id, previous_end_id, new_start_id, new_end_id);
                    }
                    else
                    {
                        // Dropped on a wrong connector
                        last_hovered_arrow.Visibility = Visibility.Visible;
                        dispatcher_timer_redraw_arrows.Start();
                    }
                }

                // Hides the thumbs after a drop; on the early returns above, the redraw tick hides
                // them instead.
                this.thumb_on_arrow_end.Visibility = System.Windows.Visibility.Collapsed;
                this.thumb_on_arrow_start.Visibility = System.Windows.Visibility.Collapsed;
            }
            catch
            {
                // Any failure while dropping triggers a redraw, which rebuilds the arrows from the
                // store.
                dispatcher_timer_redraw_arrows.Start();
            }
        }
        #endregion

        #region Mouse over Thumb

        // Thumb is over the arrow (prevent the arrow from showing the context menus
        private void Thumb_on_arrow_end_MouseLeave(object sender, MouseEventArgs e)
        {
            // Tells the hovered arrow whether the mouse is over one of its thumbs.
            if (last_hovered_arrow != null)
                last_hovered_arrow.SetValue(Arrow.MouseOverThumbProperty, false);
        }

        private void Thumb_on_arrow_end_MouseEnter(object sender, MouseEventArgs e)
        {
            if (last_hovered_arrow != null)
                last_hovered_arrow.SetValue(Arrow.MouseOverThumbProperty, true);
        }

        private void Thumb_on_arrow_start_MouseLeave(object sender, MouseEventArgs e)
        {
            if (last_hovered_arrow != null)
                last_hovered_arrow.SetValue(Arrow.MouseOverThumbProperty, false);
        }

        private void Thumb_on_arrow_start_MouseEnter(object sender, MouseEventArgs e)
        {
            if (last_hovered_arrow != null)
                last_hovered_arrow.SetValue(Arrow.MouseOverThumbProperty, true);
        }
        #endregion

        #region Context menu for deleting links
        private void Thumb_on_arrow_start_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Selects the arrow under the thumb on any mouse press unless it is already selected,
            // so the menu and the Delete key act on it.
            if (last_hovered_arrow != null && last_hovered_arrow != selected_arrow)
                The_arrow_Selected(last_hovered_arrow, null);
        }

        private void Thumb_on_arrow_end_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (last_hovered_arrow != null && last_hovered_arrow != selected_arrow)
                The_arrow_Selected(last_hovered_arrow, null);
        }

        private void ArrowsPanel_ContextMenuDeleteLink(object sender, RoutedEventArgs e)
        {
            // The hovered arrow is selected first because the delete handler only removes the
            // selected arrow's link.
            if (last_hovered_arrow != null && last_hovered_arrow != selected_arrow)
                The_arrow_Selected(last_hovered_arrow, null);

            DeleteCommandOnTheItemsCommandHappened(this, null);
        }
        #endregion

        #endregion


    }
}
