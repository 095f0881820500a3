using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Runtime.Serialization;
using HtmlAgilityPack;

namespace EmailParserBackendApi.Model.Fields
{
    /// <summary>
    /// Captures HTML elements of the text: those an XPath or a CSS selector finds, or those that
    /// pass every enabled tag filter (type, id, class, regular expressions on the tag and on its
    /// contents, CSS property values of its style). Each element gives its markup, with or without
    /// its own tag.
    /// </summary>
    [Serializable]
    [DataContract]
    public class FieldHTMLTag : Field
    {
        [DataMember]
        public HTMLCaptureMethod html_capture_method { get; set; } = HTMLCaptureMethod.XPath;
        [DataMember]
        public string xpath { get; set; } = "";
        [DataMember]
        public string css_selector { get; set; } = "";
        [DataMember]
        public bool include_tag_in_output { get; set; }
        [DataMember]
        public bool is_enabled_tag_xpath { get; set; }
        [DataMember]
        public bool is_enabled_tag_type { get; set; }
        [DataMember]
        public string tag_type { get; set; } = "";
        [DataMember]
        public bool is_enabled_tag_id { get; set; }
        [DataMember]
        public string tag_id { get; set; } = "";
        [DataMember]
        public bool is_enabled_tag_class { get; set; }
        [DataMember]
        public string tag_class { get; set; } = "";
        [DataMember]
        public bool is_enabled_tag_regular_expression { get; set; }
        [DataMember]
        public string tag_regular_expression { get; set; } = "";
        [DataMember]
        public bool is_enabled_tag_contents_regular_expression { get; set; }
        [DataMember]
        public string tag_contents_regular_expression { get; set; } = "";
        [DataMember]
        public bool is_enabled_css_property_name_values { get; set; }
        [DataMember]
        public List<NameValueTuple> css_property_name_values { get; set; } = new List<NameValueTuple>();

        public FieldHTMLTag()
        {
        }

        protected override void OnDeserializedSpecific()
        {
            if (xpath == null)
                xpath = "";
            if (css_selector == null)
                css_selector = "";
            if (tag_type == null)
                tag_type = "";
            if (tag_id == null)
                tag_id = "";
            if (tag_class == null)
                tag_class = "";
            if (tag_regular_expression == null)
                tag_regular_expression = "";
            if (tag_contents_regular_expression == null)
                tag_contents_regular_expression = "";
            if (css_property_name_values == null)
                css_property_name_values = new List<NameValueTuple>();
        }

        protected override FieldParsingResults ParseSpecific(string source_text, MailBee.Mime.AttachmentCollection attachments)
        {
            FieldParsingResults results = new FieldParsingResults();
            try
            {
                HtmlDocument document = new HtmlDocument();
                document.LoadHtml(source_text ?? "");
                List<HtmlNode> nodes;
                if (html_capture_method == HTMLCaptureMethod.CssSelector)
                    nodes = SelectByCssSelector(document, source_text ?? "");
                else if (html_capture_method == HTMLCaptureMethod.TagFilters)
                    nodes = document.DocumentNode.Descendants().Where(node => node.NodeType == HtmlNodeType.Element && PassesTagFilters(node)).ToList();
                else
                    nodes = (document.DocumentNode.SelectNodes(xpath) ?? Enumerable.Empty<HtmlNode>()).ToList();

                foreach (HtmlNode node in nodes)
                {
                    string captured_text = include_tag_in_output ? node.OuterHtml : node.InnerHtml;
                    int start = include_tag_in_output ? node.OuterStartIndex : node.InnerStartIndex;
                    results.field_values.Add(new FieldParsingResults.TupleOfCapturedTextAndTextRanges(captured_text, new List<FieldParsingResults.TextRange>()
                    {
                        new FieldParsingResults.TextRange(start, start + captured_text.Length, FieldParsingResults.TextRange.TextRangeType.CapturedText)
                    }));
                    if (!has_multiple_values)
                        break;
                }

                if (results.field_values.Count == 0)
                    results.result_type = FieldParsingResults.ResultType.NoMatches;
                else if (results.field_values.Count == 1)
                    results.result_type = FieldParsingResults.ResultType.SingleMatch;
                else
                    results.result_type = FieldParsingResults.ResultType.MultipleMatches;
            }
            catch (Exception ex)
            {
                results.result_type = FieldParsingResults.ResultType.Error;
                results.error_message = ex.Message;
            }
            return results;
        }

