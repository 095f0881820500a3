using EmailParserFrontendApp.InternalServices;
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Shapes;

namespace EmailParserFrontendApp.LeftPanel.Arrows
{
    public class Arrow : Shape
    {
        public static readonly DependencyProperty MouseOverThumbProperty =
            DependencyProperty.Register("MouseOverThumb", typeof(bool), typeof(Arrow), new PropertyMetadata(false));

        public event EventHandler Selected;
        public event EventHandler MouseHoverIn;
        public event EventHandler Deleted;

        public LinkBetweenItems link_data;
        public double panel_width;
        public double horizontal_offset_start;
        public double horizontal_offset_vertical_part;
        public double horizontal_offset_end;
        public double start_y_position;
        public double end_y_position;
        public bool IsSelected { get; set; }
        public Brush ArrowColor { get; set; }

        public Arrow() { }
        public Arrow(LinkBetweenItems link_data, ItemsList items_list, int group) { this.link_data = link_data; }

        public void CalculatePoints(UsedLanesManager lanes) { }
        public void CalculatePoints(double top, double bottom, double horizontal_start, double horizontal_vertical, double horizontal_end) { }
        public double GetArrowOccupedHorizontalSpace() { return horizontal_offset_vertical_part; }

        protected override Geometry DefiningGeometry { get { return Geometry.Empty; } }
    }
}
