// Stand-in for ICSharpCode.AvalonEdit's TextEditor control and its TextArea (the package does not restore
// here): only the members the frontend uses, built on a WPF TextBox. The backgrounds that the line
// transformers choose are painted on a layer behind the TextBox's text.
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit
{
    /// <summary>
    /// A plain-text editor: a TextBox that keeps a TextDocument and a TextView with line transformers.
    /// </summary>
    public class TextEditor : UserControl
    {
        public static readonly DependencyProperty IsReadOnlyProperty =
            DependencyProperty.Register("IsReadOnly", typeof(bool), typeof(TextEditor),
                new PropertyMetadata(false, (d, e) => ((TextEditor)d).text_box.IsReadOnly = (bool)e.NewValue));

        public static readonly DependencyProperty WordWrapProperty =
            DependencyProperty.Register("WordWrap", typeof(bool), typeof(TextEditor),
                new PropertyMetadata(false, (d, e) => ((TextEditor)d).text_box.TextWrapping = (bool)e.NewValue ? TextWrapping.Wrap : TextWrapping.NoWrap));

        public static readonly DependencyProperty ShowLineNumbersProperty =
            DependencyProperty.Register("ShowLineNumbers", typeof(bool), typeof(TextEditor),
                new PropertyMetadata(false));

        readonly TextBox text_box;
        readonly Canvas background_layer;
        TextDocument document;
        bool updating_text = false;

        public event EventHandler TextChanged;

        public TextEditor()
        {
            text_box = new TextBox()
            {
                AcceptsReturn = true,
                AcceptsTab = true,
                TextWrapping = TextWrapping.NoWrap,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
                VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
            };
            background_layer = new Canvas() { ClipToBounds = true, IsHitTestVisible = false };

            Grid grid = new Grid();
            grid.SetBinding(Panel.BackgroundProperty, new Binding("Background") { Source = this });
            grid.Children.Add(background_layer);
            grid.Children.Add(text_box);
            Content = grid;

            Background = Brushes.White;
            FontFamily = new FontFamily("Consolas, Courier New");

            TextArea = new TextArea(text_box, new TextView(text_box, background_layer));
            Document = new TextDocument();

            text_box.TextChanged += Text_box_TextChanged;
            text_box.AddHandler(ScrollViewer.ScrollChangedEvent, new ScrollChangedEventHandler((s, e) => TextArea.TextView.Redraw()));
            text_box.SizeChanged += (s, e) => TextArea.TextView.Redraw();
            text_box.Loaded += (s, e) => TextArea.TextView.Redraw();
        }

        public TextArea TextArea { get; private set; }

        public TextDocument Document
        {
            get { return document; }
            set
            {
                if (document != null)
                {
                    document.TextChanged -= Document_TextChanged;
                }
                document = value ?? new TextDocument();
                document.TextChanged += Document_TextChanged;
                TextArea.TextView.Document = document;
                Document_TextChanged(document, EventArgs.Empty);
            }
        }

        public string Text
        {
            get { return document.Text; }
            set { document.Text = value ?? ""; }
        }

        public bool IsReadOnly
        {
            get { return (bool)GetValue(IsReadOnlyProperty); }
            set { SetValue(IsReadOnlyProperty, value); }
        }

        public bool WordWrap
        {
            get { return (bool)GetValue(WordWrapProperty); }
            set { SetValue(WordWrapProperty, value); }
        }

        /// <summary>
        /// Kept for callers; the TextBox shows no line numbers.
        /// </summary>
        public bool ShowLineNumbers
        {
            get { return (bool)GetValue(ShowLineNumbersProperty); }
            set { SetValue(ShowLineNumbersProperty, value); }
        }

        public int CaretOffset
        {
            get { return text_box.CaretIndex; }
            set { text_box.CaretIndex = value; }
        }

        public int SelectionStart
        {
            get { return text_box.SelectionStart; }
            set { text_box.SelectionStart = value; }
        }

        public int SelectionLength
        {
            get { return text_box.SelectionLength; }
            set { text_box.SelectionLength = value; }
        }

        public string SelectedText
        {
            get { return text_box.SelectedText; }
            set { text_box.SelectedText = value; }
        }

        public void Select(int start, int length)
        {
            text_box.Select(start, length);
        }

        public void Clear()
        {
            Text = "";
        }

        public void AppendText(string text)
        {
            Text = Text + text;
        }

        public void ScrollToLine(int line)
        {
            text_box.ScrollToLine(Math.Max(0, line - 1));
        }

        void Text_box_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (updating_text)
            {
                return;
            }
            updating_text = true;
            try
            {
                document.Text = text_box.Text;
            }
            finally
            {
                updating_text = false;
            }
            TextChanged?.Invoke(this, EventArgs.Empty);
            TextArea.TextView.Redraw();
        }

        void Document_TextChanged(object sender, EventArgs e)
        {
            if (updating_text)
            {
                return;
            }
            updating_text = true;
            try
            {
                text_box.Text = document.Text;
            }
            finally
            {
                updating_text = false;
            }
            TextChanged?.Invoke(this, EventArgs.Empty);
            TextArea.TextView.Redraw();
        }
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    /// <summary>
    /// The editing area of a TextEditor: its TextView and caret.
    /// </summary>
    public class TextArea
    {
        internal TextArea(TextBox text_box, TextView text_view)
        {
            TextView = text_view;
            Caret = new Caret(text_box);
        }

        public TextView TextView { get; private set; }

        public Caret Caret { get; private set; }
    }

    /// <summary>
    /// The caret position of a TextEditor.
    /// </summary>
    public class Caret
    {
        readonly TextBox text_box;

        internal Caret(TextBox text_box)
        {
            this.text_box = text_box;
        }

        public int Offset
        {
            get { return text_box.CaretIndex; }
            set { text_box.CaretIndex = value; }
        }
    }
}
