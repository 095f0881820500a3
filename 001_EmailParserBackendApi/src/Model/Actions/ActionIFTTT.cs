/*
 * Sends the selected field values of the email being processed to an IFTTT-style webhook as one or
 * more JSON POST requests. OnDeserializedSpecific turns missing settings into empty values.
 * RunSpecific checks the settings, then reads values from EmailProcessor.email_being_processed and
 * builds one dictionary per post, keyed value1 to value3. It sends the posts in order through a
 * single HttpClient, and a non-success status stops the run. Every post is echoed to
 * OutputHandler, and the webhook key is masked in the logged URL.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.Web;

using Newtonsoft.Json; // Newtonsoft.Json
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;

using EmailParserBackendApi.InternalServices;

namespace EmailParserBackendApi.Model.Actions
{
    [Serializable()]
    [DataContract]
    public class ActionIFTTT : Action
    {
        public ActionIFTTT()
        {
            
        }

        [DataMember]
        public string ifttt_webhook_key { get; set; }

        [DataMember]
        public string ifttt_event_name { get; set; }

        [DataMember]
        public List<string> fields_to_send { get; set; }

        /// <summary>
        /// Replaces nulls with empty values, so RunSpecific can read every setting without null
        /// checks of its own.
        /// </summary>
        protected override void OnDeserializedSpecific()
        {
            if (this.ifttt_webhook_key == null)
            {
                this.ifttt_webhook_key = "";
            }

            if (this.ifttt_event_name == null)
            {
                this.ifttt_event_name = "";
            }

            if (this.fields_to_send == null)
            {
                this.fields_to_send = new List<string>();
            }
        }

        protected override void RunSpecific()
        {
            // The key and event name must be non-blank, and one to three field names are required,
            // matching the value1 to value3 keys built below.
            if (string.IsNullOrWhiteSpace(this.ifttt_webhook_key)) throw new Exception("The IFTTT webhook key must be specified.");
            if (string.IsNullOrWhiteSpace(this.ifttt_event_name)) throw new Exception("The IFTTT event name should not be left blank.");
            if (this.fields_to_send != null)
            {
                if (this.fields_to_send.Count == 0) throw new Exception("The are no fields specified to send to IFTTT.");
            }
            if (this.fields_to_send != null)
            {
                if (this.fields_to_send.Count > 3) throw new Exception("Sorry! Internal limitation, currently the maximum amount of fields available to send to IFTTT is 3.");
            }

            List<Dictionary<string, string>> posts_to_send = new List<Dictionary<string, string>>();

            // The number of posts is the largest value count among the selected fields. For
            // example, fields with 1, 3 and 2 values produce three posts, and if no field has any
            // value nothing is sent.
            int num_of_posts = 0;
            int field_values_count;

            foreach (string field_name in this.fields_to_send)
            {
                field_values_count = EmailProcessor.email_being_processed.fields.GetAvailableNumberOfValues(field_name);
                if (field_values_count > num_of_posts) num_of_posts = field_values_count;
            }

            for (int curr_iter = 0; curr_iter < num_of_posts; ++curr_iter)
            {
                Dictionary<string, string> post_to_send = new Dictionary<string, string>();

                int token_num = 1;

                foreach (string field_name in this.fields_to_send)
                {
                    // Keys depend on position, not on field names: the first listed field becomes
                    // value1, the second value2 and the third value3.
                    string json_key_name = "value" + (token_num++);

                    List<string> field_values = EmailProcessor.email_being_processed.fields.GetValues(field_name);

                    // A field with fewer values than the current post index repeats its last
                    // value, and a field with no values sends an empty string. For example, values
                    // [a, b] give a, b, b across three posts.
                    if ((curr_iter + 1) > field_values.Count)
                    {
                        if (field_values.Count > 0)
                        {
                            post_to_send.Add(json_key_name, field_values[field_values.Count - 1]);
                        }
                        else
                        {
                            post_to_send.Add(json_key_name, "");
                        }

                        continue;
                    }

                    post_to_send.Add(json_key_name, field_values[curr_iter]);
                }

                posts_to_send.Add(post_to_send);
            }

            // The service address is an app setting, so that it can point at another server.
            string ifttt_base_uri = System.Configuration.ConfigurationManager.AppSettings["IftttBaseUri"] ?? "https://maker.ifttt.com/";
            // A trailing slash is added so that concatenating "trigger/" always yields a valid
            // path, whether or not the setting ends with one.
            if (!ifttt_base_uri.EndsWith("/")) ifttt_base_uri += "/";
            // Only the event name is URL-encoded; the key is appended as it stands.
            string iftttWebHookURL = ifttt_base_uri + "trigger/" + HttpUtility.UrlEncode(this.ifttt_event_name) + "/with/key/" + this.ifttt_webhook_key;
            // This is the same URL with the key replaced by asterisks, and it is used only for
            // logging, so the key never reaches the output.
            string iftttWebHookURLForLog = ifttt_base_uri + "trigger/" + HttpUtility.UrlEncode(this.ifttt_event_name) + "/with/key/" + "********";

            // ServicePointManager.SecurityProtocol is process-wide, so this setting affects every
            // later HTTPS connection in the process, not only this client.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            using (var http_client = new HttpClient())
            {
                http_client.DefaultRequestHeaders.Accept.Add(new MediaTypeWithQualityHeaderValue("application/json"));
                foreach (var post in posts_to_send)
                {
                    OutputHandler.SendMessage("Using IFTTT webhook: " + iftttWebHookURLForLog, OutputHandler.MessageType.general, null, null, null, -1);
                    OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, this.CreateFieldValueListFromDictionaryList(post), null, EmailProcessor.email_being_processed, -1);
                    OutputHandler.SendMessage("HTTP POST:", OutputHandler.MessageType.general, null, null, null, -1, "", true);
                    using (var request = new HttpRequestMessage(HttpMethod.Post, new Uri(iftttWebHookURL)))
                    {
                        string serialized_object = JsonConvert.SerializeObject(post);

                        OutputHandler.SendMessage(serialized_object, OutputHandler.MessageType.debug, null, null, null, -1);

                        request.Content = new StringContent(serialized_object, Encoding.UTF8, "application/json");

                        // .Result blocks until the response arrives. A non-success status throws,
                        // so posts after it are not sent, while posts before it have already been
                        // delivered.
                        using (var response = http_client.SendAsync(request).Result)
                        {
                            if (!response.IsSuccessStatusCode)
                            {
                                throw new Exception("The webhook service responded with an error, HTTP Status = " + response.StatusCode);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Turns one post's dictionary into a FieldValueList so OutputHandler can show it as a
        /// field table.
        /// </summary>
        private FieldValueList CreateFieldValueListFromDictionaryList(Dictionary<string, string> d)
        {
            FieldValueList ret_val = new FieldValueList();
            foreach (KeyValuePair<string, string> entry in d)
            {
                ret_val.AddValue(entry.Key, entry.Value);
            }
            return ret_val;
        }

        /// <summary>
        /// This action adds no fields to the email, so the list is empty.
        /// </summary>
        public override List<string> ActionGetAddedFields()
        {
            return new List<string>();
        }
        public override void OnFinishedProcessingABatchOfEmailsSpecific()
        {

        }
        public override void OnFinishedProcessingAnEmailSpecific()
        {

        }
        protected override void DisposeSpecific()
        {

        }
    }
}
