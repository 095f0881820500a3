/*
 * A graph node for either a parser field or a default email field, placed on a fixed grid and
 * measured so that Link can attach to it. Each constructor sets node_type and hides the text block
 * for the other kind. CalculatePoints turns row and column into a pixel position, measures the
 * displayed name, and stores the left and right anchor points. The getters return zero points
 * until CalculatePoints runs. Clicking the name raises field_link_clicked with this node's field.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.InternalServices;
using EmailParserFrontendApp.Tabs.Parsers.ParserOverviewDialog;

namespace EmailParserFrontendApp.Tabs.Parsers.ParserOverviewGraph
{
	public partial class Node : ContentControl
	{
		public delegate void FieldLinkClickedEventHandler(ApiClient.Model.Fields.Field clicked_field);
		public event FieldLinkClickedEventHandler field_link_clicked;
		public NodeType node_type;
		public ApiClient.Model.Fields.Field field;
		public string field_name_when_default;
		public int row;
		/// <summary>
		/// Grid column. If it is never assigned, the default of -1 gives X = -215 in
		/// CalculatePoints.
		/// </summary>
		public int column = -1;
		private Point left_anchor_point;
		private Point right_anchor_point;
		private Size the_expected_size;

		public static readonly DependencyProperty PositionProperty =
			   DependencyProperty.Register("Position",
				   typeof(Point), typeof(Node),
				   new FrameworkPropertyMetadata(new Point(0.0, 0.0)));

		public static readonly DependencyProperty FieldNameProperty =
			   DependencyProperty.Register("FieldName",
				   typeof(string), typeof(Node),
				   new FrameworkPropertyMetadata(""));

		public static readonly DependencyProperty TooltipTextProperty =
				DependencyProperty.Register("TooltipText",
					typeof(string), typeof(Node));

		public string FieldName
		{
			get { return (string)GetValue(FieldNameProperty); }
			set { SetValue(FieldNameProperty, value); }
		}

		public string TooltipText
		{
			get { return (string)GetValue(TooltipTextProperty); }
			set { SetValue(TooltipTextProperty, value); }
		}

		public Node(ApiClient.Model.Fields.Field field)
		{
			this.node_type = NodeType.NormalField;
			this.field = field;

			// Makes the node its own binding source, so the XAML can read FieldName, TooltipText
			// and Position.
			DataContext = this;

			InitializeComponent();
			textblock_field_name_when_default.Visibility = Visibility.Collapsed;
		}

		public Node(string field_name_when_default)
		{
			this.node_type = NodeType.DefaultEmailField;
			this.field_name_when_default = field_name_when_default;

			DataContext = this;

			InitializeComponent();
			textblock_field_name_when_normal.Visibility = Visibility.Collapsed;
		}

		/// <summary>
		/// The parameterless constructor leaves node_type at the enum's default value and sets no
		/// DataContext or field.
		/// </summary>
		public Node()
		{
			InitializeComponent();
		}

		public string GetNodeName()
		{
			try
			{
				// Any exception, including a failed cast of the item name, makes the method return
				// an empty string.
				if (node_type == NodeType.NormalField)
				{
					return (string)ItemsStore.GetItemName(field);
				}
				else {
					return field_name_when_default;
				}
			} catch { return ""; }
		}

		public Point GetLeftAnchorPoint()
		{
			return left_anchor_point;
		}

		public Point GetRightAnchorPoint()
		{
			return right_anchor_point;
		}

		public Point GetPositionPoint()
		{
			return (Point)GetValue(PositionProperty);
		}

		public void CalculatePoints()
		{
			Point p = new Point();
			// Worked example: column 2 and row 3 give the position (2*220+5, 3*20+5) = (445, 65).
			p.X = ((double)column) * 220 + 5;
			p.Y = ((double)row) * 20 + 5;
			SetValue(PositionProperty, p);

			if (node_type == NodeType.NormalField)
			{
				the_expected_size = MeasureString(GetNodeName(), textblock_field_name_when_normal);
			} else
			{
				the_expected_size = MeasureString(GetNodeName(), textblock_field_name_when_default);
			}

			// Oversized names are capped at MaxWidth + 10, and the too-long marker is shown. The
			// check reads the normal text block's MaxWidth for both node kinds.
			if (the_expected_size.Width > textblock_field_name_when_normal.MaxWidth) {
				the_expected_size.Width = textblock_field_name_when_normal.MaxWidth + 10;
				textblock_name_too_loong.Visibility = Visibility.Visible;
			}

			// The anchors sit at the vertical middle of the text. For example, Y = 65 and height
			// 16 give middle_y = 74.
			double middle_y = 1 + p.Y + the_expected_size.Height / 2;
			left_anchor_point = new Point(p.X - 5, middle_y);
			// The left anchor is 5 px left of the position. The right anchor is 25 px past the
			// measured text width.
			right_anchor_point = new Point(p.X + the_expected_size.Width + 25, middle_y);
		}

		private Size MeasureString(string candidate, TextBlock textblock)
		{
			// Measures the text with the text block's font settings and a pixels-per-dip value of
			// 1.
			var formattedText = new FormattedText(
				candidate,
				System.Globalization.CultureInfo.CurrentCulture,
				FlowDirection.LeftToRight,
				new Typeface(textblock.FontFamily, textblock.FontStyle, textblock.FontWeight,
								textblock.FontStretch),
				textblock.FontSize,
				Brushes.Black,
				new NumberSubstitution(),
				1);

			return new Size(formattedText.Width, formattedText.Height);
		}

		private void hyperlink_field_name_Click(object sender, RoutedEventArgs e)
		{
			// The null check means a click with no subscribers does nothing.
			if (field_link_clicked != null)
				field_link_clicked(field);
		}
	}
}
