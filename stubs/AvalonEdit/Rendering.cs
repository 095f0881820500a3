// Stand-in for ICSharpCode.AvalonEdit's ICSharpCode.AvalonEdit.Rendering namespace (the package does not
// restore here): only the members the frontend uses. TextView paints the backgrounds that the line
// transformers choose behind the text of TextEditor's TextBox.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using ICSharpCode.AvalonEdit.Document;

namespace ICSharpCode.AvalonEdit.Rendering
{
    /// <summary>
    /// Looks at one line and returns the parts of it it wants painted.
    /// </summary>
    public interface IVisualLineTransformer
    {
        void Transform(DocumentLine line, IList<VisualLineElement> elements);
    }

    /// <summary>
    /// How one part of a line is shown.
    /// </summary>
    public class VisualLineElementTextRunProperties
    {
        public Brush BackgroundBrush { get; private set; }

        public void SetBackgroundBrush(Brush brush)
        {
            BackgroundBrush = brush;
        }
    }

    /// <summary>
    /// A part of a line, from StartOffset to EndOffset (document offsets).
    /// </summary>
    public class VisualLineElement
    {
        public VisualLineElement(int start_offset, int end_offset)
        {
            StartOffset = start_offset;
            EndOffset = end_offset;
            TextRunProperties = new VisualLineElementTextRunProperties();
        }

        public int StartOffset { get; private set; }

        public int EndOffset { get; private set; }

        public VisualLineElementTextRunProperties TextRunProperties { get; private set; }
    }

    /// <summary>
    /// Base of a transformer that colours parts of each line through ChangeLinePart.
    /// </summary>
    public abstract class DocumentColorizingTransformer : IVisualLineTransformer
    {
        IList<VisualLineElement> current_elements;
        DocumentLine current_line;

        protected abstract void ColorizeLine(DocumentLine line);

        protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action)
        {
            if (current_line == null)
            {
                throw new InvalidOperationException("ChangeLinePart is only valid while a line is colorized.");
            }
            if (startOffset < current_line.Offset || endOffset > current_line.EndOffset || endOffset < startOffset)
            {
                throw new ArgumentOutOfRangeException("startOffset", "The part must lie within the line.");
            }
            VisualLineElement element = new VisualLineElement(startOffset, endOffset);
            action(element);
            current_elements.Add(element);
        }

        public void Transform(DocumentLine line, IList<VisualLineElement> elements)
        {
            current_line = line;
            current_elements = elements;
            try
            {
                ColorizeLine(line);
            }
            finally
            {
                current_line = null;
                current_elements = null;
            }
        }
    }

    /// <summary>
    /// Draws, behind the editor's TextBox, the backgrounds the LineTransformers give each line.
    /// </summary>
    public class TextView
    {
        readonly TextBox text_box;
        readonly Canvas background_layer;

        internal TextView(TextBox text_box, Canvas background_layer)
        {
            this.text_box = text_box;
            this.background_layer = background_layer;
            LineTransformers = new ObservableCollection<IVisualLineTransformer>();
            LineTransformers.CollectionChanged += (s, e) => Redraw();
        }

        public ObservableCollection<IVisualLineTransformer> LineTransformers { get; private set; }

        internal TextDocument Document { get; set; }

        /// <summary>
        /// Runs the transformers on every line again and repaints their backgrounds.
        /// </summary>
        public void Redraw()
        {
            background_layer.Children.Clear();
            if (Document == null || LineTransformers.Count == 0 || !text_box.IsLoaded)
            {
                return;
            }
            text_box.UpdateLayout();
            Point origin = text_box.TranslatePoint(new Point(0, 0), background_layer);
            foreach (DocumentLine line in Document.Lines)
            {
                List<VisualLineElement> elements = new List<VisualLineElement>();
                foreach (IVisualLineTransformer transformer in LineTransformers)
                {
                    transformer.Transform(line, elements);
                }
                foreach (VisualLineElement element in elements)
                {
                    Brush brush = element.TextRunProperties.BackgroundBrush;
                    if (brush == null || element.EndOffset <= element.StartOffset)
                    {
                        continue;
                    }
                    Rect start = text_box.GetRectFromCharacterIndex(element.StartOffset);
                    Rect end = text_box.GetRectFromCharacterIndex(element.EndOffset);
                    if (start.IsEmpty || end.IsEmpty || end.Left <= start.Left)
                    {
                        continue;
                    }
                    Rectangle rectangle = new Rectangle()
                    {
                        Width = end.Left - start.Left,
                        Height = start.Height,
                        Fill = brush,
                    };
                    Canvas.SetLeft(rectangle, origin.X + start.Left);
                    Canvas.SetTop(rectangle, origin.Y + start.Top);
                    background_layer.Children.Add(rectangle);
                }
            }
        }
    }
}
