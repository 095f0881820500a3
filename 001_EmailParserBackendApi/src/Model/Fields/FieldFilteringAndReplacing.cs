/*
 * Rewrites the whole input text into one value instead of extracting parts of it. The base Parse
 * first applies the shared line-break options. ParseSpecific then runs a fixed chain of steps,
 * each only when its flag is set: whole-text or pattern replacement, per-character replacement,
 * upper-casing, lower-casing and HTML conversion. Any exception in the chain becomes an Error
 * result. Otherwise exactly one value is returned, even when no step changed the text.
 */
using System;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using MailBee.Mime;
using EmailParserBackendApi.Services;

namespace EmailParserBackendApi.Model.Fields
{
    /// <summary>
    /// A simple-text replacement and filtering field.
    /// </summary>
    [DataContract]
    [System.Serializable]
    public class FieldFilteringAndReplacing : Field
    {


        #region Exposed Properties

        [DataMember]
        public string replace_the_following_text_text { get; set; } = "";

        [DataMember]
        public string replace_the_following_text_with_this_text { get; set; } = "";

        [DataMember]
        public string replace_any_of_the_following_characters_text { get; set; } = "";

        [DataMember]
        public string replace_any_of_the_following_characters_with_this_text { get; set; } = "";

        #endregion Exposed Properties

        #region Implementation

        public FieldFilteringAndReplacing()
            : base()
        {
        }

        [DataMember]
        public bool remove_blank_lines { get; set; }

        [DataMember]
        public bool remove_all_line_breaks { get; set; }

        [DataMember]
        public bool replace_the_following_text { get; set; }

        [DataMember]
        public bool replace_the_following_text_text_is_wildcard_expression { get; set; }

        [DataMember]
        public bool replace_any_of_the_following_characters { get; set; }

        [DataMember]
        public bool uppercase_the_text { get; set; }

        [DataMember]
        public bool lowercase_the_text { get; set; }


        /// <summary>
        /// Called by the base OnDeserialized after it fixes its own nulls; blanking these strings
        /// keeps the Length checks and Replace calls in ParseSpecific from meeting null after a
        /// load.
        /// </summary>
        protected override void OnDeserializedSpecific()
        {
            if (this.replace_the_following_text_text == null)
            {
                replace_the_following_text_text = "";
            }
            if (this.replace_the_following_text_with_this_text == null)
            {
                replace_the_following_text_with_this_text = "";
            }
            if (this.replace_any_of_the_following_characters_text == null)
            {
                replace_any_of_the_following_characters_text = "";
            }
            if (this.replace_any_of_the_following_characters_with_this_text == null)
            {
                replace_any_of_the_following_characters_with_this_text = "";
            }
        }


        protected override FieldParsingResults ParseSpecific(string input_text, AttachmentCollection attachments)
        {

            FieldParsingResults result = new FieldParsingResults();

            string new_text = input_text;

            try
            {
                if (replace_the_following_text)
                {
                    // An empty search text is skipped: string.Replace throws on an empty old
                    // value, and an empty regex pattern would match at every position.
                    if (replace_the_following_text_text.Length > 0)
                    {
                        if (replace_the_following_text_text_is_wildcard_expression)
                        {
                            // The search text is passed to Regex.Replace as a pattern in Multiline
                            // mode, so ^ and $ match at each line and the replacement may use
                            // group references such as $1; a malformed pattern throws and is
                            // reported by the catch below.
                            new_text = System.Text.RegularExpressions.Regex.Replace(new_text, replace_the_following_text_text, replace_the_following_text_with_this_text, System.Text.RegularExpressions.RegexOptions.Multiline);
                        }
                        else
                        {
                            new_text = new_text.Replace(replace_the_following_text_text, replace_the_following_text_with_this_text);
                        }
                    }
                }
                if (replace_any_of_the_following_characters)
                {
                    // Characters are replaced one after another on the already changed text, so a
                    // replacement can be hit again by a later character: characters "ab" with
                    // replacement "bb" turn "a" into "bb" and then into "bbbb". An empty
                    // replacement deletes every listed character.
                    if (replace_any_of_the_following_characters_text.Length > 0)
                    {
                        // for each character in the given list of characters
                        foreach (char search_character in replace_any_of_the_following_characters_text)
                        {
                            // replace it with the given replacement text
                            new_text = new_text.Replace(search_character.ToString(), replace_any_of_the_following_characters_with_this_text);
                        }
                    }
                }
                if (uppercase_the_text)
                {
                    new_text = new_text.ToUpper();
                }
                // Lower-casing runs after upper-casing, so with both flags set the output ends up
                // lower case; both use the current culture's casing rules.
                if (lowercase_the_text)
                {
                    new_text = new_text.ToLower();
                }
                if (convert_html_to_plain_text)
                {
                    HtmlToText converter = new HtmlToText();
                    new_text = converter.ConvertHtml(new_text);
                }
            }
            catch (Exception e)
            {
                // The partly transformed text is dropped; the result carries only the exception
                // message and no values.
                result.result_type = FieldParsingResults.ResultType.Error;
                result.error_message = e.Message;
                return result;
            }


            // The ranges are null because the value is the whole rewritten text, not a span found
            // in the input.
            result.result_type = FieldParsingResults.ResultType.SingleMatch;
            result.field_values.Add(new FieldParsingResults.TupleOfCapturedTextAndTextRanges(new_text, null));
            return result;
        }

        public override void OnFinishedProcessingABatchOfEmailsSpecific()
        {
        }
        
        protected override void DisposeSpecific()
        {

        }

        #endregion Implementation

    }
}
