using EmailParserBackendApi.Model.Actions;
using EmailParserBackendApi.Model.Parsers;
using EmailParserBackendApi.Model.Sources;
using EmailParserBackendApi.ScriptingInterface;
using MailBee.Mime;
using Microsoft.CSharp;
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using System.Text.RegularExpressions;
using System.Net.Mail;
using System.Text;
using System.Security.Cryptography;
using System.ServiceModel.Syndication;
using HtmlAgilityPack;

namespace EmailParserBackendApi.Model.Filters
{
    /// <summary>
    /// Represents a filter that can be applied to an email.
    /// </summary>
    /// <remarks>
    /// A filter needs an email source to work with, and it allows to filter the received email to determine
    /// if it will act on it (running its linked parser) or will ignore it. To do that, the user can specify
    /// the field needed to be required in the email message, such as From, To, CC, Subject, or Body. In addition,
    /// a script can be used to filter the message programmatically, providing greater flexibility.
    /// </remarks>
    [Serializable]
    [DataContract]
    public class Filter : Item
    {
        #region Filter configuration

        /// <summary>
        /// Id of the email source that filters emails ready to be processed (ItemId type).
        /// </summary>
        [DataMember]
        public int filters_email_from_the_email_source_id { get; set; }
        /// <summary>
        /// Indicates if the From must contain the phrase, or match the regular expression,
        /// indicated in the from string property, for the rule to be meet (bool type).
        /// </summary>
        [DataMember]
        public bool apply_from { get; set; }
        /// <summary>
        /// String with the From required to execute the parser (string type).
        /// </summary>
        [DataMember]
        public string from { get; set; } = "";
        /// <summary>
        /// Indicates if the To must contain the phrase, or match the regular expression,
        /// indicated in the to string property, for the rule to be meet (bool type).
        /// </summary>
        [DataMember]
        public bool apply_to { get; set; }
        /// <summary>
        /// String with the To required to execute the parser (string type).
        /// </summary>
        [DataMember]
        public string to { get; set; } = "";
        /// <summary>
        /// Indicates if the CC must contain the phrase, or match the regular expression,
        /// indicated in the cc string property, for the rule to be meet (bool type).
        /// </summary>
        [DataMember]
        public bool apply_cc { get; set; }
        /// <summary>
        /// String with the CC required to execute the parser (string type).
        /// </summary>
        [DataMember]
        public string cc { get; set; } = "";
        /// <summary>
        /// Indicates if the Subject must contain the phrase, or match the regular
        /// expression, indicated in the subject string property, for the rule to be meet (bool type).
        /// </summary>
        [DataMember]
        public bool apply_subject { get; set; }
        /// <summary>
        /// String with the subject required to execute the parser (string type).
        /// </summary>
        [DataMember]
        public string subject { get; set; } = "";
        /// <summary>
        /// Indicates if the body must contain the phrase, or match the regular expression,
        /// indicated in the body string property, for the rule to be meet (bool type).
        /// </summary>
        [DataMember]
        public bool apply_body { get; set; }
        /// <summary>
        /// String with contents required in the email body to execute the parser (string type).
        /// </summary>
        [DataMember]
        public string body { get; set; } = "";

        /// <summary>
        /// Indicates if message has to be filtered using the C# script filter.
        /// The script is provided by the user using the script_filter_cs string property (bool type).
        /// </summary>
        [DataMember]
        public bool apply_script_filter_cs { get; set; }
        /// <summary>
        /// C# script that will filter the message (string type).
        /// </summary>
        [DataMember]
        public string script_filter_cs { get; set; } = "";
        /// <summary>
        /// Indicates if message has to be filtered using the JavaScript filter.
        /// The script is provided by the user using the script_filter_js string property (bool type).
        /// </summary>
        [DataMember]
        public bool apply_script_filter_js { get; set; }
        /// <summary>
        /// JavaScript script that will filter the message (string type).
        /// </summary>
        [DataMember]
        public string script_filter_js { get; set; } = "";

        /// <summary>
        /// Additional list of referenced dlls for the C# script (list of strings).
        /// </summary>
        [DataMember]
        public List<string> script_cs_referenced_assemblies { get; set; }

