/*
 * Paints up to three background highlights (yellow-green, light sky blue, red) over ranges of an
 * AvalonEdit document. A caller stores the ranges with UpdateHighlightingRange or resets them with
 * ClearHighlight. The editor calls ColorizeLine for each line it draws, and that method cuts each
 * range down to the part lying on that line and passes it to ChangeLinePart with a brush-setting
 * callback. The ranges are plain fields, so a change shows only when lines are next colorized.
 */
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using System.Windows.Media;

namespace EmailParserFrontendApp.Tabs
{
    class LineColorizer : DocumentColorizingTransformer
    {
        /// <summary>
        /// Offsets are absolute document positions, not line-relative; while either value of a pair
        /// is negative, as at start, that range is skipped.
        /// </summary>
        int offset_green = -1;
        int length_green = -1;

        int offset_blue = -1;
        int length_blue = -1;

        int offset_red = -1;
        int length_red = -1;

        /// <summary>
        /// Only stores the values without checks; a range running past a line or the document is
        /// clipped line by line during colorizing.
        /// </summary>
        public void UpdateHighlightingRange(int offset_green, int length_green, int offset_blue, int length_blue, int offset_red, int length_red)
        {
            this.offset_green = offset_green;
            this.length_green = length_green;

            this.offset_blue = offset_blue;
            this.length_blue = length_blue;

            this.offset_red = offset_red;
            this.length_red = length_red;

        }

        /// <summary>
        /// Zero lengths make each computed end equal its start, so the end &gt; start test in
        /// ColorizeLine fails and nothing is painted.
        /// </summary>
        public void ClearHighlight()
        {
            offset_green = 0;
            length_green = 0;
            offset_blue = 0;
            length_blue = 0;
            offset_red = 0;
            length_red = 0;
        }

        /// <summary>
        /// Ranges are handled green, blue, red. A negative offset or length returns from the whole
        /// method, so a negative green range also stops blue and red, and a negative blue stops
        /// red. Where ranges overlap, the later brush is set last, so red shows over blue and blue
        /// over green.
        /// </summary>
        protected override void ColorizeLine(DocumentLine line)
        {
            if ((offset_green < 0) || (length_green < 0) || line.IsDeleted)
            {
                return;
            }

            {
                int start_offset_in_line = -1;
                int end_offset_in_line = -1;
                if (offset_green >= line.Offset)
                {
                    start_offset_in_line = offset_green;
                }
                else
                {
                    start_offset_in_line = line.Offset;
                }

                if ((offset_green + length_green) <= line.EndOffset)
                {
                    end_offset_in_line = (offset_green + length_green);
                }
                else
                {
                    end_offset_in_line = line.EndOffset;
                }

                if ((start_offset_in_line >= 0) && (end_offset_in_line >= 0) && ((end_offset_in_line > start_offset_in_line)))
                {
                    if ((start_offset_in_line >= line.Offset) && (start_offset_in_line <= line.EndOffset) && (end_offset_in_line >= line.Offset) && (end_offset_in_line <= line.EndOffset))
                    {
                        base.ChangeLinePart(
                            start_offset_in_line, // start offset
                            end_offset_in_line, // end offset
                            ApplyGreenBackground
                        );
                    }
                }
            }

            // Same clamping as the green block, applied to the light-blue range.
            if ((offset_blue < 0) || (length_blue < 0) || line.IsDeleted)
            {
                return;
            }

            {
                int start_offset_in_line = -1;
                int end_offset_in_line = -1;
                if (offset_blue >= line.Offset)
                {
                    start_offset_in_line = offset_blue;
                }
                else
                {
                    start_offset_in_line = line.Offset;
                }

                if ((offset_blue + length_blue) <= line.EndOffset)
                {
                    end_offset_in_line = (offset_blue + length_blue);
                }
                else
                {
                    end_offset_in_line = line.EndOffset;
                }

                if ((start_offset_in_line >= 0) && (end_offset_in_line >= 0) && ((end_offset_in_line > start_offset_in_line)))
                {
                    if ((start_offset_in_line >= line.Offset) && (start_offset_in_line <= line.EndOffset) && (end_offset_in_line >= line.Offset) && (end_offset_in_line <= line.EndOffset))
                    {
                        base.ChangeLinePart(
                            start_offset_in_line, // start offset
                            end_offset_in_line, // end offset
                            ApplyLightBlueBackground
                        );
                    }
                }
            }

            // Same clamping again for the red range, which is painted last.
            if ((offset_red < 0) || (length_red < 0) || line.IsDeleted)
            {
                return;
            }

            {
                int start_offset_in_line = -1;
                int end_offset_in_line = -1;
                if (offset_red >= line.Offset)
                {
                    start_offset_in_line = offset_red;
                }
                else
                {
                    start_offset_in_line = line.Offset;
                }

                if ((offset_red + length_red) <= line.EndOffset)
                {
                    end_offset_in_line = (offset_red + length_red);
                }
                else
                {
                    end_offset_in_line = line.EndOffset;
                }

                if ((start_offset_in_line >= 0) && (end_offset_in_line >= 0) && ((end_offset_in_line > start_offset_in_line)))
                {
                    if ((start_offset_in_line >= line.Offset) && (start_offset_in_line <= line.EndOffset) && (end_offset_in_line >= line.Offset) && (end_offset_in_line <= line.EndOffset))
                    {
                        base.ChangeLinePart(
                            start_offset_in_line, // start offset
                            end_offset_in_line, // end offset
                            ApplyRedBackground
                        );
                    }
                }
            }

        }

        /// <summary>
        /// Run by ChangeLinePart on each visual element in the clipped span; only the background
        /// brush changes, so text colour and font stay as they were.
        /// </summary>
        void ApplyLightBlueBackground(VisualLineElement element)
        {
            element.TextRunProperties.SetBackgroundBrush(Brushes.LightSkyBlue);
        }

        void ApplyGreenBackground(VisualLineElement element)
        {
            element.TextRunProperties.SetBackgroundBrush(Brushes.YellowGreen);
        }

        void ApplyRedBackground(VisualLineElement element)
        {
            element.TextRunProperties.SetBackgroundBrush(Brushes.Red);
        }
    }
}
