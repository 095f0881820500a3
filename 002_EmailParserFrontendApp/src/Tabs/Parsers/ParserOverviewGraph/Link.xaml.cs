/*
 * Computes the geometry of a connector between two graph nodes and exposes it as dependency
 * properties: start and end points, four intermediate points, arc size and sweep directions,
 * arrowhead points, icon position, icon and tooltip. CalculatePoints reads the origin's right
 * anchor and the destination's left anchor, so Node.CalculatePoints must run on both nodes first,
 * and origin, destination and lane must be assigned before the call. It then chooses either a
 * straight horizontal path or an up or down path with two rounded corners on a vertical segment
 * whose X is set by the lane. Finally it picks the icon and tooltip from the destination field's
 * type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using EmailParserFrontendApp.ApiClient.Model.Fields;
using FontAwesome5;

namespace EmailParserFrontendApp.Tabs.Parsers.ParserOverviewGraph
{
	public partial class Link : ContentControl
	{
		public Node origin;
		public Node destination;
		/// <summary>
		/// Lane index that sets the vertical segment's X. Each lane moves it 20 px further left of
		/// the destination. With the default of -1 the segment sits just 5 px before the
		/// destination.
		/// </summary>
		public int lane = -1;

		public Link()
		{
			InitializeComponent();
		}

		public static readonly DependencyProperty StartProperty =
			   DependencyProperty.Register("Start",
				   typeof(Point), typeof(Link),
				   new FrameworkPropertyMetadata(new Point(0.0, 0.0)));

		public static readonly DependencyProperty Intermediate1Property =
			   DependencyProperty.Register("Intermediate1",
				   typeof(Point), typeof(Link),
				   new FrameworkPropertyMetadata(new Point(0.0, 0.0)));

		public static readonly DependencyProperty Intermediate2Property =
			   DependencyProperty.Register("Intermediate2",
				   typeof(Point), typeof(Link),
				   new FrameworkPropertyMetadata(new Point(0.0, 0.0)));

		public static readonly DependencyProperty Intermediate3Property =
			   DependencyProperty.Register("Intermediate3",
				   typeof(Point), typeof(Link),
				   new FrameworkPropertyMetadata(new Point(0.0, 0.0)));

		public static readonly DependencyProperty Intermediate4Property =
			   DependencyProperty.Register("Intermediate4",
				   typeof(Point), typeof(Link),
				   new FrameworkPropertyMetadata(new Point(0.0, 0.0)));

		public static readonly DependencyProperty ArcSizeProperty =
			   DependencyProperty.Register("ArcSize",
				   typeof(Size), typeof(Link),
				   new FrameworkPropertyMetadata(new Size(5, 5)));

		public static readonly DependencyProperty Arc1SweepDirectionProperty =
			   DependencyProperty.Register("Arc1SweepDirection",
				   typeof(SweepDirection), typeof(Link),
				   new FrameworkPropertyMetadata(
					   SweepDirection.Clockwise));

		public static readonly DependencyProperty Arc2SweepDirectionProperty =
			   DependencyProperty.Register("Arc2SweepDirection",
				   typeof(SweepDirection), typeof(Link),
				   new FrameworkPropertyMetadata(
					   SweepDirection.Clockwise));

		public static readonly DependencyProperty EndProperty =
			   DependencyProperty.Register("End",
				   typeof(Point), typeof(Link),
				   new FrameworkPropertyMetadata(new Point(0.0, 0.0)));

		public static readonly DependencyProperty IconPositionProperty =
			   DependencyProperty.Register("IconPosition",
				   typeof(Point), typeof(Link),
				   new FrameworkPropertyMetadata(new Point(0.0, 0.0)));

		public static readonly DependencyProperty IconProperty =
			   DependencyProperty.Register("Icon",
				   typeof(EFontAwesomeIcon), typeof(Link));

		public static readonly DependencyProperty ArrowCap0Property =
			   DependencyProperty.Register("ArrowCap0",
				   typeof(Point), typeof(Link),
				   new FrameworkPropertyMetadata(new Point(0.0, 0.0)));

		public static readonly DependencyProperty ArrowCap1Property =
			   DependencyProperty.Register("ArrowCap1",
				   typeof(Point), typeof(Link),
				   new FrameworkPropertyMetadata(new Point(0.0, 0.0)));

		public static readonly DependencyProperty ArrowCap2Property =
			   DependencyProperty.Register("ArrowCap2",
				   typeof(Point), typeof(Link),
				   new FrameworkPropertyMetadata(new Point(0.0, 0.0)));

		public static readonly DependencyProperty ArrowCap3Property =
			   DependencyProperty.Register("ArrowCap3",
				   typeof(Point), typeof(Link),
				   new FrameworkPropertyMetadata(new Point(0.0, 0.0)));

		public static readonly DependencyProperty ArrowColorProperty =
			  DependencyProperty.Register("ArrowColor",
				  typeof(Brush), typeof(Link),
				  new FrameworkPropertyMetadata(Brushes.Gray));

		public static readonly DependencyProperty TooltipTextProperty =
				DependencyProperty.Register("TooltipText",
					typeof(string), typeof(Link),
					new FrameworkPropertyMetadata(""));

		public Brush ArrowColor
		{
			get { return (Brush)GetValue(ArrowColorProperty); }
			set { SetValue(ArrowColorProperty, value); }
		}

		public string TooltipText
		{
			get { return (string)GetValue(TooltipTextProperty); }
			set { SetValue(TooltipTextProperty, value); }
		}

		public void CalculatePoints()
		{
			// The empty catch swallows every exception, for example from a null origin or
			// destination. Properties set before the failure keep their new values, and the rest
			// keep their old ones.
			try {
				Point o = origin.GetRightAnchorPoint();
				Point d = destination.GetLeftAnchorPoint();
				// Worked example: with d.X = 445 and lane = 2, lane_s = 445 - (40 + 25) = 380.
				// With lane = -1 it is 445 - 5 = 440.
				double lane_s = d.X - (((double)lane) * 20 + 25);
				double corner = 5;
				Point p0, p1, p2, p3;

				// if close enough for straight
				if (Math.Abs(o.Y - d.Y) < 7)
				{
					// A vertical gap under 7 px is drawn as one horizontal line at o.Y. All four
					// intermediate points lie on that line, and an ArcSize of 0 flattens both
					// corners. The end point still uses d.Y, so there can be a small step at the
					// end.
					p0 = new Point(o.X, o.Y);
					p1 = new Point(o.X, o.Y);
					p2 = new Point(d.X, o.Y);
					p3 = new Point(d.X, o.Y);
					SetValue(ArcSizeProperty, new Size(0, 0));
				}
				// if o.Y is > d.Y, we have to go up
				else if (o.Y > d.Y)
				{
					// Going up: the horizontal run from o stops 5 px (corner) before lane_s. An
					// arc reaches 5 px above o.Y on the lane, the vertical run climbs to 5 px
					// below d.Y, and a second arc turns right toward d. Counterclockwise followed
					// by clockwise makes the bends face the right way for an upward path.
					p0 = new Point(lane_s - corner, o.Y);
					p1 = new Point(lane_s, o.Y - corner);
					p2 = new Point(lane_s, d.Y + corner);
					p3 = new Point(lane_s + corner, d.Y);
					SetValue(Arc1SweepDirectionProperty, SweepDirection.Counterclockwise);
					SetValue(Arc2SweepDirectionProperty, SweepDirection.Clockwise);
					SetValue(ArcSizeProperty, new Size(5, 5));
				}
			  // o.Y is < d.Y we have to move down
			  else
				{
					// Mirror of the upward case: the corner offsets flip sign, and so do the two
					// sweep directions.
					p0 = new Point(lane_s - corner, o.Y);
					p1 = new Point(lane_s, o.Y + corner);
					p2 = new Point(lane_s, d.Y - corner);
					p3 = new Point(lane_s + corner, d.Y);
					SetValue(Arc1SweepDirectionProperty, SweepDirection.Clockwise);
					SetValue(Arc2SweepDirectionProperty, SweepDirection.Counterclockwise);
					SetValue(ArcSizeProperty, new Size(5, 5));
				}

				// defend against intermediate X coordinates beyond the canvas; canvas is 0 to N,
				// but calc may return < 0
				if (p0.X < 0)
					p0.X = 0;
				if (p1.X < 0)
					p1.X = 0;
				if (p2.X < 0)
					p2.X = 0;
				if (p3.X < 0)
					p3.X = 0;

				// Places the icon 24 px left of and 19 px above the end point, which puts it over
				// the final horizontal run into the destination.
				Point icon_position = new Point(d.X - 24, d.Y - 19);

				SetValue(StartProperty, o);
				SetValue(Intermediate1Property, p0);
				SetValue(Intermediate2Property, p1);
				SetValue(Intermediate3Property, p2);
				SetValue(Intermediate4Property, p3);
				SetValue(EndProperty, d);
				SetValue(IconPositionProperty, icon_position);

				// Arrowhead points: the tip is at d, and three points sit 4 px back at 2 px above,
				// level with and 2 px below d.Y.
				Point cap_p0 = new Point(d.X, d.Y);
				Point cap_p1 = new Point(d.X - 4, d.Y - 2);
				Point cap_p2 = new Point(d.X - 4, d.Y);
				Point cap_p3 = new Point(d.X - 4, d.Y + 2);

				SetValue(ArrowCap0Property, cap_p0);
				SetValue(ArrowCap1Property, cap_p1);
				SetValue(ArrowCap2Property, cap_p2);
				SetValue(ArrowCap3Property, cap_p3);

				string destination_name = destination.GetNodeName();
				string origin_name = origin.GetNodeName();
				// The icon and tooltip come from the runtime type of the destination field. The
				// first matching branch wins. A field of any type not listed leaves Icon and
				// TooltipText with whatever values they held before.
				Field f = destination.field;
				if (f is FieldEmpty)
				{
					SetValue(IconProperty, EFontAwesomeIcon.None);
					SetValue(TooltipTextProperty, VariousStrings.NO_ICON_TOOLTIP);
				}
				else if (f is FieldAttachmentReader far)
				{
					SetValue(IconProperty, EFontAwesomeIcon.Solid_Paperclip);
					SetValue(TooltipTextProperty, VariousStrings.PRODUCES_ATTACHMENTS(destination_name, origin_name));
				}
				else if (f is FieldFilteringAndReplacing ffar)
				{
					SetValue(IconProperty, EFontAwesomeIcon.Solid_HandScissors);
					SetValue(TooltipTextProperty, VariousStrings.PRODUCES_MODIFICATIONS(destination_name, origin_name));
				}
				else if (f is FieldRegExp frix)
				{
					SetValue(IconProperty, EFontAwesomeIcon.Solid_Code);
					SetValue(TooltipTextProperty, VariousStrings.PRODUCES_MATCHES(destination_name, origin_name));
				}
				else if (f is FieldHTMLTag fht)
				{
					SetValue(IconProperty, EFontAwesomeIcon.Brands_Html5);
					SetValue(TooltipTextProperty, VariousStrings.PRODUCES_TAG_CONTENT(destination_name, origin_name));
				}
				else if (f is FieldScriptCS fscs)
				{
					SetValue(IconProperty, EFontAwesomeIcon.Brands_Medium);
					// The script tooltip joins two strings: one naming the origin and one naming
					// the destination.
					SetValue(TooltipTextProperty, VariousStrings.USES_FIELD_NAME_STRING(origin_name) + VariousStrings.WITH_SCRIPT_CODE(destination_name));
				}
				else if (f is FieldStartsWithContinuesUntil fswcu)
				{
					SetValue(IconProperty, EFontAwesomeIcon.Solid_ArrowsAltH);
					SetValue(TooltipTextProperty, VariousStrings.PRODUCES_VALUE_FOR(destination_name, origin_name));
				}
			}
			catch { }
		}
	}
}