        /// <summary>
        /// Determines if the conditions in From, To, CC, Subject and Body have to be treated as regular expressions (true) or as simple strings (false) (bool type).
        /// </summary>
        [DataMember]
        public bool evaluate_conditions_as_regexp { get; set; }
        /// <summary>
        /// Indicates if other filters have to be evaluated to check if they are valid or not.
        /// If possible values are those of the enum AdditionalFilterCondition.
        /// </summary>
        [DataMember]
        public AdditionalFilterCondition additional_filters_condition { get; set; }
        /// <summary>
        /// List of ids of the additional filters that have to be evaluated if the condition
        /// indicated in additional_filters_condition property is different from None (int type).
        /// </summary>
        [DataMember]
        public List<int> ids_of_additional_filters { get; set; } = new List<int>();

        /// <summary>
        /// Enumeration of possible conditions to be applied on other filters, apart from this one.
        /// </summary>
        [Serializable]
        public enum AdditionalFilterCondition
        {
            /// <summary>
            /// None turns off the 7th condition entirely, and ids_of_additional_filters is then
            /// ignored.
            /// </summary>
            None,
            Must_pass_any_of_the_following_filters,
            Must_pass_all_of_the_following_filters,
            /// <summary>
            /// "Blocked" means the referenced filter's email_has_passed_the_filter flag is false,
            /// including when that filter is disabled and never ran.
            /// </summary>
            Must_be_blocked_by_any_of_the_following_filters,
            Must_be_blocked_by_all_of_the_following_filters
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Initializes a new instance of this class.
        /// </summary>
        public Filter() : base()
        {
            from = "";
            apply_from = false;

            to = "";
            apply_to = false;

            cc = "";
            apply_cc = false;

            subject = "";
            apply_subject = false;

            body = "";
            apply_body = false;

            script_filter_cs = "";
            script_filter_js = "";
            apply_script_filter_cs = false;
            apply_script_filter_js = false;
            script_cs_referenced_assemblies = new List<string>();
            ids_of_additional_filters = new List<int>();
            // These defaults mean a new filter has no active condition and lets every email
            // through.
            additional_filters_condition = Filter.AdditionalFilterCondition.None;

            has_been_run = false;
            email_has_passed_the_filter = false;
        }

        #endregion

        #region Public fields

        /// <summary>
        /// Indicates if the filter has been run for a given source or not. 
        /// It is reset to false when done processing an email.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public bool has_been_run;
        /// <summary>
        /// Indicates if the filter has allowed the email to be processed or not. 
        /// It is reset to false when done processing an email.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public bool email_has_passed_the_filter;

        #endregion

        /// <summary>
        /// Assembly compiled from the C# script filter. It is reset when done processing a batch of emails.
        /// </summary>
        [IgnoreDataMember]
        [XmlIgnore]
        private Assembly compiled_script;

        #region Internal methods

        /// <summary>
        /// This method ensures that some fields are correctly initialized
        /// once the filter has been deserialized.
        /// </summary>
        /// <remarks>
        /// It should be called each time a deserialization has been done.
        /// The deserialization assigns a null value to string and other types, rather than an empty string or an empty list, which could
        /// cause errors later. This method avoids this.
        /// </remarks>
        protected override void OnDeserialized()
        {
            if (from == null) from = "";
            if (to == null) to = "";
            if (cc == null) cc = "";
            if (subject == null) subject = "";
            if (body == null) body = "";
            // script_filter_js is not restored here, so it can stay null after deserialization.
            if (script_filter_cs == null) script_filter_cs = "";
            // The list properties are restored too, because deserialization skips the constructor
            // and field initializers. The loops over these lists would otherwise throw on null.
            if (script_cs_referenced_assemblies == null) script_cs_referenced_assemblies = new List<string>();
            if (ids_of_additional_filters == null) ids_of_additional_filters = new List<int>();
        }

        /// <summary>
        /// Creates a shallow copy of this filter.
        /// </summary>
        /// <returns>A new Filter object with the same values.</returns>
        public Filter Clone()
        {
            // This is a shallow copy: script_cs_referenced_assemblies, ids_of_additional_filters
            // and the cached compiled_script are shared with the original, so changing a list on
            // one copy changes the other.
            return (Filter)MemberwiseClone();
        }

