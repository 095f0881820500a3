using EmailParserFrontendApp.InternalServices;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace EmailParserFrontendApp.LeftPanel.Arrows
{
    /// <summary>
    /// One link of the arrows panel: from the origin's attach point out to its lane, along the
    /// lane and back into the destination. x is measured from the items' side (the panel is
    /// mirrored), y in the panel's coordinates.
    /// </summary>
    public class Arrow : FrameworkElement
    {
        /// <summary>
        /// Set by the panel while the mouse is over one of its thumbs: the arrow's own menu then stays shut.
        /// </summary>
        public static readonly DependencyProperty MouseOverThumbProperty =
            DependencyProperty.Register("MouseOverThumb", typeof(bool), typeof(Arrow), new PropertyMetadata(false));

        private const double STUB_LENGTH = 14;
        private const double FIRST_LANE = 10;
        private const double LANE_WIDTH = 8;

        public event EventHandler Selected;
        public event EventHandler MouseHoverIn;
        public event EventHandler Deleted;

        public LinkBetweenItems link_data;
        /// <summary>
        /// Width of the panel; arrows to or from another group run out to its far edge.
        /// </summary>
        public double panel_width = 0;
        public double horizontal_offset_start;
        public double horizontal_offset_vertical_part;
        public double horizontal_offset_end;
        public double start_y_position;
        public double end_y_position;

        private ItemsList items_list;
        private bool is_drawn = true;

        private bool is_selected = false;
        public bool IsSelected
        {
            get { return is_selected; }
            set { is_selected = value; InvalidateVisual(); }
        }

        private Brush arrow_color = Brushes.SteelBlue;
        public Brush ArrowColor
        {
            get { return arrow_color; }
            set { arrow_color = value; InvalidateVisual(); }
        }

        /// <summary>
        /// The drag and drop preview.
        /// </summary>
        public Arrow()
        {
            IsHitTestVisible = false;
        }

        public Arrow(LinkBetweenItems link_data, ItemsList items_list, int group)
        {
            this.link_data = link_data;
            this.items_list = items_list;
            if (link_data.IsOfUnusedLinkPoints()) arrow_color = Brushes.LightGray;
            else if (link_data.IsBetweenFields()) arrow_color = Brushes.DarkOrange;
            else if (link_data.GoesAcrossGroups()) arrow_color = Brushes.Gray;

            var menu_item_delete = new MenuItem() { Header = "Delete connection" };
            menu_item_delete.Click += (s, e) =>
            {
                Selected?.Invoke(this, EventArgs.Empty);
                Deleted?.Invoke(this, EventArgs.Empty);
            };
            ContextMenu = new ContextMenu();
            ContextMenu.Items.Add(menu_item_delete);
            // unused link points have nothing to delete
            ContextMenuOpening += (s, e) => e.Handled = link_data.IsOfUnusedLinkPoints() || (bool)GetValue(MouseOverThumbProperty);
            MouseEnter += (s, e) => MouseHoverIn?.Invoke(this, EventArgs.Empty);
            MouseLeftButtonDown += (s, e) =>
            {
                Selected?.Invoke(this, EventArgs.Empty);
                e.Handled = true;
            };
        }

        public void CalculatePoints(UsedLanesManager lanes)
        {
            var arrows_panel = (Window.GetWindow(items_list) as MainWindow).left_panel.control_flow_arrows;
            var origin_is_shown = link_data.origin_default_field != null
                ? items_list.IsDefaultFieldShown(link_data.origin_default_field)
                : link_data.origin_id >= 0 && items_list.IsItemShown(link_data.origin_id);
            var destination_is_shown = link_data.destination_id >= 0 && items_list.IsItemShown(link_data.destination_id);

            double origin_y = 0, destination_y = 0;
            if (origin_is_shown)
            {
                origin_y = (link_data.origin_default_field != null
                    ? items_list.GetPositionOfDefaultField(link_data.origin_default_field, arrows_panel, ItemsList.ItemAttachPointType.LeftDown)
                    : items_list.GetPositionOfItem(link_data.origin_id, arrows_panel, ItemsList.ItemAttachPointType.LeftDown)).Y;
            }
            if (destination_is_shown)
            {
                destination_y = items_list.GetPositionOfItem(link_data.destination_id, arrows_panel, ItemsList.ItemAttachPointType.LeftTop).Y;
            }

            is_drawn = true;
            if (link_data.link_type == LinkType.UnusedLinkPointIncomingArrow && destination_is_shown)
            {
                SetPoints(destination_y, destination_y, STUB_LENGTH, STUB_LENGTH, 0);
            }
            else if (link_data.link_type == LinkType.UnusedLinkPointOutgoingArrow && origin_is_shown)
            {
                SetPoints(origin_y, origin_y, 0, STUB_LENGTH, STUB_LENGTH);
            }
            else if (origin_is_shown && destination_is_shown)
            {
                var lane = lanes.TakeLane(Math.Min(origin_y, destination_y), Math.Max(origin_y, destination_y));
                SetPoints(origin_y, destination_y, 0, FIRST_LANE + lane * LANE_WIDTH, 0);
            }
            else if (link_data.GoesAcrossGroups() && (origin_is_shown || destination_is_shown))
            {
                // only one end is in this group: the arrow runs out to (or in from) the far edge
                var far = panel_width > 0 ? panel_width - 4 : FIRST_LANE + lanes.TakeLane(origin_y + destination_y, origin_y + destination_y) * LANE_WIDTH;
                if (origin_is_shown)
                    SetPoints(origin_y, origin_y, 0, far, far);
                else
                    SetPoints(destination_y, destination_y, far, far, 0);
            }
            else
            {
                // an end is hidden in a collapsed list
                is_drawn = false;
            }
            Visibility = is_drawn ? Visibility.Visible : Visibility.Collapsed;
        }

        public void CalculatePoints(double top, double bottom, double horizontal_start, double horizontal_vertical, double horizontal_end)
        {
            SetPoints(top, bottom, horizontal_start, horizontal_vertical, horizontal_end);
        }

        private void SetPoints(double start_y, double end_y, double start_x, double vertical_x, double end_x)
        {
            start_y_position = start_y;
            end_y_position = end_y;
            horizontal_offset_start = start_x;
            horizontal_offset_vertical_part = vertical_x;
            horizontal_offset_end = end_x;
            InvalidateVisual();
        }

        public double GetArrowOccupedHorizontalSpace()
        {
            return is_drawn ? Math.Max(horizontal_offset_vertical_part, Math.Max(horizontal_offset_start, horizontal_offset_end)) + 4 : 0;
        }

        protected override void OnRender(DrawingContext drawing_context)
        {
            if (!is_drawn)
            {
                return;
            }
            var points = new List<Point>()
            {
                new Point(horizontal_offset_start, start_y_position),
                new Point(horizontal_offset_vertical_part, start_y_position),
                new Point(horizontal_offset_vertical_part, end_y_position),
                new Point(horizontal_offset_end, end_y_position)
            };
            var line = new StreamGeometry();
            using (var context = line.Open())
            {
                context.BeginFigure(points[0], false, false);
                context.PolyLineTo(points.Skip(1).ToList(), true, true);
            }

            // the head points along the last segment that has a length
            var tip = points[3];
            var from = points.Take(3).Reverse().Where(p => p != tip).DefaultIfEmpty(tip + new Vector(1, 0)).First();
            var direction = tip - from;
            direction.Normalize();
            var normal = new Vector(-direction.Y, direction.X);
            var head = new StreamGeometry();
            using (var context = head.Open())
            {
                context.BeginFigure(tip, true, true);
                context.LineTo(tip - direction * 6 + normal * 4, true, false);
                context.LineTo(tip - direction * 6 - normal * 4, true, false);
            }

            // a wide transparent stroke makes the arrow easy to hover and click
            drawing_context.DrawGeometry(null, new Pen(Brushes.Transparent, 8), line);
            drawing_context.DrawGeometry(null, new Pen(arrow_color, is_selected ? 3 : 1.5), line);
            drawing_context.DrawGeometry(arrow_color, null, head);
        }
    }
}
