using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model.Sources;
using HtmlAgilityPack;
using MailBee.Mime;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using System.Text.RegularExpressions;
using System.Xml.Serialization;

namespace EmailParserBackendApi.Model
{
    /// <summary>
    /// The data contract serializes only label_color, fields and label_text; the MailBee message
    /// and the source id are left out.
    /// </summary>
    [Serializable]
    [DataContract]
    public class Email : IDisposable
    {
        /// <summary>
        /// Name of the field that holds the email's uid in its source.
        /// </summary>
        public const string UID_FIELD = "#uid";

        /// <summary>
        /// The email's standard fields: the constructor writes each of them, RemoveNonStandardFields
        /// keeps them and Source.ReturnedFields offers them, in this order.
        /// </summary>
        public static readonly List<string> STANDARD_FIELD_NAMES = new List<string>
        {
            "Today_UTC", "YesterDay_UTC", "Today_Local", "YesterDay_Local", "EmailDateTime_UTC", "EmailDateTime_Local", "EmailDateTimeUnixEpoch_123",
            "#subject", "SenderEmailAddress", "ReceiverEmailAddress", "SenderName", "ReceiverName",
            "#from", "#to", "#cc", "#bcc", "#body_text", "#body_html", "#sent_date_time", "#raw_header", "#attached_file", UID_FIELD, "#parent_directory"
        };

        /// <summary>
        /// Starts at -1 and is changed only by the constructor that takes a source.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        public int associated_email_source_id { get; set; } = -1;

        [DataMember]
        public LabelColor label_color = LabelColor.Default;
        [DataMember]
        public FieldValueList fields = new FieldValueList();
        [DataMember]
        public string label_text = "";

        public enum LabelColor { Default, Green, Yellow, Blue, Red, Orange, Black };

        public Email()
        {
            fields = new FieldValueList();
            associated_email_source_id = -1;
        }