        /// <summary>
        /// Determines if this filter meets all the criteria for reading a given message from an email account (From, To, Subject, Body, script, etc.),
        /// in which case it sets email_has_passed_the_filter to true, or false in other case (bool type).
        /// </summary>
        public void CheckIfTheEmailBeingProcessedMatchesTheFilter()
        {
            try
            {
                // STEP 1: Obtain the parts of the current message to check if it matches the filter's conditions        
                // IMPORTANT: The conditions have to be applied to HEADER components like From, To, CC and Subject using the plain text
                // version of the message, which is already decoded if it is not a plain text string. 
                // This means that it takes into account special characters. This does not happen if you read
                // these fields from the message directly, because special chars in those fields should be encoded.
                string message_to = "", message_cc = "", message_from = "", message_subject = "", message_body = "";
                // Default values remain if reading the fields throws, because the catch below
                // swallows the error. In that case empty strings are matched: a plain-text
                // condition against "" fails unless the condition itself is empty, and a regex
                // like ".*" still matches.
                DateTime message_date = DateTime.MinValue;
                try
                {
                    message_to = EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields.GetValue(InternalServices.EmailFields.To);
                    message_cc = EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields.GetValue(InternalServices.EmailFields.Cc);
                    message_from = EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields.GetValue(InternalServices.EmailFields.From);
                    message_subject = EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields.GetValue(InternalServices.EmailFields.Subject);
                    message_body = EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields.GetValue(InternalServices.EmailFields.Body);
                    // The parsed date and the success flag are not used by any condition below.
                    var success = DateTime.TryParse(EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields.GetValue(InternalServices.EmailFields.Date), out message_date);
                }
                catch
                {
                }

                // STEP 2: Determine if the message matches all the conditions or not. If at least one condition does not match
                // the filter's condition, the message will not be marked as passed the filter and will not be parsed.
                //
                // NOTE: The From, Cc, To and Subject headers should be read on their native plain text form.
                // This is important for encoded fields, as we just want to read the original form of them, without decoding or encoding chars.

                // If all the filter conditions are empty, report that the message passes the filter
                // NOTE: This way of asking is valid only while we do not include a new condition for the filter
                if (!apply_to && !apply_from &&
                    !apply_subject &&
                    !apply_to && !apply_cc &&
                    !apply_body && !apply_script_filter_cs &&
                    !apply_script_filter_js && additional_filters_condition == AdditionalFilterCondition.None)
                {
                    // This only reports that no condition is active. The method still falls
                    // through and every check defaults to true, so the email passes. apply_to is
                    // listed twice, and apply_cc is included.
                    InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200038, InternalServices.OutputHandler.MessageType.general);
                }

                // 1st CONDITION: test the From
                bool email_has_the_expected_from = true;
                if (apply_from)
                {
                    if (evaluate_conditions_as_regexp)
                    {
                        // Each regex gets a 15-second timeout. A pattern that runs longer throws
                        // RegexMatchTimeoutException, which the outer catch turns into a failed
                        // filter. An invalid pattern throws ArgumentException and is handled the
                        // same way, as is a null pattern.
                        Regex exp = new Regex(from, RegexOptions.IgnoreCase | RegexOptions.Multiline, TimeSpan.FromSeconds(15));
                        if (exp.IsMatch(message_from))
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200039 + from, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_from = true;
                        }
                        else
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200040 + from, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_from = false;
                        }
                    }
                    else
                    {
                        // In plain-text mode the test is a case-insensitive substring search. An
                        // empty condition string always matches, because IndexOf("") returns 0. If
                        // the header value is null here, the call throws and the filter fails
                        // through the outer catch.
                        if (message_from.IndexOf(from, StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200041 + from + Labels.MessageIdType.MSG_ID_P_200002, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_from = false;
                        }
                        else
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200042 + from + Labels.MessageIdType.MSG_ID_P_200002, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_from = true;
                        }
                    }
                }

