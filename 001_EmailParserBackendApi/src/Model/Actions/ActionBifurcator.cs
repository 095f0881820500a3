/*
 * Evaluates a configured condition for the email being processed and records whether it held, so
 * that the success actions after it run or are skipped. RunSpecific builds a left side from a
 * field expression, from all output produced for the current email, or from the last action's
 * output. It builds a right side from a field expression, then compares the two as text, as
 * numbers or by regular expression, and logs each step through OutputHandler. The outcome stays in
 * last_result until the per-email finish hook clears it. Output HTML is flattened to text by
 * ConvertToPlainText, which walks the HtmlAgilityPack tree through ConvertTo and ConvertContentTo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml.Serialization;

using EmailParserBackendApi.Model.Sources.Inboxes;
using EmailParserBackendApi.InternalServices;
using MailBee.Mime;
using HtmlAgilityPack;
using System.IO;
using System.Text.RegularExpressions;



namespace EmailParserBackendApi.Model.Actions
{
    [Serializable]
    [DataContract]

    public class ActionBifurcator : Action
    {
        /// <summary>
        /// Holds the outcome of the latest evaluation for the current email; null means no
        /// evaluation has completed since the last email finished. It is runtime state only and is
        /// excluded from every serializer the attributes cover.
        /// </summary>
        [NonSerialized]
        [IgnoreDataMember]
        [XmlIgnore]
        public bool? last_result;

        public ActionBifurcator() : base()
        {
        }

        /// <summary>
        /// Chooses the comparison in RunSpecific; a value that the switch there does not handle
        /// evaluates to true.
        /// </summary>
        [DataMember]
        public BifurcatorCondition condition { get; set; }

        [DataMember]
        public string left_side { get; set; } = "";

        [DataMember]
        public string right_side { get; set; } = "";

        /// <summary>
        /// Selects where the compared text comes from; a value the switch does not handle compares
        /// an empty string.
        /// </summary>
        [DataMember]
        public BifurcatorLeftSideType left_side_type { get; set; }

        // any code after this point will be executed after the action has been deserialized from XML:
        protected override void OnDeserializedSpecific()
        {
            // DataContract deserialization runs neither constructors nor field initializers, so a
            // missing element would leave these null; resetting them to empty keeps the string
            // calls in RunSpecific from meeting null.
            if (left_side == null)
                left_side = "";
            if (right_side == null)
                right_side = "";
        }

        protected override void RunSpecific()
        {
            bool result;
            string leftSideValue;

            // convert the inputs into appropriate strings to be compared:
            switch (left_side_type)
            {
                case BifurcatorLeftSideType.FieldExpression:
                    // Only this source reads left_side; the two output-based sources ignore it
                    // entirely.
                    leftSideValue = ReplacePlaceHoldersWithFieldValues(left_side, EmailProcessor.email_being_processed.fields);
                    break;

                // Output is HTML, so it is flattened to plain text before any comparison.
                case BifurcatorLeftSideType.FullEmailOutput:
                    leftSideValue = ConvertToPlainText(OutputHandler.GetAllOutputForCurrentEmail());
                    break;

                case BifurcatorLeftSideType.LastActionOutput:
                    leftSideValue = ConvertToPlainText(OutputHandler.GetLastActionOutput());
                    break;

                default:
                    leftSideValue = "";
                    break;
            }
          

            string rightSideValue = ReplacePlaceHoldersWithFieldValues(right_side, EmailProcessor.email_being_processed.fields);

            string leftSideValueTruncated;
            // The shortened copies are used only in log messages, while comparisons use the full
            // strings; a 150-character value is logged as its first 99 characters plus '...'.
            if(leftSideValue.Length > 100)
                leftSideValueTruncated = leftSideValue.Substring(0,99) + "...";
            else
                leftSideValueTruncated = leftSideValue;

            string rightSideValueTruncated;
            if (rightSideValue.Length > 100)
                rightSideValueTruncated = rightSideValue.Substring(0, 99) + "...";
            else
                rightSideValueTruncated = rightSideValue;
            
            float leftSideValueNumeric;
            // Text that does not parse as a float counts as 0, so numeric conditions still run:
            // with left 'abc' and right '-1', IsGreaterThan compares 0 > -1 and is true.
            if(!float.TryParse(leftSideValue, out leftSideValueNumeric))
                leftSideValueNumeric = 0;

            float rightSideValueNumeric;
            if (!float.TryParse(rightSideValue, out rightSideValueNumeric))
                rightSideValueNumeric = 0;

            switch (condition)
            {
                case BifurcatorCondition.IsEqual:
                    OutputHandler.SendMessage("Evaluating " + leftSideValueTruncated + " is Equal to " + rightSideValueTruncated + ".");
                    // This is an exact, case-sensitive ordinal comparison of the full strings.
                    result = leftSideValue.Equals(rightSideValue);
                    break;

                case BifurcatorCondition.IsDifferent:
                    OutputHandler.SendMessage("Evaluating " + leftSideValueTruncated + " is Different than " + rightSideValueTruncated + ".");
                    result = !leftSideValue.Equals(rightSideValue);
                    break;

                case BifurcatorCondition.IsGreaterThan:
                    OutputHandler.SendMessage("Evaluating " + leftSideValueNumeric.ToString() + " is Greater than " + rightSideValueNumeric.ToString() + ".");
                    result = leftSideValueNumeric > rightSideValueNumeric;
                    break;

                case BifurcatorCondition.IsLessThan:
                    OutputHandler.SendMessage("Evaluating " + leftSideValueNumeric.ToString() + " is Less than " + rightSideValueNumeric.ToString() + ".");
                    result = leftSideValueNumeric < rightSideValueNumeric;
                    break;

                case BifurcatorCondition.IsGreaterOrEqualThan:
                    OutputHandler.SendMessage("Evaluating " + leftSideValueNumeric.ToString() + " is Greater or Equal than " + rightSideValueNumeric.ToString() + ".");
                    result = leftSideValueNumeric >= rightSideValueNumeric;
                    break;

                case BifurcatorCondition.IsLessOrEquealThan:
                    OutputHandler.SendMessage("Evaluating " + leftSideValueNumeric.ToString() + " is Less or Equal than " + rightSideValueNumeric.ToString() + ".");
                    result = leftSideValueNumeric <= rightSideValueNumeric;
                    break;

                case BifurcatorCondition.ContainsCaseSensitive:
                    OutputHandler.SendMessage("Evaluating " + leftSideValueTruncated + " contains " + rightSideValueTruncated + ".");
                    result = leftSideValue.Contains(rightSideValue);
                    break;

                case BifurcatorCondition.ContainsCaseInsensitive:
                    OutputHandler.SendMessage("Evaluating " + leftSideValueTruncated + " contains " + rightSideValueTruncated + ".");
                    // Both sides are lowercased with the current culture before the substring
                    // test.
                    result = leftSideValue.ToLower().Contains(rightSideValue.ToLower());
                    break;

                case BifurcatorCondition.ContainsAnything:
                    OutputHandler.SendMessage("Evaluating " + leftSideValueTruncated + " contains anything.");
                    // The right side is ignored here; any non-empty left text, even whitespace,
                    // counts as true.
                    result = leftSideValue.Length > 0;
                    break;

                case BifurcatorCondition.MatchesRegExp:
                    // The pattern is rebuilt from right_side rather than taken from
                    // rightSideValue, and it is wrapped in ^(?: )$ so the whole left side must
                    // match: 'a|b' matches 'a' but not 'ab'. An invalid pattern makes the Regex
                    // constructor throw out of RunSpecific.
                    OutputHandler.SendMessage("Evaluating " + leftSideValueTruncated + " matches RegExp\n" + rightSideValueTruncated);
                    // Field values stand for themselves in the pattern.
                    Regex rx = new Regex(@"^(?:" + ReplacePlaceHoldersWithFieldValues(right_side, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.RegExp) + @")$");
                    result = rx.IsMatch(leftSideValue);
                    break;

                default:
                    // An unrecognized condition counts as true, so the success actions run.
                    result = true;
                    break;
            }

            if (result)
                OutputHandler.SendMessage("The bifurcator expression is <b>true</b>, hence the success actions will be executed next.");
            else
                OutputHandler.SendMessage("The bifurcator expression is <b>false</b>, hence the success actions will be skipped.");

            // This line is reached only if evaluation did not throw; otherwise last_result keeps
            // its previous value.
            last_result = result;
        }



        public override List<string> ActionGetAddedFields()
        {
            return new List<string>();
        }

        public override void OnFinishedProcessingABatchOfEmailsSpecific()
        {
        }

        public override void OnFinishedProcessingAnEmailSpecific()
        {
            // Clears the outcome so the next email starts with no evaluation recorded.
            last_result = null;

        }


        /// <summary>
        /// Parses the HTML and collects the text of its tree into a string; script handling in
        /// ConvertTo calls back here for embedded fragments, so the conversion recurses.
        /// </summary>
        public static string ConvertToPlainText(string html)
        {
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);

            using (StringWriter sw = new StringWriter())
            {
                ConvertTo(doc.DocumentNode, sw);
                sw.Flush();
                return sw.ToString();
            }
        }

        /// <summary>
        /// Converts each child in document order, appending to the same writer.
        /// </summary>
        private static void ConvertContentTo(HtmlNode node, TextWriter outText)
        {
            foreach (HtmlNode subnode in node.ChildNodes)
            {
                ConvertTo(subnode, outText);
            }
        }


        /// <summary>
        /// Document and element nodes recurse into their children and text nodes are written;
        /// comment nodes and other node types write nothing.
        /// </summary>
        private static void ConvertTo(HtmlNode node, TextWriter outText)
        {
            string html;
            switch (node.NodeType)
            {
                case HtmlNodeType.Document:
                    ConvertContentTo(node, outText);
                    break;

                // Text outside style and script is written with entities decoded, so &amp; becomes
                // &, and adjacent text nodes are joined with nothing between them.
                case HtmlNodeType.Text:
                    // style must not be output
                    string parentName = node.ParentNode.Name;
                    if (parentName == "style")
                        break;

                    // Output items are scripts: their messages are the quoted 'content' strings,
                    // and a field table is the HTML between the first '<' and the last '>'.
                    if (parentName == "script")
                    {
                        // Each captured string has its backslash escapes undone, is converted as
                        // HTML and is ended with CRLF; for example, 'content' : 'a<br>b' gives a,
                        // two CRLFs, b, then CRLF.
                        string script_text = ((HtmlTextNode)node).Text;
                        foreach (Match content in Regex.Matches(script_text, @"'content' : '((?:[^'\\]|\\.)*)'"))
                            outText.Write(ConvertToPlainText(Regex.Unescape(content.Groups[1].Value)) + "\r\n");
                        // With no '<', or no '>' after it, no table text is written for this
                        // script.
                        int table_start = script_text.IndexOf('<');
                        int table_end = script_text.LastIndexOf('>');
                        if (table_start >= 0 && table_end > table_start)
                            outText.Write(ConvertToPlainText(script_text.Substring(table_start, table_end - table_start + 1)) + "\r\n");
                        break;
                    }

                    // get text
                    html = ((HtmlTextNode)node).Text;

                    // is it in fact a special closing node output as text?
                    if (HtmlNode.IsOverlappedClosingElement(html))
                        break;


                    // check the text is meaningful and not a bunch of whitespaces
                    if (html.Trim().Length > 0)
                        outText.Write(HtmlEntity.DeEntitize(html));

                    break;





                case HtmlNodeType.Element:
                    switch (node.Name)
                    {
                        // Paragraph and break markers are written before the element's children,
                        // so '<p>x</p>y' gives two CRLFs, then x, then y with no break after the
                        // paragraph.
                        case "p":
                            // treat paragraphs as <crlf><crlf>
                            outText.Write("\r\n\r\n");
                            break;

                        case "br":
                            // treat breaks like paragraphs
                            outText.Write("\r\n\r\n");
                            break;
                    }

                    // Every other element, such as div or td, contributes only its children's
                    // text.
                    if (node.HasChildNodes)
                        ConvertContentTo(node, outText);

                    break;
            }
        }




        override protected void DisposeSpecific()
        {
        }
    }

}
