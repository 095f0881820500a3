// Stand-in for the FontAwesome5 WPF package's SvgAwesome control and EFontAwesomeIcon enum (the package
// does not restore here): only the members the frontend uses (Icon, Spin, Foreground), drawn with plain
// WPF geometry of our own.
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;

[assembly: XmlnsDefinition("http://schemas.fontawesome.com/icons/", "FontAwesome5")]
[assembly: XmlnsPrefix("http://schemas.fontawesome.com/icons/", "fa5")]

namespace FontAwesome5
{
    /// <summary>
    /// The icons the frontend names. Each is drawn from a simple geometry in a 16x16 box.
    /// </summary>
    public enum EFontAwesomeIcon
    {
        None,
        Solid_Spinner,
        Solid_Check,
        Solid_Sync,
        Solid_Paperclip,
        Solid_HandScissors,
        Solid_Code,
        Brands_Html5,
        Brands_Medium,
        Solid_ArrowsAltH,
    }

    /// <summary>
    /// An icon scaled to its size, painted with Foreground, turning once a second while Spin is true.
    /// </summary>
    public class SvgAwesome : Viewbox
    {
        static readonly Dictionary<EFontAwesomeIcon, string> geometries = new Dictionary<EFontAwesomeIcon, string>()
        {
            { EFontAwesomeIcon.None, "" },
            // eight dots on a circle
            { EFontAwesomeIcon.Solid_Spinner, "M7,0 h2 v3 h-2 z M7,13 h2 v3 h-2 z M0,7 h3 v2 h-3 z M13,7 h3 v2 h-3 z M2.3,3.7 l1.4,-1.4 l2.1,2.1 l-1.4,1.4 z M10.2,11.6 l1.4,-1.4 l2.1,2.1 l-1.4,1.4 z M11.6,2.3 l1.4,1.4 l-2.1,2.1 l-1.4,-1.4 z M3.7,13.7 l-1.4,-1.4 l2.1,-2.1 l1.4,1.4 z" },
            { EFontAwesomeIcon.Solid_Check, "M1,8.5 l2,-2 l3,3 l7,-7 l2,2 l-9,9 z" },
            // two half circles with arrow heads
            { EFontAwesomeIcon.Solid_Sync, "M2,8 A6,6 0 0 1 13,4.5 L15,2.5 V8 H9.5 L11.5,6 A4,4 0 0 0 4,8 z M14,8 A6,6 0 0 1 3,11.5 L1,13.5 V8 H6.5 L4.5,10 A4,4 0 0 0 12,8 z" },
            { EFontAwesomeIcon.Solid_Paperclip, "M10,3 v8 a2.5,2.5 0 0 1 -5,0 v-8 a1.5,1.5 0 0 1 3,0 v7 h-1 v-7 a0.5,0.5 0 0 0 -1,0 v8 a1.5,1.5 0 0 0 3,0 v-8 a3,3 0 0 0 -6,0 v8 h-1 v-8 a4,4 0 0 1 8,0 z" },
            // two rings and two crossing blades
            { EFontAwesomeIcon.Solid_HandScissors, "M1,3 a2,2 0 1 1 4,0 a2,2 0 1 1 -4,0 z M1,13 a2,2 0 1 1 4,0 a2,2 0 1 1 -4,0 z M4.5,4 l11,8 l-1,1 l-11,-8 z M4.5,12 l11,-8 l-1,-1 l-11,8 z" },
            { EFontAwesomeIcon.Solid_Code, "M5,3 l1.4,1.4 l-3.6,3.6 l3.6,3.6 l-1.4,1.4 l-5,-5 z M11,3 l5,5 l-5,5 l-1.4,-1.4 l3.6,-3.6 l-3.6,-3.6 z M8.8,1 h1.6 l-3.2,14 h-1.6 z" },
            // a shield
            { EFontAwesomeIcon.Brands_Html5, "M1,0 h14 l-1.3,14 l-5.7,2 l-5.7,-2 z M4,3 l0.5,5 h6 l-0.2,2.5 l-2.3,0.7 l-2.3,-0.7 l-0.1,-1.5 h-1.5 l0.3,2.7 l3.6,1.1 l3.6,-1.1 l0.6,-6.4 h-6.1 l-0.2,-1.9 h6.5 l0.2,-1.4 z" },
            // three ellipses
            { EFontAwesomeIcon.Brands_Medium, "M0,8 a4.5,4.5 0 1 1 9,0 a4.5,4.5 0 1 1 -9,0 z M10,8 a2.2,4.2 0 1 1 4.4,0 a2.2,4.2 0 1 1 -4.4,0 z M15,8 a0.5,3.8 0 1 1 1,0 a0.5,3.8 0 1 1 -1,0 z" },
            { EFontAwesomeIcon.Solid_ArrowsAltH, "M0,8 l4,-4 v3 h8 v-3 l4,4 l-4,4 v-3 h-8 v3 z" },
        };

        public static readonly DependencyProperty IconProperty =
            DependencyProperty.Register("Icon", typeof(EFontAwesomeIcon), typeof(SvgAwesome),
                new PropertyMetadata(EFontAwesomeIcon.None, OnIconChanged));

        public static readonly DependencyProperty SpinProperty =
            DependencyProperty.Register("Spin", typeof(bool), typeof(SvgAwesome),
                new PropertyMetadata(false, OnSpinChanged));

        public static readonly DependencyProperty ForegroundProperty =
            System.Windows.Documents.TextElement.ForegroundProperty.AddOwner(typeof(SvgAwesome),
                new FrameworkPropertyMetadata(Brushes.Black, FrameworkPropertyMetadataOptions.Inherits));

        readonly Path path = new Path();
        readonly RotateTransform rotation = new RotateTransform(0, 8, 8);

        public SvgAwesome()
        {
            Stretch = Stretch.Uniform;
            // a fixed 16x16 canvas keeps every icon centred while it turns
            Canvas canvas = new Canvas() { Width = 16, Height = 16 };
            canvas.Children.Add(path);
            path.RenderTransform = rotation;
            path.SetBinding(Shape.FillProperty, new System.Windows.Data.Binding("Foreground") { Source = this });
            Child = canvas;
        }

        public EFontAwesomeIcon Icon
        {
            get { return (EFontAwesomeIcon)GetValue(IconProperty); }
            set { SetValue(IconProperty, value); }
        }

        public bool Spin
        {
            get { return (bool)GetValue(SpinProperty); }
            set { SetValue(SpinProperty, value); }
        }

        public Brush Foreground
        {
            get { return (Brush)GetValue(ForegroundProperty); }
            set { SetValue(ForegroundProperty, value); }
        }

        static void OnIconChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SvgAwesome icon = (SvgAwesome)d;
            string data;
            if (geometries.TryGetValue((EFontAwesomeIcon)e.NewValue, out data) && data.Length > 0)
            {
                icon.path.Data = Geometry.Parse(data);
            }
            else
            {
                icon.path.Data = null;
            }
        }

        static void OnSpinChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            SvgAwesome icon = (SvgAwesome)d;
            if ((bool)e.NewValue)
            {
                DoubleAnimation turn = new DoubleAnimation(0, 360, new Duration(TimeSpan.FromSeconds(1)))
                {
                    RepeatBehavior = RepeatBehavior.Forever
                };
                icon.rotation.BeginAnimation(RotateTransform.AngleProperty, turn);
            }
            else
            {
                icon.rotation.BeginAnimation(RotateTransform.AngleProperty, null);
            }
        }
    }
}