        /// <summary>
        /// Builds the standard # fields from a downloaded message. Each body is filled from the
        /// other first, so both are empty only if both arrive empty. The plain text is HTML-encoded
        /// before line breaks become &lt;br&gt;, so those tags are not escaped: "a&lt;b\r\n" gives
        /// "a&amp;lt;b&lt;br&gt;".
        /// </summary>
        public Email(MailMessage downloaded_message, string uid, EmailParserBackendApi.Model.Sources.Source es)
        {
            fields = new FieldValueList();
            associated_email_source_id = es.id;

            /* Make plain body from html body if plain body is empty */
            if (downloaded_message.BodyPlainText.Length == 0)
            {
                downloaded_message.MakePlainBodyFromHtmlBody();
            }

            /* Make html body from plain body if html body is empty */
           if(downloaded_message.BodyHtmlText.Length==0)
                downloaded_message.BodyHtmlText = WebUtility.HtmlEncode(downloaded_message.BodyPlainText).Replace("\n","<br>").Replace("\r", "");


            /* Set fields */
            fields.SetValue("#uid", uid);
            fields.SetValue("#from", downloaded_message.From.AsString);

            var to_recipient_list = new List<string>();
            foreach (EmailAddress to_recipient in downloaded_message.To)
            {
                to_recipient_list.Add(to_recipient.AsString);
            }
            fields.SetValues("#to", to_recipient_list);

            // Without Cc, #cc is still set, to an empty string.
            if (downloaded_message.Cc.Count > 0)
            {
                var cc_recipient_list = new List<string>();
                foreach (EmailAddress cc_recipient in downloaded_message.Cc)
                {
                    cc_recipient_list.Add(cc_recipient.AsString);
                }
                fields.SetValues("#cc", cc_recipient_list);
            }
            else
            {
                fields.SetValue("#cc", "");
            }

            // Without Bcc, #bcc is still set, to an empty string.
            if (downloaded_message.Bcc.Count > 0)
            {
                var bcc_recipient_list = new List<string>();
                foreach (EmailAddress bcc_recipient in downloaded_message.Bcc)
                {
                    bcc_recipient_list.Add(bcc_recipient.AsString);
                }
                fields.SetValues("#bcc", bcc_recipient_list);
            }
            else
            {
                fields.SetValue("#bcc", "");
            }

            fields.SetValue("#subject", downloaded_message.Subject);
            fields.SetValue("#body_text", downloaded_message.BodyPlainText);
            fields.SetValue("#body_html", downloaded_message.BodyHtmlText);
            // The 24-hour clock: Filter reads this field back with DateTime.TryParse.
            fields.SetValue("#sent_date_time", downloaded_message.Date.ToString("yyyy-MM-dd HH:mm:ss"));
            fields.SetValue("#raw_header", downloaded_message.RawHeader);
            // A folder source's uid is the path of the email's file.
            if (es is SourceFileSystemFolder)
                fields.SetValue("#parent_directory", System.IO.Path.GetDirectoryName(uid));
            fields.SetValue("Today_UTC", DateTime.UtcNow.ToString("yyyy-MM-dd"));
            fields.SetValue("YesterDay_UTC", DateTime.UtcNow.AddDays(-1).ToString("yyyy-MM-dd"));
            fields.SetValue("Today_Local", DateTime.Now.ToString("yyyy-MM-dd"));
            fields.SetValue("YesterDay_Local", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            fields.SetValue("EmailDateTime_UTC", downloaded_message.Date.ToUniversalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            fields.SetValue("EmailDateTime_Local", downloaded_message.Date.ToLocalTime().ToString("yyyy-MM-dd HH:mm:ss"));
            fields.SetValue("EmailDateTimeUnixEpoch_123", new DateTimeOffset(downloaded_message.Date.ToUniversalTime()).ToUnixTimeSeconds().ToString());
            fields.SetValue("SenderEmailAddress", downloaded_message.From.Email);
            fields.SetValue("SenderName", downloaded_message.From.DisplayName);
            fields.SetValues("ReceiverEmailAddress", downloaded_message.To.Cast<EmailAddress>().Select(to_recipient => to_recipient.Email).ToList());
            fields.SetValues("ReceiverName", downloaded_message.To.Cast<EmailAddress>().Select(to_recipient => to_recipient.DisplayName).ToList());
            // A failure while reading attachment names is swallowed; names added before the
            // failure stay.
            try
            {
                foreach (Attachment attachment in downloaded_message.Attachments)
                {
                    // AddValue makes each attachment name one more value of #attached_file.
                    fields.AddValue("#attached_file", attachment.Filename);
                }
            }
            catch { }

            // Kept for later use; it is not serialized and is released by Dispose.
            mailbee_email = downloaded_message;
        }

        [XmlIgnore]
        [IgnoreDataMember]
        public MailMessage mailbee_email { get; set; }

        /// <summary>
        /// Returns the bare address when the display name is blank or equals the address; otherwise
        /// returns "N" &lt;A&gt; for name N and address A.
        /// </summary>
        string ConvertToString(Microsoft.Graph.Recipient recipient)
        {
            if (string.IsNullOrWhiteSpace(recipient.EmailAddress.Name) || recipient.EmailAddress.Name.Equals(recipient.EmailAddress.Address))
                return recipient.EmailAddress.Address;
           return "\"" + recipient.EmailAddress.Name + "\"" + " <" + recipient.EmailAddress.Address + ">";
        }

        /// <summary>
        /// Keeps only the standard fields and those whose names are $ followed by at least one
        /// character: "$total" and "#subject" stay, while a lone "$" is removed.
        /// </summary>
        public void RemoveNonStandardFields()
        {
            /* Delete any field, which is not a dollar-sign field (e.g. all those fields which start with an $), or some other special fields which are internal and should not be deleted */
            /* If you need to replace any of those fields for test purposes in text editor with real values, do it AFTER you finished testing the parsing part */
            System.Text.RegularExpressions.Regex regex = new System.Text.RegularExpressions.Regex(@"^\$.+", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
            // ToList copies the names first, so removing fields does not change the sequence being
            // enumerated.
            foreach (var field_name in fields.GetFieldNames().Where((s) => { return (!regex.IsMatch(s) && !STANDARD_FIELD_NAMES.Contains(s)); }).ToList())
                fields.RemoveField(field_name);

        }


        /// <summary>
        /// Makes the email's fields what a script holds in field_set: a field whose values differ
        /// takes field_set's values, and a field that field_set no longer has is removed.
        /// </summary>
        public void CompareAndUpdateFieldsOnEmail(NameValueCollection field_set)
        {
            foreach (string field_name in fields.GetFieldNames())
                if (field_set.GetValues(field_name) == null)
                    fields.RemoveField(field_name);
            foreach (string field_name in field_set.AllKeys)
            {
                if (field_name == null) continue;
                List<string> new_values = (field_set.GetValues(field_name) ?? new string[0]).ToList();
                if (!fields.ContainsFieldName(field_name) || !fields.GetValues(field_name).SequenceEqual(new_values))
                    fields.SetValues(field_name, new_values);
            }
        }

        /// <summary>
        /// Strips angle brackets, double quotes, parentheses and every space, so "(x y)" becomes
        /// "xy".
        /// </summary>
        private string CleanEmailAddress(string v)
        {
            return v.Replace("<", "").Replace(">", "").Replace("\"", "").Replace("(", "").Replace(")", "").Replace("\"", "").Replace(" ", "").Replace(">", "");
        }
        /// <summary>
        /// Any error while disposing is ignored, including the one a null mailbee_email would
        /// raise.
        /// </summary>
        public void Dispose()
        {
            try
            {
                mailbee_email.Dispose();
            }
            catch { }
        }
    }

}