                // 2nd CONDITION: Test the Tos
                bool email_has_the_expected_to = true;
                if (apply_to)
                {
                    if (evaluate_conditions_as_regexp)
                    {
                        // This uses the same timeout and options as the From test. Multiline makes
                        // ^ and $ match at every line break inside the field text.
                        Regex exp = new Regex(to, RegexOptions.IgnoreCase | RegexOptions.Multiline, TimeSpan.FromSeconds(15));
                        if (exp.IsMatch(message_to))
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200043 + to, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_to = true;
                        }
                        else
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200044 + to, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_to = false;
                        }
                    }
                    else
                    {
                        // The To value holds every recipient as one string, so the substring can
                        // match any of them, or even span two of them.
                        if (message_to.IndexOf(to, StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200045 + to + Labels.MessageIdType.MSG_ID_P_200002, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_to = false;
                        }
                        else
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200046 + to + Labels.MessageIdType.MSG_ID_P_200002, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_to = true;
                        }
                    }
                }

                // 3rd CONDITION: Test the CC's               
                bool email_has_the_expected_cc = true;
                if (apply_cc)
                {
                    if (evaluate_conditions_as_regexp)
                    { 
                        Regex exp = new Regex(cc, RegexOptions.IgnoreCase | RegexOptions.Multiline, TimeSpan.FromSeconds(15));
                        if (exp.IsMatch(message_cc))
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200047 + cc, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_cc = true;
                        }
                        else
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200048 + cc, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_cc = false;
                        }
                    }
                    else
                    {
                        // An email with no CC header gives an empty field. A non-empty CC
                        // condition then fails, but an empty condition passes.
                        if (message_cc.IndexOf(cc, StringComparison.OrdinalIgnoreCase) < 0)
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200049 + cc + Labels.MessageIdType.MSG_ID_P_200002, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_cc = false;
                        }
                        else
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200050 + cc + Labels.MessageIdType.MSG_ID_P_200002, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_cc = true;
                        }
                    }
                }

                // 4th CONDITION: Test the Subject
                bool email_has_the_expected_subject = true;
                if (apply_subject)
                {
                    if (evaluate_conditions_as_regexp)
                    {
                        // Regex mode applies to all five fields at once, because
                        // evaluate_conditions_as_regexp is shared. A literal subject containing
                        // characters such as "(" or "[" must be escaped by the user, or it throws
                        // and the filter fails.
                        Regex exp = new Regex(subject, RegexOptions.IgnoreCase | RegexOptions.Multiline, TimeSpan.FromSeconds(15));
                        if (exp.IsMatch(message_subject))
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200051 + subject, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_subject = true;
                        }
                        else
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200052 + subject, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_subject = false;
                        }
                    }
                    else
                    {
                        if (message_subject.IndexOf(subject, StringComparison.OrdinalIgnoreCase) < 0) 
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200053 + subject + Labels.MessageIdType.MSG_ID_P_200002, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_subject = false;
                        }
                        else
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200054 + subject + Labels.MessageIdType.MSG_ID_P_200002, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_subject = true;
                        }
                    }
                }
                // 5th CONDITION: Test the Body
                bool email_has_the_expected_body = true;
                if (apply_body)
                {
                    if (evaluate_conditions_as_regexp)
                    {
                        // The body pattern runs over the whole body text. Long bodies with
                        // backtracking patterns are the likeliest to hit the 15-second timeout.
                        Regex exp = new Regex(body, RegexOptions.IgnoreCase | RegexOptions.Multiline, TimeSpan.FromSeconds(15));
                        if (exp.IsMatch(message_body))
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200055 + body, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_body = true;
                        }
                        else
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200056 + body, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_body = false;
                        }
                    }
                    else
                    {
                        if (message_body.IndexOf(body, StringComparison.OrdinalIgnoreCase) < 0) 
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200057 + body + Labels.MessageIdType.MSG_ID_P_200002, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_body = false;
                        }
                        else
                        {
                            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200058 + body + Labels.MessageIdType.MSG_ID_P_200002, InternalServices.OutputHandler.MessageType.general);
                            email_has_the_expected_body = true;
                        }
                    }
                }

                // 6th CONDITION: if there is a C# script to filter messages, and its result is false, the message will not be processed
                bool script_says_that_the_message_can_be_processed = true;
                // The JavaScript script flag is never evaluated in this method. Only the C# script
                // takes part in the decision.
                if (apply_script_filter_cs)
                {
                    // Obtain a System.Net.Mail.MailMessage object from the Mailbee.Net.Mime.Message object, as the script uses System.Net.Mail.MailMessage
                    System.Net.Mail.MailMessage msg = EmailParserBackendApi.InternalServices.ItemsStore.ConvertToSystemNetMailMessage(EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.mailbee_email);
                    // Make sure the message contains a plain text version
                    // (it should contain it automatically if it is a plain text message, but if it is an HTML message, it may not contain it)
                    if (msg.AlternateViews.FirstOrDefault(p => p.ContentType.MediaType == "text/plain") == null)
                    {
                        // A plain body is generated from the HTML only when it is empty. That call
                        // changes the MailBee message itself, so later steps reading BodyPlainText
                        // see the generated text.
                        if (EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.mailbee_email.BodyPlainText.Length == 0) EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.mailbee_email.MakePlainBodyFromHtmlBody();
                        // A null encoding is passed on purpose; the cast picks the overload that
                        // takes an Encoding rather than the ContentType one.
                        msg.AlternateViews.Add(AlternateView.CreateAlternateViewFromString(EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.mailbee_email.BodyPlainText, (Encoding)null, "text/plain"));
                    }
                    // If compiling or running the script throws, the outer catch marks the email
                    // as not passed. A script error therefore blocks the email instead of being
                    // ignored.
                    script_says_that_the_message_can_be_processed = RunScript(msg);                    
                }
                // 7th CONDITION: Other filters may be evaluated if the conditions are met
                bool other_filters_conditions_are_met = true;
                if (additional_filters_condition != AdditionalFilterCondition.None)
                {
                    // Obtain the list of filter objects of additional filters to check
                    List<Filter> additional_filters = new List<Filter>();
                    foreach (int id in ids_of_additional_filters)
                    {
                        // Ids that do not resolve to a Filter are skipped without notice. If none
                        // resolve, the "any" conditions yield false and the "all" conditions yield
                        // true.
                        object di = EmailParserBackendApi.InternalServices.ItemsStore.GetItemFromId(id);
                        if (di is Filter) additional_filters.Add(di as Filter);
                    }
                    switch (additional_filters_condition)
                    {
                        case AdditionalFilterCondition.Must_pass_any_of_the_following_filters:
                            // This starts at false so that an empty list fails "pass any". For
                            // example, flags [false, true] give true at the second filter.
                            other_filters_conditions_are_met = false;
                            foreach (Filter additional_filter in additional_filters) if (additional_filter.email_has_passed_the_filter) { other_filters_conditions_are_met = true; break; }
                            break;
                        case AdditionalFilterCondition.Must_pass_all_of_the_following_filters:
                            // "Pass all" holds trivially for an empty list. Flags [true, false]
                            // give false.
                            other_filters_conditions_are_met = true;
                            foreach (Filter additional_filter in additional_filters) if (!additional_filter.email_has_passed_the_filter) { other_filters_conditions_are_met = false; break; }
                            break;
                        case AdditionalFilterCondition.Must_be_blocked_by_any_of_the_following_filters:
                            // "Blocked by any" means at least one referenced filter has its flag
                            // set to false. A disabled filter that was never run counts as
                            // blocking here.
                            other_filters_conditions_are_met = false;
                            foreach (Filter additional_filter in additional_filters) if (!additional_filter.email_has_passed_the_filter) { other_filters_conditions_are_met = true; break; }
                            break;
                        case AdditionalFilterCondition.Must_be_blocked_by_all_of_the_following_filters:
                            // "Blocked by all" needs every flag to be false. An empty list gives
                            // true.
                            other_filters_conditions_are_met = true;
                            foreach (Filter additional_filter in additional_filters) if (additional_filter.email_has_passed_the_filter) { other_filters_conditions_are_met = false; break; }
                            break;
                    }
                    // This is always true inside the enclosing block. It only decides which of the
                    // two messages to log.
                    if (additional_filters_condition != AdditionalFilterCondition.None)
                    {
                        if (other_filters_conditions_are_met) InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200061, InternalServices.OutputHandler.MessageType.general);
                        else InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200060, InternalServices.OutputHandler.MessageType.general);
                    }
                }
                // STEP 3: If all conditions are true, let the parser know that it will have to process this message. To do so,
                // set this filter as a positive one and stop the method. Otherwise, it will be set as false.
                if (email_has_the_expected_to && 
                    email_has_the_expected_from && 
                    email_has_the_expected_cc &&
                    email_has_the_expected_subject &&
                    email_has_the_expected_body &&
                    script_says_that_the_message_can_be_processed && 
                    other_filters_conditions_are_met) 
                {
                    InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200063, InternalServices.OutputHandler.MessageType.general);
                    email_has_passed_the_filter = true;
                    // The early return only skips the else branch; nothing follows the if/else in
                    // the try block.
                    return; 
                }
                else
                {
                    InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200065, InternalServices.OutputHandler.MessageType.general);
                    email_has_passed_the_filter = false;
                }
            }
            catch (Exception e)
            {
                // Any failure in the steps above, such as a regex timeout, a script compile error
                // or a null field, ends with the email blocked and the reason logged as an error.
                InternalServices.OutputHandler.SendMessage(e.Message, InternalServices.OutputHandler.MessageType.error);
                InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200067, InternalServices.OutputHandler.MessageType.general);
                email_has_passed_the_filter = false;
            }
        }

        /// <summary>
        /// This method checks if the string "haystack" contains the string "needle",
        /// using the parameters specified with StringComparison comparison_type.
        /// If its does not, the filter in which it was contained will determine that
        /// the email cannot be processed by the Parser (rule not met).
        /// </summary>
        /// <param name="haystack">String type.</param>
        /// <param name="needle">String type.</param>
        /// <param name="comparison_type">StringComparison type.</param>
        /// <returns>true if haystack contains needle, and false otherwise.</returns>
        private bool string_contains(string haystack, string needle, StringComparison comparison_type)
        {
            // An empty needle always counts as contained. A null haystack or needle throws.
            return haystack.IndexOf(needle, comparison_type) >= 0;
        }

        /// <summary>
        /// Internal helper that allows to run the filter on a MailMessage object.
        /// </summary>
        /// <param name="msg">MailMessage object to be filtered.</param>
        /// <returns>true or false, depending on message being allowed or not to be part of the search results.</returns>
        public bool RunScript(System.Net.Mail.MailMessage msg)
        {
            InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200070, InternalServices.OutputHandler.MessageType.general);
            // The compiled assembly is cached until OnFinishedProcessingABatchOfEmails, so the
            // script is compiled once per batch rather than once per email. A script edited in the
            // middle of a batch takes effect only in the next batch.
            if (compiled_script == null) compiled_script = CompileScript(script_filter_cs);

            bool a_valid_script_cs_was_found = false;
            foreach (Type script in compiled_script.GetExportedTypes())
            {
                // Only classes that derive directly from ScriptBasedEmailFilter qualify, not those
                // that derive from one of its subclasses. The first qualifying class that has a
                // public parameterless constructor decides the result.
                if (script.BaseType == typeof(ScriptingInterface.ScriptBasedEmailFilter))
                {
                    a_valid_script_cs_was_found = true;
                    // A qualifying class without a public parameterless constructor is passed
                    // over. The loop then goes on to the next type, yet
                    // a_valid_script_cs_was_found is already true.
                    ConstructorInfo c = script.GetConstructor(Type.EmptyTypes);                    
                    if (c != null && c.IsPublic)
                    {
                        ScriptBasedEmailFilter scriptobj = c.Invoke(null) as ScriptingInterface.ScriptBasedEmailFilter;
                        if (scriptobj != null)
                        {
                            bool filter_has_returned_true_or_false = scriptobj.FilterEmail(msg);
                            if (filter_has_returned_true_or_false)
                            {
                                InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200073, InternalServices.OutputHandler.MessageType.general);
                                return filter_has_returned_true_or_false;
                            }
                            else
                            {
                                InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200074, InternalServices.OutputHandler.MessageType.general);
                                return filter_has_returned_true_or_false;
                            }
                        }
                    }
                }
            }
            // Both outcomes return true. A script with no usable class logs an error but lets the
            // email pass, and so does a class that could not be constructed.
            if (!a_valid_script_cs_was_found) InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200092, InternalServices.OutputHandler.MessageType.error);
            else return true;
            return true;
        }

        /// <summary>
        /// Compiles the script cs_script provided by the user.
        /// </summary>
        /// <param name="cs_script">Script in C#.</param>
        /// <returns>An Assembly object which providers the ability to find the ScriptBasedEmailFilter instance.</returns>
        private Assembly CompileScript(string cs_script)
        {
            CSharpCodeProvider provider = new CSharpCodeProvider();
            CompilerParameters compiler_params = new CompilerParameters();
            compiler_params.GenerateExecutable = false;
            // The assembly is built in memory and loaded into the current AppDomain. Loaded
            // assemblies are not unloaded when the cache is cleared, so every recompile adds one
            // more assembly.
            compiler_params.GenerateInMemory = true;
            // The script is compiled against this assembly, so it can reference
            // ScriptBasedEmailFilter, System.dll (where System.Net.Mail lives) and the
            // assemblies the user listed in script_cs_referenced_assemblies.
            compiler_params.ReferencedAssemblies.Add(Assembly.GetExecutingAssembly().Location);
            compiler_params.ReferencedAssemblies.Add("System.dll");
            foreach (string referenced_assembly in script_cs_referenced_assemblies)
                compiler_params.ReferencedAssemblies.Add(referenced_assembly);

            CompilerResults results = provider.CompileAssemblyFromSource(compiler_params, cs_script);

            if (results.Errors.HasErrors)
            {
                string error_message = Labels.MessageIdType.MSG_ID_P_200104 + Environment.NewLine;
                foreach (CompilerError error in results.Errors)
                {
                    error_message =
                        error_message + Labels.MessageIdType.MSG_ID_P_200106 + error.Line.ToString() +
                        Labels.MessageIdType.MSG_ID_P_200105 + error.ErrorText + Environment.NewLine;
                }
                // Each compiler error is listed with its line number in the thrown message. The
                // exception reaches CheckIfTheEmailBeingProcessedMatchesTheFilter, which logs it
                // and blocks the email.
                throw new Exception(error_message);
            }
            return results.CompiledAssembly;
        }


        public override void OnFinishedProcessingABatchOfEmails()
        {
            // Clearing the cache forces the next batch to recompile script_filter_cs.
            compiled_script = null;
        }

        public override void OnFinishedProcessingAnEmail()
        {
            // Both per-email flags are cleared so the next email starts with every filter unrun
            // and not passed. Without this, has_been_run would skip every later evaluation.
            has_been_run = false;
            email_has_passed_the_filter = false;
        }

        /// <summary>
        /// Obtains a list of other items related to this item that are executed
        /// or evaluated before this one (ascending in the hierarchy).
        /// </summary>
        /// <returns></returns>
        public override List<Item> GetDirectAscendants()
        {
            // Only filters on the same email source count as ascendants, so an id in
            // ids_of_additional_filters that points at a filter on another source is left out
            // here, even though Run() still evaluates it.
            return EmailParserBackendApi.InternalServices.ItemsStore.filters
                .Where(p => p.filters_email_from_the_email_source_id == filters_email_from_the_email_source_id)
                .Where(p => ids_of_additional_filters.Exists(n => n == p.id))
                .Cast<Item>()
                .ToList<Item>();
        }

        /// <summary>
        /// Obtains a list of other items related to this item that are executed
        /// or evaluated after this one (descending in the hierarchy).
        /// </summary>
        /// <returns></returns>
        public override List<Item> GetDirectDescendants()
        {
            // Filters reading from the same email source as this one
            List<Filter> filters_pointing_at_this_one = EmailParserBackendApi.InternalServices.ItemsStore.filters.Where(p => p.filters_email_from_the_email_source_id == filters_email_from_the_email_source_id).ToList<Filter>();
            // Descendants are found by asking each parser, action and same-source filter for its
            // ascendants. Each query runs a full scan, so cost grows with the square of the item
            // count.
            return EmailParserBackendApi.InternalServices.ItemsStore.parsers.Cast<Item>()
                .Concat(EmailParserBackendApi.InternalServices.ItemsStore.actions)
                .Concat(filters_pointing_at_this_one)
                .Where(p => p.GetDirectAscendants().Exists(n => n.id == id)) // Get those items executed after this one, not vice versa
                .ToList<Item>();
        }

        public override void Dispose()
        {
        }

        /// <summary>
        /// Overrides the virtual ToString method from the Object class to return the name of the item in string form.
        /// </summary>
        /// <returns>Name of the item in string form.</returns>
        public override string ToString()
        {
            return this.name;
        }

        /// <summary>
        /// Runs all the checks needed to determine if the e-mail being processed passes the filter.
        /// </summary>
        /// <remarks>
        /// This method sets the variable email_has_passed_the_filter to true if the filter is passed, or to false if not.
        /// </remarks>
        public void Run()
        {
            // has_been_run guards against evaluating the same filter twice per email, which
            // matters because other filters call Run() on this one through
            // ids_of_additional_filters. It also stops endless recursion when two filters list
            // each other as additional filters: the second call sees has_been_run already true and
            // returns.
            if (has_been_run == true) return;
            // The flag is set before any work so that a cycle of additional filters ends here. It
            // is cleared again only in OnFinishedProcessingAnEmail.
            has_been_run = true;

            // Only an authorization failure can stop the run before the source check; once
            // has_been_run is set, a second call in the same email returns early even when this
            // one threw.
            ThrowExceptionIfThisItemIsNotAuthorizedToRun();
            
            object source_of_this_filter = EmailParserBackendApi.InternalServices.ItemsStore.GetItemFromId(filters_email_from_the_email_source_id);
            // Only the direct base type is compared, so a source class that derives from Source
            // through an intermediate class is treated as not a source. In that case the filter
            // returns with email_has_passed_the_filter left as it was (false after a reset). If
            // the id is unknown and GetItemFromId returns null, GetType() throws out of Run().
            if (source_of_this_filter.GetType().BaseType != typeof(Source))
            {
                return;
            }
            else
            {
                // Interrupt execution if there is no email being processed!
                if (EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed == null)
                {
                    // With no email there are no fields to test, so the value is set only to leave
                    // the filter in a defined state.
                    email_has_passed_the_filter = true; // Not important what it is as it is not evaluated
                    return;
                }
                else
                {
                    // Before making any determination about the current filter, the additional filter conditions should be evaluated, if any
                    if (additional_filters_condition != AdditionalFilterCondition.None)
                    {
                        // Referenced filters must be run before this one, because the 7th
                        // condition reads their email_has_passed_the_filter flags. A disabled
                        // referenced filter is never run, so its flag stays false and it counts as
                        // blocking.
                        foreach (int id in ids_of_additional_filters)
                        {
                            object di = EmailParserBackendApi.InternalServices.ItemsStore.GetItemFromId(id);
                            if (di is Filter)
                            {
                                Filter filter_to_check = di as Filter;
                                if (filter_to_check != null)
                                {
                                    // A referenced filter that has already been run this email is
                                    // not run again. Its flag from that earlier run is used as it
                                    // stands.
                                    if (filter_to_check.enabled && !filter_to_check.has_been_run)
                                    {
                                        filter_to_check.Run();
                                    }
                                }
                            }
                        }
                    }

                    // Start by sending an empty line to the output
                    InternalServices.OutputHandler.SendMessage("", InternalServices.OutputHandler.MessageType.general);
                    InternalServices.OutputHandler.SendMessage(Labels.MessageIdType.MSG_ID_P_200109, InternalServices.OutputHandler.MessageType.title, null, null, null, id, GetItemName());

                    // Indicate that item is to be run
                    InternalServices.OutputHandler.SendEvent(new Event() { ep_item_id = id, event_type = EventType.item_is_running });

                    // This runs only after the referenced filters above, so the ordering must
                    // stay: moving the call earlier would read stale flags from the previous
                    // reset.
                    CheckIfTheEmailBeingProcessedMatchesTheFilter();
                }
            }
        }        
        #endregion        
    }
}
