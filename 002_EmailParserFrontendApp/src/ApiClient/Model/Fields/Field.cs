using System;
using System.CodeDom.Compiler;
using System.Diagnostics;
using System.Xml.Serialization;
using System.Collections.ObjectModel;

namespace EmailParserFrontendApp.ApiClient.Model.Fields {
    using System.Runtime.Serialization;

    /// <summary>
    /// Contains a field which may appear in multiple types of data parsers.
    /// Provides serialization between user interface and API calls.
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    [DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Fields", Name="Field")]
    [KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Fields.FieldEmpty))]
    [KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Fields.FieldStartsWithContinuesUntil))]
    [KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Fields.FieldRegExp))]
    [KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Fields.FieldHTMLTag))]
    [KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Fields.FieldFilteringAndReplacing))]
    [KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Fields.FieldScriptCS))]
    [KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Fields.FieldAttachmentReader))]
    public class Field : Item {
        
        [OptionalField()]
        private int belongs_to_the_parser_idField;
        
        [OptionalField()]
        private bool convert_html_to_plain_textField;
        
        [OptionalField()]
        private string get_field_fromField;
        
        [OptionalField()]
        private bool has_multiple_valuesField;
        
        [OptionalField()]
        private bool ignore_caseField;
        
        [OptionalField()]
        private bool remove_empty_linesField;
        
        [OptionalField()]
        private bool remove_line_breaks_from_inputField;
        
        [OptionalField()]
        private string test_input_textField;
        
        [OptionalField()]
        private bool trim_outputField;

        [DataMemberAttribute()]
        public int belongs_to_the_parser_id {
            get {
                return this.belongs_to_the_parser_idField;
            }
            set {
                if ((this.belongs_to_the_parser_idField.Equals(value) != true)) {
                    this.belongs_to_the_parser_idField = value;
                    this.RaisePropertyChanged(StringResources.Get(157473));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool convert_html_to_plain_text {
            get {
                return this.convert_html_to_plain_textField;
            }
            set {
                if ((this.convert_html_to_plain_textField.Equals(value) != true)) {
                    this.convert_html_to_plain_textField = value;
                    this.RaisePropertyChanged(StringResources.Get(157522));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string get_field_from {
            get {
                return this.get_field_fromField;
            }
            set {
                if ((object.ReferenceEquals(this.get_field_fromField, value) != true)) {
                    this.get_field_fromField = value;
                    this.RaisePropertyChanged(StringResources.Get(157575));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool has_multiple_values {
            get {
                return this.has_multiple_valuesField;
            }
            set {
                if ((this.has_multiple_valuesField.Equals(value) != true)) {
                    this.has_multiple_valuesField = value;
                    this.RaisePropertyChanged(StringResources.Get(157604));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool ignore_case {
            get {
                return this.ignore_caseField;
            }
            set {
                if ((this.ignore_caseField.Equals(value) != true)) {
                    this.ignore_caseField = value;
                    this.RaisePropertyChanged(StringResources.Get(157643));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool remove_empty_lines {
            get {
                return this.remove_empty_linesField;
            }
            set {
                if ((this.remove_empty_linesField.Equals(value) != true)) {
                    this.remove_empty_linesField = value;
                    this.RaisePropertyChanged(StringResources.Get(157666));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool remove_line_breaks_from_input {
            get {
                return this.remove_line_breaks_from_inputField;
            }
            set {
                if ((this.remove_line_breaks_from_inputField.Equals(value) != true)) {
                    this.remove_line_breaks_from_inputField = value;
                    this.RaisePropertyChanged(StringResources.Get(157703));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string test_input_text {
            get {
                return this.test_input_textField;
            }
            set {
                if ((object.ReferenceEquals(this.test_input_textField, value) != true)) {
                    this.test_input_textField = value;
                    this.RaisePropertyChanged(StringResources.Get(157762));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool trim_output {
            get {
                return this.trim_outputField;
            }
            set {
                if ((this.trim_outputField.Equals(value) != true)) {
                    this.trim_outputField = value;
                    this.RaisePropertyChanged(StringResources.Get(157793));
                }
            }
        }
    }

    /// <summary>
    /// An empty field.
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    [DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Fields", Name="FieldEmpty")]
    public class FieldEmpty : Field {
    }

    /// <summary>
    /// A field where the field value is the characters which appear between a starting delimiter, and an end delimiter.
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    [DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Fields", Name="FieldStartsWithContinuesUntil")]
    public class FieldStartsWithContinuesUntil : Field {
        
        [OptionalField()]
        private bool convert_field_value_from_HTML_to_plain_textField;
        
        [OptionalField()]
        private int end_char_posField;
        
        [OptionalField()]
        private string end_delimiterField;
        
        [OptionalField()]
        private DelimiterType end_delimiter_typeField;
        
        [OptionalField()]
        private int end_line_posField;
        
        [OptionalField()]
        private bool include_delimiters_in_resultField;
        
        [OptionalField()]
        private int start_char_posField;
        
        [OptionalField()]
        private string start_delimiterField;
        
        [OptionalField()]
        private DelimiterType start_delimiter_typeField;
        
        [OptionalField()]
        private int start_line_posField;
        
        [OptionalField()]
        private bool this_field_may_appear_multiple_times_in_the_same_emailField;

        [DataMemberAttribute()]
        public bool convert_field_value_from_HTML_to_plain_text {
            get {
                return this.convert_field_value_from_HTML_to_plain_textField;
            }
            set {
                if ((this.convert_field_value_from_HTML_to_plain_textField.Equals(value) != true)) {
                    this.convert_field_value_from_HTML_to_plain_textField = value;
                    this.RaisePropertyChanged(StringResources.Get(157816));
                }
            }
        }
        
        [DataMemberAttribute()]
        public int end_char_pos {
            get {
                return this.end_char_posField;
            }
            set {
                if ((this.end_char_posField.Equals(value) != true)) {
                    this.end_char_posField = value;
                    this.RaisePropertyChanged(StringResources.Get(157903));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string end_delimiter {
            get {
                return this.end_delimiterField;
            }
            set {
                if ((object.ReferenceEquals(this.end_delimiterField, value) != true)) {
                    this.end_delimiterField = value;
                    this.RaisePropertyChanged(StringResources.Get(157928));
                }
            }
        }
        
        [DataMemberAttribute()]
        public DelimiterType end_delimiter_type {
            get {
                return this.end_delimiter_typeField;
            }
            set {
                if ((this.end_delimiter_typeField.Equals(value) != true)) {
                    this.end_delimiter_typeField = value;
                    this.RaisePropertyChanged(StringResources.Get(157955));
                }
            }
        }
        
        [DataMemberAttribute()]
        public int end_line_pos {
            get {
                return this.end_line_posField;
            }
            set {
                if ((this.end_line_posField.Equals(value) != true)) {
                    this.end_line_posField = value;
                    this.RaisePropertyChanged(StringResources.Get(157992));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool include_delimiters_in_result {
            get {
                return this.include_delimiters_in_resultField;
            }
            set {
                if ((this.include_delimiters_in_resultField.Equals(value) != true)) {
                    this.include_delimiters_in_resultField = value;
                    this.RaisePropertyChanged(StringResources.Get(158017));
                }
            }
        }
        
        [DataMemberAttribute()]
        public int start_char_pos {
            get {
                return this.start_char_posField;
            }
            set {
                if ((this.start_char_posField.Equals(value) != true)) {
                    this.start_char_posField = value;
                    this.RaisePropertyChanged(StringResources.Get(158074));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string start_delimiter {
            get {
                return this.start_delimiterField;
            }
            set {
                if ((object.ReferenceEquals(this.start_delimiterField, value) != true)) {
                    this.start_delimiterField = value;
                    this.RaisePropertyChanged(StringResources.Get(158103));
                }
            }
        }
        
        [DataMemberAttribute()]
        public DelimiterType start_delimiter_type {
            get {
                return this.start_delimiter_typeField;
            }
            set {
                if ((this.start_delimiter_typeField.Equals(value) != true)) {
                    this.start_delimiter_typeField = value;
                    this.RaisePropertyChanged(StringResources.Get(158134));
                }
            }
        }
        
        [DataMemberAttribute()]
        public int start_line_pos {
            get {
                return this.start_line_posField;
            }
            set {
                if ((this.start_line_posField.Equals(value) != true)) {
                    this.start_line_posField = value;
                    this.RaisePropertyChanged(StringResources.Get(158175));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool this_field_may_appear_multiple_times_in_the_same_email {
            get {
                return this.this_field_may_appear_multiple_times_in_the_same_emailField;
            }
            set {
                if ((this.this_field_may_appear_multiple_times_in_the_same_emailField.Equals(value) != true)) {
                    this.this_field_may_appear_multiple_times_in_the_same_emailField = value;
                    this.RaisePropertyChanged(StringResources.Get(158204));
                }
            }
        }

        [DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Fields", Name="FieldStartsWithContinuesUntil.DelimiterType")]
        [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        public enum DelimiterType {

            /// <summary>
            /// Wildcard expression.
            /// </summary>
            [EnumMemberAttribute()]
            wildcard_expression = 1,

            /// <summary>
            /// Regular expression.
            /// </summary>
            [EnumMemberAttribute()]
            regular_expression = 0,

            /// <summary>
            /// Text.
            /// </summary>
            [EnumMemberAttribute()]
            text = 2,

            /// <summary>
            /// Any of these chars.
            /// </summary>
            [EnumMemberAttribute()]
            any_of_these_chars = 3,

            /// <summary>
            /// End of line.
            /// </summary>
            [EnumMemberAttribute()]
            end_of_line = 4,

            /// <summary>
            /// End of text.
            /// </summary>
            [EnumMemberAttribute()]
            end_of_text = 5,

            /// <summary>
            /// None.
            /// </summary>
            [EnumMemberAttribute()]
            none = 6,

            /// <summary>
            /// Specific position.
            /// </summary>
            [EnumMemberAttribute()]
            specific_position = 8,

            /// <summary>
            /// By default.
            /// </summary>
            [EnumMemberAttribute()]
            bydefault = 7,
        }
    }

    /// <summary>
    /// A field where the field is defined a regular expression.
    /// Contains the field definition, and provides serialization between user interface and API calls.
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    [DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Fields", Name="FieldRegExp")]
    public class FieldRegExp : Field {
        
        [OptionalField()]
        private string expressionField;

        [DataMemberAttribute()]
        public string expression {
            get {
                return this.expressionField;
            }
            set {
                if ((object.ReferenceEquals(this.expressionField, value) != true)) {
                    this.expressionField = value;
                    this.RaisePropertyChanged(StringResources.Get(158313));
                }
            }
        }
    }

    /// <summary>
    /// A field where the field definition is defined through an HTML tag.
    /// Contains the field definition, and provides serialization between user interface and API calls.
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    [DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Fields", Name="FieldHTMLTag")]
    public class FieldHTMLTag : Field {
        
        [OptionalField()]
        private System.Collections.ObjectModel.ObservableCollection<EmailParserFrontendApp.ApiClient.Model.NameValueTuple> css_property_name_valuesField;
        
        [OptionalField()]
        private string css_selectorField;
        
        [OptionalField()]
        private HTMLCaptureMethod html_capture_methodField;
        
        [OptionalField()]
        private bool include_tag_in_outputField;
        
        [OptionalField()]
        private bool is_enabled_css_property_name_valuesField;
        
        [OptionalField()]
        private bool is_enabled_tag_classField;
        
        [OptionalField()]
        private bool is_enabled_tag_contents_regular_expressionField;
        
        [OptionalField()]
        private bool is_enabled_tag_idField;
        
        [OptionalField()]
        private bool is_enabled_tag_regular_expressionField;
        
        [OptionalField()]
        private bool is_enabled_tag_typeField;
        
        [OptionalField()]
        private bool is_enabled_tag_xpathField;
        
        [OptionalField()]
        private string tag_classField;
        
        [OptionalField()]
        private string tag_contents_regular_expressionField;
        
        [OptionalField()]
        private string tag_idField;
        
        [OptionalField()]
        private string tag_regular_expressionField;
        
        [OptionalField()]
        private string tag_typeField;
        
        [OptionalField()]
        private string xpathField;

        [DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<EmailParserFrontendApp.ApiClient.Model.NameValueTuple> css_property_name_values {
            get {
                return this.css_property_name_valuesField;
            }
            set {
                if ((object.ReferenceEquals(this.css_property_name_valuesField, value) != true)) {
                    this.css_property_name_valuesField = value;
                    this.RaisePropertyChanged(StringResources.Get(158334));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string css_selector {
            get {
                return this.css_selectorField;
            }
            set {
                if ((object.ReferenceEquals(this.css_selectorField, value) != true)) {
                    this.css_selectorField = value;
                    this.RaisePropertyChanged(StringResources.Get(158383));
                }
            }
        }
        
        [DataMemberAttribute()]
        public HTMLCaptureMethod html_capture_method {
            get {
                return this.html_capture_methodField;
            }
            set {
                if ((this.html_capture_methodField.Equals(value) != true)) {
                    this.html_capture_methodField = value;
                    this.RaisePropertyChanged(StringResources.Get(158408));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool include_tag_in_output {
            get {
                return this.include_tag_in_outputField;
            }
            set {
                if ((this.include_tag_in_outputField.Equals(value) != true)) {
                    this.include_tag_in_outputField = value;
                    this.RaisePropertyChanged(StringResources.Get(158447));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool is_enabled_css_property_name_values {
            get {
                return this.is_enabled_css_property_name_valuesField;
            }
            set {
                if ((this.is_enabled_css_property_name_valuesField.Equals(value) != true)) {
                    this.is_enabled_css_property_name_valuesField = value;
                    this.RaisePropertyChanged(StringResources.Get(158490));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool is_enabled_tag_class {
            get {
                return this.is_enabled_tag_classField;
            }
            set {
                if ((this.is_enabled_tag_classField.Equals(value) != true)) {
                    this.is_enabled_tag_classField = value;
                    this.RaisePropertyChanged(StringResources.Get(158561));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool is_enabled_tag_contents_regular_expression {
            get {
                return this.is_enabled_tag_contents_regular_expressionField;
            }
            set {
                if ((this.is_enabled_tag_contents_regular_expressionField.Equals(value) != true)) {
                    this.is_enabled_tag_contents_regular_expressionField = value;
                    this.RaisePropertyChanged(StringResources.Get(158602));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool is_enabled_tag_id {
            get {
                return this.is_enabled_tag_idField;
            }
            set {
                if ((this.is_enabled_tag_idField.Equals(value) != true)) {
                    this.is_enabled_tag_idField = value;
                    this.RaisePropertyChanged(StringResources.Get(158687));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool is_enabled_tag_regular_expression {
            get {
                return this.is_enabled_tag_regular_expressionField;
            }
            set {
                if ((this.is_enabled_tag_regular_expressionField.Equals(value) != true)) {
                    this.is_enabled_tag_regular_expressionField = value;
                    this.RaisePropertyChanged(StringResources.Get(158722));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool is_enabled_tag_type {
            get {
                return this.is_enabled_tag_typeField;
            }
            set {
                if ((this.is_enabled_tag_typeField.Equals(value) != true)) {
                    this.is_enabled_tag_typeField = value;
                    this.RaisePropertyChanged(StringResources.Get(158789));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool is_enabled_tag_xpath {
            get {
                return this.is_enabled_tag_xpathField;
            }
            set {
                if ((this.is_enabled_tag_xpathField.Equals(value) != true)) {
                    this.is_enabled_tag_xpathField = value;
                    this.RaisePropertyChanged(StringResources.Get(158828));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string tag_class {
            get {
                return this.tag_classField;
            }
            set {
                if ((object.ReferenceEquals(this.tag_classField, value) != true)) {
                    this.tag_classField = value;
                    this.RaisePropertyChanged(StringResources.Get(158869));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string tag_contents_regular_expression {
            get {
                return this.tag_contents_regular_expressionField;
            }
            set {
                if ((object.ReferenceEquals(this.tag_contents_regular_expressionField, value) != true)) {
                    this.tag_contents_regular_expressionField = value;
                    this.RaisePropertyChanged(StringResources.Get(158888));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string tag_id {
            get {
                return this.tag_idField;
            }
            set {
                if ((object.ReferenceEquals(this.tag_idField, value) != true)) {
                    this.tag_idField = value;
                    this.RaisePropertyChanged(StringResources.Get(158951));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string tag_regular_expression {
            get {
                return this.tag_regular_expressionField;
            }
            set {
                if ((object.ReferenceEquals(this.tag_regular_expressionField, value) != true)) {
                    this.tag_regular_expressionField = value;
                    this.RaisePropertyChanged(StringResources.Get(158964));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string tag_type {
            get {
                return this.tag_typeField;
            }
            set {
                if ((object.ReferenceEquals(this.tag_typeField, value) != true)) {
                    this.tag_typeField = value;
                    this.RaisePropertyChanged(StringResources.Get(159009));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string xpath {
            get {
                return this.xpathField;
            }
            set {
                if ((object.ReferenceEquals(this.xpathField, value) != true)) {
                    this.xpathField = value;
                    this.RaisePropertyChanged(StringResources.Get(159026));
                }
            }
        }
    }

    /// <summary>
    /// A field where the field value is filtered and text in it is replaced.
    /// Contains the field definition, and provides serialization between user interface and API calls.
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    [DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Fields", Name="FieldFilteringAndReplacing")]
    public class FieldFilteringAndReplacing : Field {
        
        [OptionalField()]
        private bool lowercase_the_textField;
        
        [OptionalField()]
        private bool remove_all_line_breaksField;
        
        [OptionalField()]
        private bool remove_blank_linesField;
        
        [OptionalField()]
        private bool replace_any_of_the_following_charactersField;
        
        [OptionalField()]
        private string replace_any_of_the_following_characters_textField;
        
        [OptionalField()]
        private string replace_any_of_the_following_characters_with_this_textField;
        
        [OptionalField()]
        private bool replace_the_following_textField;
        
        [OptionalField()]
        private string replace_the_following_text_textField;
        
        [OptionalField()]
        private bool replace_the_following_text_text_is_wildcard_expressionField;
        
        [OptionalField()]
        private string replace_the_following_text_with_this_textField;
        
        [OptionalField()]
        private bool uppercase_the_textField;

        [DataMemberAttribute()]
        public bool lowercase_the_text {
            get {
                return this.lowercase_the_textField;
            }
            set {
                if ((this.lowercase_the_textField.Equals(value) != true)) {
                    this.lowercase_the_textField = value;
                    this.RaisePropertyChanged(StringResources.Get(159037));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool remove_all_line_breaks {
            get {
                return this.remove_all_line_breaksField;
            }
            set {
                if ((this.remove_all_line_breaksField.Equals(value) != true)) {
                    this.remove_all_line_breaksField = value;
                    this.RaisePropertyChanged(StringResources.Get(159074));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool remove_blank_lines {
            get {
                return this.remove_blank_linesField;
            }
            set {
                if ((this.remove_blank_linesField.Equals(value) != true)) {
                    this.remove_blank_linesField = value;
                    this.RaisePropertyChanged(StringResources.Get(159119));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool replace_any_of_the_following_characters {
            get {
                return this.replace_any_of_the_following_charactersField;
            }
            set {
                if ((this.replace_any_of_the_following_charactersField.Equals(value) != true)) {
                    this.replace_any_of_the_following_charactersField = value;
                    this.RaisePropertyChanged(StringResources.Get(159156));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string replace_any_of_the_following_characters_text {
            get {
                return this.replace_any_of_the_following_characters_textField;
            }
            set {
                if ((object.ReferenceEquals(this.replace_any_of_the_following_characters_textField, value) != true)) {
                    this.replace_any_of_the_following_characters_textField = value;
                    this.RaisePropertyChanged(StringResources.Get(159235));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string replace_any_of_the_following_characters_with_this_text {
            get {
                return this.replace_any_of_the_following_characters_with_this_textField;
            }
            set {
                if ((object.ReferenceEquals(this.replace_any_of_the_following_characters_with_this_textField, value) != true)) {
                    this.replace_any_of_the_following_characters_with_this_textField = value;
                    this.RaisePropertyChanged(StringResources.Get(159324));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool replace_the_following_text {
            get {
                return this.replace_the_following_textField;
            }
            set {
                if ((this.replace_the_following_textField.Equals(value) != true)) {
                    this.replace_the_following_textField = value;
                    this.RaisePropertyChanged(StringResources.Get(159433));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string replace_the_following_text_text {
            get {
                return this.replace_the_following_text_textField;
            }
            set {
                if ((object.ReferenceEquals(this.replace_the_following_text_textField, value) != true)) {
                    this.replace_the_following_text_textField = value;
                    this.RaisePropertyChanged(StringResources.Get(159486));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool replace_the_following_text_text_is_wildcard_expression {
            get {
                return this.replace_the_following_text_text_is_wildcard_expressionField;
            }
            set {
                if ((this.replace_the_following_text_text_is_wildcard_expressionField.Equals(value) != true)) {
                    this.replace_the_following_text_text_is_wildcard_expressionField = value;
                    this.RaisePropertyChanged(StringResources.Get(159549));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string replace_the_following_text_with_this_text {
            get {
                return this.replace_the_following_text_with_this_textField;
            }
            set {
                if ((object.ReferenceEquals(this.replace_the_following_text_with_this_textField, value) != true)) {
                    this.replace_the_following_text_with_this_textField = value;
                    this.RaisePropertyChanged(StringResources.Get(159658));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool uppercase_the_text {
            get {
                return this.uppercase_the_textField;
            }
            set {
                if ((this.uppercase_the_textField.Equals(value) != true)) {
                    this.uppercase_the_textField = value;
                    this.RaisePropertyChanged(StringResources.Get(159741));
                }
            }
        }
    }

    /// <summary>
    /// A field where the field definition is defined by a C# script.
    /// Contains the field definition, and provides serialization between user interface and API calls.
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    [DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Fields", Name="FieldScriptCS")]
    public class FieldScriptCS : Field {
        
        [OptionalField()]
        private System.Collections.ObjectModel.ObservableCollection<string> referenced_assembliesField;
        
        [OptionalField()]
        private string scriptField;

        [DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<string> referenced_assemblies {
            get {
                return this.referenced_assembliesField;
            }
            set {
                if ((object.ReferenceEquals(this.referenced_assembliesField, value) != true)) {
                    this.referenced_assembliesField = value;
                    this.RaisePropertyChanged(StringResources.Get(156020));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string script {
            get {
                return this.scriptField;
            }
            set {
                if ((object.ReferenceEquals(this.scriptField, value) != true)) {
                    this.scriptField = value;
                    this.RaisePropertyChanged(StringResources.Get(156063));
                }
            }
        }
    }

    /// <summary>
    /// A field which reads the text from the email's attached files, and uses that text as input.
    /// Contains the field definition, and provides serialization between user interface and API calls.
    /// </summary>
    [DebuggerStepThroughAttribute()]
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [Serializable]
    [DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Fields", Name="FieldAttachmentReader")]
    public class FieldAttachmentReader : Field {
        
        [OptionalField()]
        private string file_filterField;
        
        [OptionalField()]
        private bool pdf_auto_spacingField;
        
        [OptionalField()]
        private string pdf_page_rangeField;
        
        [OptionalField()]
        private bool pdf_sort_text_by_positionField;
        
        [OptionalField()]
        private string test_file_checksumField;
        
        [OptionalField()]
        private string test_file_pathField;
        
        [OptionalField()]
        private bool use_file_filterField;

        [DataMemberAttribute()]
        public string file_filter {
            get {
                return this.file_filterField;
            }
            set {
                if ((object.ReferenceEquals(this.file_filterField, value) != true)) {
                    this.file_filterField = value;
                    this.RaisePropertyChanged(StringResources.Get(159778));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool pdf_auto_spacing {
            get {
                return this.pdf_auto_spacingField;
            }
            set {
                if ((this.pdf_auto_spacingField.Equals(value) != true)) {
                    this.pdf_auto_spacingField = value;
                    this.RaisePropertyChanged(StringResources.Get(159801));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string pdf_page_range {
            get {
                return this.pdf_page_rangeField;
            }
            set {
                if ((object.ReferenceEquals(this.pdf_page_rangeField, value) != true)) {
                    this.pdf_page_rangeField = value;
                    this.RaisePropertyChanged(StringResources.Get(159834));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool pdf_sort_text_by_position {
            get {
                return this.pdf_sort_text_by_positionField;
            }
            set {
                if ((this.pdf_sort_text_by_positionField.Equals(value) != true)) {
                    this.pdf_sort_text_by_positionField = value;
                    this.RaisePropertyChanged(StringResources.Get(159863));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string test_file_checksum {
            get {
                return this.test_file_checksumField;
            }
            set {
                if ((object.ReferenceEquals(this.test_file_checksumField, value) != true)) {
                    this.test_file_checksumField = value;
                    this.RaisePropertyChanged(StringResources.Get(159914));
                }
            }
        }
        
        [DataMemberAttribute()]
        public string test_file_path {
            get {
                return this.test_file_pathField;
            }
            set {
                if ((object.ReferenceEquals(this.test_file_pathField, value) != true)) {
                    this.test_file_pathField = value;
                    this.RaisePropertyChanged(StringResources.Get(159951));
                }
            }
        }
        
        [DataMemberAttribute()]
        public bool use_file_filter {
            get {
                return this.use_file_filterField;
            }
            set {
                if ((this.use_file_filterField.Equals(value) != true)) {
                    this.use_file_filterField = value;
                    this.RaisePropertyChanged(StringResources.Get(159980));
                }
            }
        }
    }
}