        /// <summary>
        /// AngleSharp finds the elements; each is matched to the HtmlAgilityPack node that starts
        /// at the same line and column of the text.
        /// </summary>
        private List<HtmlNode> SelectByCssSelector(HtmlDocument document, string source_text)
        {
            var parser = new AngleSharp.Html.Parser.HtmlParser(new AngleSharp.Html.Parser.HtmlParserOptions() { IsKeepingSourceReferences = true });
            var angle_document = parser.ParseDocument(source_text);
            var element_nodes = document.DocumentNode.Descendants().Where(node => node.NodeType == HtmlNodeType.Element).ToList();
            var nodes = new List<HtmlNode>();
            foreach (var element in angle_document.QuerySelectorAll(css_selector))
            {
                HtmlNode node = element.SourceReference == null ? null : element_nodes.FirstOrDefault(n =>
                    n.Line == element.SourceReference.Position.Line && n.LinePosition + 1 == element.SourceReference.Position.Column);
                if (node != null)
                    nodes.Add(node);
            }
            return nodes;
        }

        private bool PassesTagFilters(HtmlNode node)
        {
            RegexOptions options = ignore_case ? RegexOptions.IgnoreCase : RegexOptions.None;
            StringComparison comparison = ignore_case ? StringComparison.InvariantCultureIgnoreCase : StringComparison.InvariantCulture;
            if (is_enabled_tag_xpath && !(node.OwnerDocument.DocumentNode.SelectNodes(xpath) ?? Enumerable.Empty<HtmlNode>()).Contains(node))
                return false;
            if (is_enabled_tag_type && !node.Name.Equals(tag_type.Trim(), StringComparison.InvariantCultureIgnoreCase))
                return false;
            if (is_enabled_tag_id && !node.GetAttributeValue("id", "").Equals(tag_id, comparison))
                return false;
            if (is_enabled_tag_class && !node.GetAttributeValue("class", "").Split(new char[] { ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries).Any(c => c.Equals(tag_class.Trim(), comparison)))
                return false;
            if (is_enabled_tag_regular_expression && !Regex.IsMatch(node.OuterHtml.Substring(0, node.InnerStartIndex - node.OuterStartIndex), tag_regular_expression, options, new TimeSpan(0, 0, 10)))
                return false;
            if (is_enabled_tag_contents_regular_expression && !Regex.IsMatch(node.InnerHtml, tag_contents_regular_expression, options, new TimeSpan(0, 0, 10)))
                return false;
            if (is_enabled_css_property_name_values)
            {
                var style = new Dictionary<string, string>(StringComparer.InvariantCultureIgnoreCase);
                foreach (string declaration in HtmlEntity.DeEntitize(node.GetAttributeValue("style", "")).Split(';'))
                {
                    int colon = declaration.IndexOf(':');
                    if (colon > 0)
                        style[declaration.Substring(0, colon).Trim()] = declaration.Substring(colon + 1).Trim();
                }
                foreach (NameValueTuple property in css_property_name_values)
                {
                    string value;
                    if (!style.TryGetValue((property.name ?? "").Trim(), out value) || !value.Equals((property.value ?? "").Trim(), comparison))
                        return false;
                }
            }
            return true;
        }

        public override void OnFinishedProcessingABatchOfEmailsSpecific()
        {
        }

        protected override void DisposeSpecific()
        {
        }
    }
}
