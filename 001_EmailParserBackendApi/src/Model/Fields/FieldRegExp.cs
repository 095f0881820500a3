/*
 * Extracts field values with a user-supplied .NET regular expression. ParseSpecific builds a
 * multiline regex that is case-insensitive when ignore_case is set and has a 10-second match
 * timeout. It passes the first match, or every match in multiple-value mode, to GetMatches.
 * GetMatches takes the captures of a group named like the field, or the whole match when no such
 * group exists, and records each as text plus position ranges. The number of collected values sets
 * the result type, and any exception becomes an Error result with its message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.Serialization;

namespace EmailParserBackendApi.Model.Fields
{
    /// <summary>
    /// It's a regular expression.
    /// It's standard C# regular expression.
    /// </summary>
    [Serializable]
    [DataContract]
	public class FieldRegExp : Field
	{  
		/// <summary>
		/// The pattern is in .NET regex syntax and is compiled anew on every ParseSpecific call,
		/// always with Multiline, so ^ and $ match at each line.
		/// </summary>
		[DataMember]
		public string expression { get; set; } = "";
		
		public FieldRegExp()
		{
		}
		
		/// <summary>
		/// Data contract deserialization does not run field initializers, so a missing expression
		/// would stay null; it is reset to an empty pattern here.
		/// </summary>
		protected override void OnDeserializedSpecific()
		{
			if (expression == null)
				expression = "";
		}

		protected override FieldParsingResults ParseSpecific(string source_text, MailBee.Mime.AttachmentCollection attachments)
		{
			FieldParsingResults results = new FieldParsingResults();
			
			try
			{
				Regex reg_exp;
				// The 10-second timeout bounds runaway backtracking; hitting it raises
				// RegexMatchTimeoutException, which the catch below turns into an Error result
				// with an added hint.
				if (ignore_case)
					reg_exp = new Regex(expression, RegexOptions.IgnoreCase | RegexOptions.Multiline, new TimeSpan(0,0,10));
				else
					reg_exp = new Regex(expression, RegexOptions.Multiline, new TimeSpan(0,0,10));
				
				// Every match contributes all the tuples GetMatches returns, so one match with a
				// repeated group can add several values.
				if (has_multiple_values == true)
				{
					foreach (Match match in reg_exp.Matches(source_text))
					{
						List<FieldParsingResults.TupleOfCapturedTextAndTextRanges> matches = GetMatches(reg_exp, match);
						results.field_values.AddRange(matches);
					}					
				}
				else
				{
					// Only the first tuple of the first match is kept. A failed match still yields
					// one empty-text tuple, so the result becomes SingleMatch with an empty value
					// rather than NoMatches.
					Match match = reg_exp.Match(source_text);
					
					List<FieldParsingResults.TupleOfCapturedTextAndTextRanges> matches = GetMatches(reg_exp, match);
					results.field_values.Add(matches[0]);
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
				results.result_type = FieldParsingResults.ResultType.Error;

				if (ex is RegexMatchTimeoutException)
					results.error_message = ex.Message + " (regular expression took more than 10 seconds to match - maybe there was catastrophic backtracking)";
				else
					results.error_message = ex.Message;
			}
			return results;
		}
		
		/// <summary>
		/// Exceptions inside are swallowed, and whatever was collected up to that point is
		/// returned.
		/// </summary>
		private List<FieldParsingResults.TupleOfCapturedTextAndTextRanges> GetMatches(Regex compiled_reg_exp, Match m)
		{
			List<FieldParsingResults.TupleOfCapturedTextAndTextRanges> matches = new List<FieldParsingResults.TupleOfCapturedTextAndTextRanges>();
			
			try
			{
				if (m.Success == true)
				{
					// Group names are compared with the field name case-insensitively, so a group
					// (?<Total>...) serves a field named total.
					string group_key = compiled_reg_exp.GetGroupNames().FirstOrDefault(group_name => group_name.Equals(name, StringComparison.InvariantCultureIgnoreCase));
					if (group_key != null)
					{						
						// The group exists in the pattern but took no part in this match, which
						// gives one empty value.
						if (m.Groups[group_key].Success)
						{
							int x = 0;
							
							// A quantified group yields one capture per repetition, and each
							// becomes its own value with its own range.
							foreach (Capture c in m.Groups[group_key].Captures)
							{
								FieldParsingResults.TupleOfCapturedTextAndTextRanges tuple = new FieldParsingResults.TupleOfCapturedTextAndTextRanges();
								tuple.captured_text = c.Value;
								
								FieldParsingResults.TextRange r = new FieldParsingResults.TextRange(c.Index, c.Index + c.Length, FieldParsingResults.TextRange.TextRangeType.CapturedText);
								tuple.text_ranges.Add(r);
								
								// A Match has a single capture, the whole match, so only the first
								// group capture (x = 0) also gets the FullRegexpMatch range.
								if (x < m.Captures.Count)
								{
									try
									{
										FieldParsingResults.TextRange r1 = new FieldParsingResults.TextRange(m.Captures[x].Index, m.Captures[x].Index + m.Captures[x].Length, FieldParsingResults.TextRange.TextRangeType.FullRegexpMatch);
										tuple.text_ranges.Add(r1);
									}
									catch 
									{
									}
								}
								
								x++;
								
								matches.Add(tuple);
							}
						}
						else
						{
							FieldParsingResults.TupleOfCapturedTextAndTextRanges tuple = new FieldParsingResults.TupleOfCapturedTextAndTextRanges();
							tuple.captured_text = "";
							matches.Add(tuple);
						}
					}
					else
					{
						foreach (Capture c in m.Captures)
						{
							FieldParsingResults.TupleOfCapturedTextAndTextRanges tuple = new FieldParsingResults.TupleOfCapturedTextAndTextRanges();
							tuple.captured_text = c.Value;
							FieldParsingResults.TextRange r = new FieldParsingResults.TextRange(c.Index, c.Index + c.Length, FieldParsingResults.TextRange.TextRangeType.CapturedText);
							tuple.text_ranges.Add(r);
							
							FieldParsingResults.TextRange r1 = new FieldParsingResults.TextRange(c.Index, c.Index + c.Length, FieldParsingResults.TextRange.TextRangeType.CapturedText);
							tuple.text_ranges.Add(r1);
							
							matches.Add(tuple);
						}
					}
				}
				else
				{
					FieldParsingResults.TupleOfCapturedTextAndTextRanges tuple = new FieldParsingResults.TupleOfCapturedTextAndTextRanges();
					tuple.captured_text = "";
					matches.Add(tuple);
				}
			}
			catch
			{
			}
			
			return matches;
		}

        /// <summary>
        /// The regex is rebuilt on each call, so there is no batch state to clear.
        /// </summary>
        public override void OnFinishedProcessingABatchOfEmailsSpecific()
		{
		}

        protected override void DisposeSpecific()
        {
        }
	}
}
