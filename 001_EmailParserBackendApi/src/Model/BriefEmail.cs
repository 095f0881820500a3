/*
 * A flat record of one email's uid, subject, sender, recipient, sent time, processed flag, label
 * text and color, and source id.
 */
using System;
using System.Linq;
using Newtonsoft.Json;

namespace EmailParserBackendApi.Model
{
    using LabelColor = Email.LabelColor;

    [Serializable]
    public class BriefEmail
    {
        public string uid;
        public string subject;
        public string from;
        public string to;
        public DateTime sent_date_time;
        public bool is_processed;
        public string label_text;
        public LabelColor label_color;
        public int email_source_id;
    }
}
