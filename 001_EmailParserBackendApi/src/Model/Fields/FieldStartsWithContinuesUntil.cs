/*
 * Extracts a value lying between a start delimiter and an end delimiter, whatever lies between
 * them. GetTheFirstDelimiter finds each delimiter at or after an offset according to its
 * DelimiterType: literal text, any of a set of characters, a regular or wildcard expression, end
 * of line, end of text, or a line and column turned into an offset by LineAndPosToOffset.
 * ParseSpecific searches for the start from an offset and for the end from where the start ended.
 * Single-value mode does this once from the beginning, while multi-value mode repeats it from each
 * end until a delimiter is missing. Ranges are tagged for display, and the value count sets the
 * result type.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;
using MailBee.Mime;
using System.Runtime.Serialization;

namespace EmailParserBackendApi.Model.Fields
{
	/// <summary>
	/// A filed that starts in one place with one character,
	/// and finishes in another place with another character or
	/// regular expression and does not care what goes in the middle.
	/// 
	/// Also called "Start-middle-end pattern"
	/// 
	/// Useful for parsing text-containing files,
	/// especially pseudo-XML text-containing files.
	/// </summary>
    [Serializable]
    [DataContract]
    public class FieldStartsWithContinuesUntil : Field
	{
		/// <summary>
		/// Values are stored by number: regular_expression = 0, wildcard_expression = 1, and the
		/// rest follow in order up to specific_position = 8, so reordering members changes what
		/// saved fields mean. GetTheFirstDelimiter has no case for bydefault, so it reports not
		/// found.
		/// </summary>
		public enum DelimiterType { regular_expression = 0, wildcard_expression = 1, text, any_of_these_chars, end_of_line, end_of_text, none, bydefault, specific_position };

		/// <summary>
		/// The defaults describe a value that starts after some text and runs to the end of its
		/// line.
		/// </summary>
		[DataMember]
		public DelimiterType start_delimiter_type { get; set; } = DelimiterType.text;
		
		[DataMember]
		public string start_delimiter { get; set; } = "";
		
		/// <summary>
		/// This is a 1-based line and column, read only when start_delimiter_type is
		/// specific_position; values below 1 act as 1.
		/// </summary>
		[DataMember] 
		public int start_line_pos { get; set; } = 1;
		
		[DataMember]
		public int start_char_pos { get; set; } = 1;

		/// <summary>
		/// The end delimiter is searched for only from where the start delimiter ended.
		/// </summary>
		[DataMember]
		public DelimiterType end_delimiter_type { get; set; } = DelimiterType.end_of_line;
		
		[DataMember]
		public string end_delimiter { get; set; } = "";
		
		/// <summary>
		/// These play the same role as start_line_pos and start_char_pos, for the end delimiter.
		/// </summary>
		[DataMember] 
		public int end_line_pos { get; set; } = 1;
		
		[DataMember]
		public int end_char_pos { get; set; } = 1;

		[DataMember]
		public bool this_field_may_appear_multiple_times_in_the_same_email { get; set; }
		
		[DataMember]
		public bool convert_field_value_from_HTML_to_plain_text { get; set; }
		
		/// <summary>
		/// When set, the delimiters' own text is added around the value; zero-width delimiters such
		/// as end_of_line add nothing.
		/// </summary>
		[DataMember]
		public bool include_delimiters_in_result { get; set; }

		public FieldStartsWithContinuesUntil()
		{
		}
		
		/// <summary>
		/// Data contract deserialization skips initializers, so absent delimiters are reset to
		/// empty strings before any search uses them.
		/// </summary>
		protected override void OnDeserializedSpecific()
		{
			if (start_delimiter == null)
				start_delimiter = "";
			if (end_delimiter == null)
				end_delimiter = "";
		}

		protected override FieldParsingResults ParseSpecific(string source_text, MailBee.Mime.AttachmentCollection attachments)
		{
			FieldParsingResults results = new FieldParsingResults();

			try
			{
				if (!has_multiple_values)
				{
					FieldParsingResults.TextRange start_delimiter_range = GetTheFirstDelimiter(0, this.start_delimiter, this.start_line_pos, this.start_char_pos, this.start_delimiter_type, source_text);

					// If no start is found, the end is still searched for from 0, only so that its
					// range can be reported.
					int x;
					if (start_delimiter_range != null)
						x = start_delimiter_range.offset_end_position;
					else
						x = 0;

					FieldParsingResults.TextRange end_delimiter_range = GetTheFirstDelimiter(x, this.end_delimiter, this.end_line_pos, this.end_char_pos, this.end_delimiter_type, source_text);
					
					if (start_delimiter_range != null)
					{
						// The search returns untyped ranges; here they are tagged as the parts
						// before and after the value.
						start_delimiter_range.type = FieldParsingResults.TextRange.TextRangeType.StartsWithContinuesUntilPre;
					}
					
					if (end_delimiter_range != null)
					{
						end_delimiter_range.type = FieldParsingResults.TextRange.TextRangeType.StartsWithContinuesUntilPost;
					}

					// With neither delimiter found, there is no value and nothing to highlight,
					// and the result becomes NoMatches.
					if (start_delimiter_range == null && end_delimiter_range == null)
					{
						results.field_values = new List<FieldParsingResults.TupleOfCapturedTextAndTextRanges>();
						results.text_ranges_when_no_result = new List<FieldParsingResults.TextRange>();
					}
					else if (start_delimiter_range != null && end_delimiter_range == null)
					{
						// When only the start was found, it is kept for display, and the result is
						// NoMatches with an error message, not Error.
						results.field_values = new List<FieldParsingResults.TupleOfCapturedTextAndTextRanges>();
						
						results.text_ranges_when_no_result.Add(start_delimiter_range);
						
						results.error_message = "Could not find the end-delimiter";
					}
					else if (start_delimiter_range == null && end_delimiter_range != null)
					{
						results.field_values = new List<FieldParsingResults.TupleOfCapturedTextAndTextRanges>();
						
						results.error_message = "Could not find the start-delimiter";
						
						results.text_ranges_when_no_result.Add(end_delimiter_range);
					}
					else
					{
						// Example: in "Name: John\r\n", a text start "Name: " spans 0..6 and an
						// end_of_line end sits at 10..10, so the length is 4 and the value is
						// "John". A negative length is clamped to 0 so Substring cannot fail.
						int captured_text_length = end_delimiter_range.offset_start_position - start_delimiter_range.offset_end_position;
						
						if (captured_text_length < 0)
							captured_text_length = 0;
							
						string text = source_text.Substring(start_delimiter_range.offset_end_position, captured_text_length);
						// In single-value mode an empty value is not kept; both delimiters are
						// listed for display instead, which gives NoMatches.
						if (text.Length > 0)
						{
							FieldParsingResults.TupleOfCapturedTextAndTextRanges res = new FieldParsingResults.TupleOfCapturedTextAndTextRanges();

							// Ranges are stored here as start, end, then captured text;
							// multi-value mode stores them as start, captured text, end.
							res.text_ranges.Add(start_delimiter_range);
							res.text_ranges.Add(end_delimiter_range);
							
							if (include_delimiters_in_result == true)
							{
								string text_start_validated;
								
								// The delimiter text is read back from its range; a zero-width or
								// invalid range contributes an empty string.
								if (start_delimiter_range != null && start_delimiter_range.offset_end_position >= 0 && start_delimiter_range.offset_start_position >= 0 && start_delimiter_range.offset_end_position > start_delimiter_range.offset_start_position)
									text_start_validated = source_text.Substring(start_delimiter_range.offset_start_position, start_delimiter_range.offset_end_position - start_delimiter_range.offset_start_position);				
								else
									text_start_validated = "";
								
								string text_end_validated;
								
								if (end_delimiter_range != null && end_delimiter_range.offset_end_position >= 0 && end_delimiter_range.offset_start_position >= 0 && end_delimiter_range.offset_end_position > start_delimiter_range.offset_start_position)
									text_end_validated = source_text.Substring(end_delimiter_range.offset_start_position, end_delimiter_range.offset_end_position - end_delimiter_range.offset_start_position);
								else
									text_end_validated = "";
																						
								res.captured_text = text_start_validated + text + text_end_validated;
							}
							else
							{
								res.captured_text = text;
							}
							
							// The captured range runs from the start delimiter's end to the end
							// delimiter's start, the same span as the substring above.
							FieldParsingResults.TextRange r = new FieldParsingResults.TextRange(start_delimiter_range.offset_end_position, start_delimiter_range.offset_end_position + captured_text_length, FieldParsingResults.TextRange.TextRangeType.CapturedText);
							r.type = FieldParsingResults.TextRange.TextRangeType.CapturedText;
							res.text_ranges.Add(r);
							
							results.field_values.Add(res);
						}
						else
						{
							results.field_values = new List<FieldParsingResults.TupleOfCapturedTextAndTextRanges>();
							results.text_ranges_when_no_result.Add(start_delimiter_range);
							results.text_ranges_when_no_result.Add(end_delimiter_range);
						}
					}

				}
				else 
				{
					// x is where the next pair search begins, last_end is the end offset of the
					// last stored pair, and repeat_count caps the loop.
					int x = 0;
					int repeat_count = 0;
					int last_end = -1;
					bool do_exit;
					
					// At most 10000 iterations run, which bounds the work even when the offset
					// stops advancing.
					do
					{
						repeat_count++;
						
						FieldParsingResults.TextRange start_delimiter_range = GetTheFirstDelimiter(x, this.start_delimiter, this.start_line_pos, this.start_char_pos, this.start_delimiter_type, source_text);

						int y;
						// Without a start, the end is searched for from x, only to decide that the
						// loop stops.
						if (start_delimiter_range != null)
							y = start_delimiter_range.offset_end_position;
						else
							y = x;

						FieldParsingResults.TextRange end_delimiter_range = GetTheFirstDelimiter(y, this.end_delimiter, this.end_line_pos, this.end_char_pos, this.end_delimiter_type, source_text);
						
						if (start_delimiter_range != null)
						{
							start_delimiter_range.type = FieldParsingResults.TextRange.TextRangeType.StartsWithContinuesUntilPre;
						}
						
						if (end_delimiter_range != null)
						{
							end_delimiter_range.type = FieldParsingResults.TextRange.TextRangeType.StartsWithContinuesUntilPost;
						}

						// Any missing delimiter ends the loop. A half pair is dropped without an
						// error message, and values found earlier remain.
						if (start_delimiter_range == null && end_delimiter_range == null)
						{
							do_exit = true;
						}
						else if (start_delimiter_range != null && end_delimiter_range == null)
						{
							do_exit = true;
						}
						else if (start_delimiter_range == null && end_delimiter_range != null)
						{
							do_exit = true;
						}
						else
						{
							do_exit = false;
							
							// Unlike single-value mode, an empty value is kept here.
							int captured_text_length = end_delimiter_range.offset_start_position - start_delimiter_range.offset_end_position;
							
							if (captured_text_length < 0)
								captured_text_length = 0;
								
							string text = source_text.Substring(start_delimiter_range.offset_end_position, captured_text_length);
							FieldParsingResults.TextRange r = new FieldParsingResults.TextRange(start_delimiter_range.offset_end_position, start_delimiter_range.offset_end_position + captured_text_length, FieldParsingResults.TextRange.TextRangeType.CapturedText);
							r.type = FieldParsingResults.TextRange.TextRangeType.CapturedText;
					
							FieldParsingResults.TupleOfCapturedTextAndTextRanges res = new FieldParsingResults.TupleOfCapturedTextAndTextRanges();
							res.text_ranges.Add(start_delimiter_range);
							res.text_ranges.Add(r);
							res.text_ranges.Add(end_delimiter_range);
							
							if (include_delimiters_in_result == true)
							{
								string text_start_validated;
								
								if (start_delimiter_range != null && start_delimiter_range.offset_end_position >= 0 && start_delimiter_range.offset_start_position >= 0 && start_delimiter_range.offset_end_position > start_delimiter_range.offset_start_position)
									text_start_validated = source_text.Substring(start_delimiter_range.offset_start_position, start_delimiter_range.offset_end_position - start_delimiter_range.offset_start_position);				
								else
									text_start_validated = "";
								
								string text_end_validated;
								
								if (end_delimiter_range != null && end_delimiter_range.offset_end_position >= 0 && end_delimiter_range.offset_start_position >= 0 && end_delimiter_range.offset_end_position > start_delimiter_range.offset_start_position)
									text_end_validated = source_text.Substring(end_delimiter_range.offset_start_position, end_delimiter_range.offset_end_position - end_delimiter_range.offset_start_position);
								else
									text_end_validated = "";
																						
								res.captured_text = text_start_validated + text + text_end_validated;
							}
							else
							{
								res.captured_text = text;
							}
							
							// With a zero-width end delimiter such as end_of_text, x may not
							// advance. A pair ending where the previous one ended is skipped and
							// the search offset moves one character on.
							if (end_delimiter_range.offset_end_position != last_end)
							{
								last_end = end_delimiter_range.offset_end_position;
								// Example: in "<a>1</a><a>2</a>" with text delimiters "<a>" and
								// "</a>", the first pair gives "1" and x becomes 8. The second
								// gives "2" and x becomes 16. Then no start is found, and the loop
								// ends with MultipleMatches.
								x = end_delimiter_range.offset_end_position;
								
								results.field_values.Add(res);
							}
							else
							{
								x++;
								// Once the offset passes the end of the text, no further pair can
								// be found.
								if (x > source_text.Length)
									do_exit = true;
							}
						}
					} 
					while (do_exit == false && repeat_count < 10000);
				}

				if (results.field_values.Count == 0)
				{
					results.result_type = FieldParsingResults.ResultType.NoMatches;
				}
				else if (results.field_values.Count == 1)
				{
					results.result_type = FieldParsingResults.ResultType.SingleMatch;
				}
				else
				{
					results.result_type = FieldParsingResults.ResultType.MultipleMatches;
				}
			}
			catch (System.Exception ex)
			{
				// Any exception, such as an invalid pattern or a regex timeout, becomes an Error
				// result whose message is prefixed with "Error: ".
				results.result_type = FieldParsingResults.ResultType.Error;
				results.error_message = "Error: " + ex.Message;
			}
			
			return results;
		}

		/// <summary>
		/// Finds where the text-finding in the text starts.
		/// </summary>
		/// <param name="offset">The position of the character in the text from which to start the search.</param>
		/// <param name="text">The text to search - the delimiter we are looking for.</param>
		/// <param name="line_pos">If the search is by exact column number in line: find text that starts on the nth line of the text</param>
		/// <param name="char_pos">If the search is by exact column number in line: find text that starts on the nth character in the line, at the end of the line</param>
		/// <returns>How to advance the pointer on the text source text following the tag.</returns>
		FieldParsingResults.TextRange GetTheFirstDelimiter(int offset, string text, int line_pos, int char_pos, DelimiterType del_type, string source_text)
		{
			// Each case fills range or returns null for not found; offsets are character indexes,
			// and the end offset is exclusive.
			FieldParsingResults.TextRange range = new FieldParsingResults.TextRange();
			
			switch (del_type)
			{
				// Every character of text is a candidate, and the delimiter is the first one found
				// at or after offset, one character wide. For example, ",;" in "a;b" from 0 gives
				// 1..2.
				case DelimiterType.any_of_these_chars:
					char[] chars = new char[text.Length];
					int p = 0;
					foreach (char c in text)
					{
						chars[p++] = c;
					}
					range.offset_start_position = source_text.IndexOfAny(chars, offset);
					range.offset_end_position = range.offset_start_position + 1;
					// IndexOfAny gave -1, so the range built above is discarded.
					if (range.offset_start_position < 0)
						return null;
					return range;
				case DelimiterType.end_of_line:
					char[] end_of_line_chars = new char[2]{'\r', '\n'};
					try
					{
						// The search starts at offset, so a line break exactly at offset ends an
						// empty value. An offset past the end of the text makes IndexOfAny throw,
						// which is caught here as not found.
						range.offset_start_position = source_text.IndexOfAny(end_of_line_chars, offset);
					}
					catch
					{
						return null;
					}
					// With no line break left, the end of the text acts as the line end, so a
					// value on a last line without a newline is still found.
					if (range.offset_start_position < 0)
					{
						range.offset_start_position = source_text.Length;
						range.offset_end_position = source_text.Length;
						return range;
					}
					// The range is zero-width at the break, so the break never ends up in the
					// value or the delimiter text.
					range.offset_end_position = range.offset_start_position;
					return range;
				case DelimiterType.end_of_text:
					// This is zero-width at the text's end whatever the offset; in multi-value
					// mode it is why the loop checks last_end.
					range.offset_start_position = source_text.Length;
					range.offset_end_position = source_text.Length;
					return range;
				case DelimiterType.regular_expression:
					string reg_exp = text;
					
					Regex reg_exp_compiled;
					if (this.ignore_case == true)
						reg_exp_compiled = new Regex(reg_exp, RegexOptions.IgnoreCase | RegexOptions.Multiline, new TimeSpan(0, 0, 15));
					else
						reg_exp_compiled = new Regex(reg_exp, RegexOptions.Multiline, new TimeSpan(0, 0, 15));
					// The scan begins at offset, but lookbehinds can still see text before it.
					// Only the first match is used, and the timeout here is 15 seconds.
					MatchCollection matches = reg_exp_compiled.Matches(source_text, offset);
					if (matches.Count == 0) 
						return null;

					// Denote the entire found delimiter text
					range.offset_start_position = matches[0].Index;
					range.offset_end_position = matches[0].Index + matches[0].Length;
					
					return range;
				case DelimiterType.text:
					// A case-insensitive search uses invariant-culture comparison, and the range
					// length is taken from the delimiter text.
					if (this.ignore_case == true)
						range.offset_start_position = source_text.IndexOf(text, offset, StringComparison.InvariantCultureIgnoreCase);
					else
						range.offset_start_position = source_text.IndexOf(text, offset);
					if (range.offset_start_position < 0)
						return null;
					
					// Denote the entire found delimiter text
					range.offset_end_position = range.offset_start_position + text.Length;

					return range;
				case DelimiterType.wildcard_expression:
					// Escaping makes the text literal, then each * becomes .* and each ? becomes a
					// single-character wildcard, so "ID*:" turns into "ID.*:". Since .* is greedy
					// and does not cross a \n, the match runs to the last colon on that line. This
					// pattern has no match timeout.
					string realexp = System.Text.RegularExpressions.Regex.Escape(text).Replace(@"\*", ".*").Replace(@"\?", ".");

					if (this.ignore_case == true)
						reg_exp_compiled = new Regex(realexp, RegexOptions.IgnoreCase | RegexOptions.Multiline);
					else
						reg_exp_compiled = new Regex(realexp, RegexOptions.Multiline);
						
					matches = reg_exp_compiled.Matches(source_text, offset);
					if (matches.Count == 0)
						return null;
					
					// Denote the entire found delimiter text
					range.offset_start_position = matches[0].Index;
					range.offset_end_position = matches[0].Index + matches[0].Length;
					
					return range;
				case DelimiterType.specific_position:
					if (line_pos < 0 || char_pos < 0)
					{
						range.offset_start_position = offset;
						range.offset_end_position = offset;
					}
					// Line and column values below 1 are treated as 1.
					int line = 1;
					if (line_pos < 1)
						line = 1;
					else
						line = line_pos;
					int character = 1;
					if (char_pos < 1)
						character = 1;
					else
						character = char_pos;

					if (offset > source_text.Length)
					{
						range.offset_start_position = source_text.Length;
						range.offset_end_position = source_text.Length;
					}

					// The position is zero-width and is accepted only when it lies at or after
					// offset. Once a multi-value search has moved past it, the delimiter is no
					// longer found.
					int offset_new = LineAndPosToOffset(line, character, source_text);

					if (offset_new >= 0)
					{
						if (offset <= offset_new)
						{
							range.offset_start_position = offset_new;
							range.offset_end_position = offset_new;
							return range;
						}
					}
					
					return null;
				// none, bydefault and any unlisted type report not found, so a pair using them
				// never completes.
				case DelimiterType.none:
					return null;
				default:
					return null;
			}
		}
		
		int LineAndPosToOffset(int line, int pos, string source_text)
		{	
			int remaining_lines = line;
			int last_char = (source_text.Length - 1);
			int x=0;
			
			if (line <= 0 || pos < 0)
				return 0;
			
			while (remaining_lines > 1)	
			{
				// A line past the end of the text yields the last character's index instead of
				// failing.
				if (x >= last_char)
					return x;
					
				if (source_text[x] == '\r' || source_text[x] == '\n')
				{
					if (source_text[x] == '\r' && x + 1 < last_char && source_text[x+1] == '\n')
					{
						x++;
					}
					else if (source_text[x] == '\n' && x + 1 < last_char)
					{
						if (source_text[x+1] == '\r')
						{
							x++;
						}
					}
					
					remaining_lines--;
					
					if (x >= last_char)
						return x;
				}
						
				x++;
			}
			
			// Moves pos - 1 characters along the line, stopping on a line break, so a column
			// beyond the line's end lands on its break.
			for (int i = pos - 1; i > 0; i--)
			{
				if (x >= last_char)
					return x;
				if (source_text[x] != '\r' && source_text[x] != '\n')
					x++;
				else
					return x;
			}
			
			return x;
		}
			
		
		class LineAndCharPosition
		{
			public int line_pos { get; set; }
			public int char_pos { get; set; }
		}
			
		/// <summary>
		/// Lines are counted by \r only; every other character, \n included, moves the column on by
		/// one.
		/// </summary>
		LineAndCharPosition ConcreteTextIntoLinePosAndCharPos(int offset, string source_text) 
		{
			LineAndCharPosition result = new LineAndCharPosition();
			
			int last_char = (source_text.Length - 1);
			
			if (offset > (source_text.Length - 1) || offset < 0)
			{
				result.char_pos = -1;
				result.line_pos = -1;
			}

			result.char_pos = 1;
			result.line_pos = 1;
			
			for (int x = 0; x < offset; x++)
			{
				if (x > last_char)
				{
					result.char_pos = -1;
					result.line_pos = -1;
					return result;
				}
				else if (source_text[x] == '\r')
				{
					result.line_pos++;
					result.char_pos = 1;
				}
				else
				{
					result.char_pos++;
				}
			}
			
			return result; 
		}

        /// <summary>
        /// No batch state is kept, so there is nothing to reset.
        /// </summary>
        public override void OnFinishedProcessingABatchOfEmailsSpecific()
		{
		}

        protected override void DisposeSpecific()
        {
        }
	}
}
