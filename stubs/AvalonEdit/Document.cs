// Stand-in for ICSharpCode.AvalonEdit's ICSharpCode.AvalonEdit.Document namespace (the package does not
// restore here): only the members the frontend uses, over a plain string split at line breaks.
using System;
using System.Collections.Generic;

namespace ICSharpCode.AvalonEdit.Document
{
    /// <summary>
    /// The editor's text. Lines end at "\r\n", "\n" or "\r"; offsets count characters from the start.
    /// </summary>
    public class TextDocument
    {
        string text = "";

        public event EventHandler TextChanged;

        public TextDocument()
        {
        }

        public TextDocument(string text)
        {
            this.text = text ?? "";
        }

        public string Text
        {
            get { return text; }
            set
            {
                string new_text = value ?? "";
                if (new_text == text)
                {
                    return;
                }
                text = new_text;
                TextChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public int TextLength
        {
            get { return text.Length; }
        }

        public int LineCount
        {
            get { return Lines.Count; }
        }

        /// <summary>
        /// The lines as they are now; a later change of the text makes new ones.
        /// </summary>
        public IList<DocumentLine> Lines
        {
            get
            {
                List<DocumentLine> lines = new List<DocumentLine>();
                int start = 0;
                int number = 1;
                int i = 0;
                while (i < text.Length)
                {
                    char c = text[i];
                    if (c == '\r' || c == '\n')
                    {
                        int delimiter = (c == '\r' && i + 1 < text.Length && text[i + 1] == '\n') ? 2 : 1;
                        lines.Add(new DocumentLine(number++, start, i - start, delimiter));
                        i += delimiter;
                        start = i;
                    }
                    else
                    {
                        i++;
                    }
                }
                lines.Add(new DocumentLine(number, start, text.Length - start, 0));
                return lines;
            }
        }

        public DocumentLine GetLineByNumber(int number)
        {
            IList<DocumentLine> lines = Lines;
            if (number < 1 || number > lines.Count)
            {
                throw new ArgumentOutOfRangeException("number");
            }
            return lines[number - 1];
        }

        public DocumentLine GetLineByOffset(int offset)
        {
            if (offset < 0 || offset > text.Length)
            {
                throw new ArgumentOutOfRangeException("offset");
            }
            foreach (DocumentLine line in Lines)
            {
                if (offset <= line.EndOffset)
                {
                    return line;
                }
            }
            return GetLineByNumber(LineCount);
        }

        public string GetText(int offset, int length)
        {
            return text.Substring(offset, length);
        }
    }

    /// <summary>
    /// One line of a TextDocument: its first offset and its length without the line break.
    /// </summary>
    public sealed class DocumentLine
    {
        internal DocumentLine(int line_number, int offset, int length, int delimiter_length)
        {
            LineNumber = line_number;
            Offset = offset;
            Length = length;
            DelimiterLength = delimiter_length;
        }

        public int LineNumber { get; private set; }

        public int Offset { get; private set; }

        public int Length { get; private set; }

        public int DelimiterLength { get; private set; }

        public int EndOffset
        {
            get { return Offset + Length; }
        }

        public int TotalLength
        {
            get { return Length + DelimiterLength; }
        }

        /// <summary>
        /// Lines are made afresh from the current text, so none is ever deleted.
        /// </summary>
        public bool IsDeleted
        {
            get { return false; }
        }
    }
}
