/*
 * Holds the outcome of parsing one field: a result type, error and warning text, an optionally
 * transformed input, and captured values each paired with their text ranges. TextRange marks a
 * span by start and end offsets and tags its kind, and TupleOfCapturedTextAndTextRanges joins one
 * captured string to its ranges. The constructor leaves both lists and both messages empty and
 * transformed_input null, so an unset transformed input differs from an empty one.
 */
using System.Collections.Generic;

namespace EmailParserBackendApi.Model
{
    public class FieldParsingResults
    {
        /* For transform, filter and so on */
        public string transformed_input;

        /* Types of results */
        public enum ResultType { NoMatches, SingleMatch, MultipleMatches, Error };
        public ResultType result_type;

        public string error_message;
        public string warning_message;

        public class TextRange
        {
            public int offset_start_position;
            public int offset_end_position;

            public enum TextRangeType { StartsWithContinuesUntilPre, StartsWithContinuesUntilPost, CapturedText, FullRegexpMatch, FilteredOrReplacedText};
            public TextRangeType type;

            public TextRange(int offset_start_position, int offset_end_position, TextRangeType type)
            {
                this.offset_start_position = offset_start_position;
                this.offset_end_position = offset_end_position;
                this.type = type;
            }

            /// <summary>
            /// Leaves both offsets 0 and type at StartsWithContinuesUntilPre, the enum's first
            /// value.
            /// </summary>
            public TextRange() { }
        }

        public class TupleOfCapturedTextAndTextRanges
        {
            public TupleOfCapturedTextAndTextRanges()
            {
                captured_text = "";
                text_ranges = new List<TextRange>();
            }

            /// <summary>
            /// A null text_ranges becomes a new empty list, so text_ranges is never null after
            /// either constructor; a given list is stored itself, so later changes to it show here.
            /// </summary>
            public TupleOfCapturedTextAndTextRanges(string captured_text, List<TextRange> text_ranges = null)
            {
                this.captured_text = captured_text;
                if(text_ranges==null)
                {
                    this.text_ranges = new List<TextRange>();
                } else
                {
                    this.text_ranges = text_ranges;
                }
            }

            public string captured_text;
            public List<TextRange> text_ranges;
        }

        /* Field_name, captured_text, text_ranges */
        public List<TupleOfCapturedTextAndTextRanges> field_values = new List<TupleOfCapturedTextAndTextRanges>();

        public List<TextRange> text_ranges_when_no_result = new List<TextRange>();

        public FieldParsingResults()
        {
            field_values = new List<TupleOfCapturedTextAndTextRanges>();
            text_ranges_when_no_result = new List<TextRange>();
            error_message = "";
            warning_message = "";
            transformed_input = null;
        }
    }
}
