/*
 * Sends one HTTP request built from the action's settings and stores the outcome as fields of the
 * email being processed. RunSpecific fills placeholders from
 * EmailProcessor.email_being_processed.fields into the URL (URL-encoded), the header values, the
 * raw body and the form values. It then sets the chosen authorization header and body, sends the
 * request synchronously and reads the status and body as text. The results replace earlier
 * http_response_* fields, so later actions on the same email see only this request's values. They
 * are also shown as a table, with the Authorization value masked in the logged headers.
 */
using EmailParserBackendApi.InternalServices;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Web;
using OfficeOpenXml.Utils;
using System.Runtime.Serialization;

namespace EmailParserBackendApi.Model.Actions
{
    [DataContract]
    [Serializable]
    public class ActionHttpRequest : Action
    {

        /// <summary>
        /// Extra request headers; values get placeholder replacement and names do not. A
        /// Content-Type entry is also applied to the body when body_type is Raw.
        /// </summary>
        [DataMember]
        public List<NameValueTuple> headers { get; set; } = new List<NameValueTuple>();

        /// <summary>
        /// Name/value pairs sent as the body for FormData and XWWWFormUrlEncoded; unused for Raw
        /// and None.
        /// </summary>
        [DataMember]
        public List<NameValueTuple> body_form { get; set; } = new List<NameValueTuple>();

        public ActionHttpRequest() : base()
        {
         
        }

        [DataMember]
        public HttpVerb verb { get; set; }

        /// <summary>
        /// Each member's name is sent unchanged as the HTTP method, e.g. PROPFIND is sent as the
        /// method PROPFIND.
        /// </summary>
        public enum HttpVerb
        {
            GET,
            POST,
            PUT,
            PATCH,
            DELETE,
            COPY,
            HEAD,
            OPTIONS,
            LINK,
            UNLINK,
            PURGE,
            LOCK,
            UNLOCK,
            PROPFIND,
            VIEW
        }

        [DataMember]
        public string url { get; set; }

        [DataMember]
        public AuthorizationType authorization_type { get; set; }

        /// <summary>
        /// Only BasicAuth, BearerToken and OAuth2 set an Authorization header in RunSpecific;
        /// NoAuth and OAuth1 add none.
        /// </summary>
        public enum AuthorizationType
        {
            NoAuth,
            BasicAuth,
            BearerToken,
            OAuth1,
            OAuth2
        }

        [DataMember]
        public string basic_auth_user { get; set; }

        [DataMember]
        public string basic_auth_password { get; set; }

        [DataMember]
        public string bearer_token_auth_token { get; set; }

        [DataMember]
        public string OAuth2_access_token { get; set; }

        /// <summary>
        /// Sent after placeholder replacement only when body_type is Raw, though it is always
        /// recorded in http_response_request_body.
        /// </summary>
        [DataMember]
        public string body { get; set; }

        [DataMember]
        public BodyType body_type { get; set; }

        /// <summary>
        /// None, and any value without its own case, leaves the request without content.
        /// </summary>
        public enum BodyType
        {
            Raw,
            FormData,
            XWWWFormUrlEncoded,
            None
        }

        /// <summary>
        /// DataContract deserialization skips the constructor and the property initializers, so
        /// absent members arrive as null; empty defaults are restored here.
        /// </summary>
        protected override void OnDeserializedSpecific()
        {
            if (body == null) { body = ""; }
            if (OAuth2_access_token == null) { OAuth2_access_token = ""; }
            if (bearer_token_auth_token == null) { bearer_token_auth_token = ""; }
            if (basic_auth_user == null) { basic_auth_user = ""; }
            if (basic_auth_password == null) { basic_auth_password = ""; }
            if (url == null) { url = ""; }
            if (headers == null) { headers = new List<NameValueTuple>(); }
            if (body_form == null) { body_form = new List<NameValueTuple>(); }
        }

        protected override void RunSpecific()
        {
            //url
            string url_replaced = ReplacePlaceHoldersWithFieldValues(url, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.Url);
            // Encoded "=" sequences (%3D) become %253D, the encoding of "%3D" itself, so one
            // decoding step yields %3D rather than "=".
            url_replaced = url_replaced.Replace("%3D", "%253D");//needed for url= type urls https://todoist.com/oauth/access_token?client_id=S&client_secret=A&code=E&redirect_uri=https%3A%2F%2Ftodoist.com%2Fapp

            // Trailing "=" characters are stripped, e.g. "a?x=" becomes "a?x". An empty result
            // stops the action before any request is made.
            url_replaced = url_replaced.TrimEnd('=');
            if (url_replaced.Length == 0) { throw new Exception("URL is empty."); }

            //for body
            if (body == null) { body = ""; }
            // Body placeholders are inserted without encoding, so field text containing JSON or
            // XML special characters goes into the body unchanged.
            string body_replaced = ReplacePlaceHoldersWithFieldValues(body, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);


            //Prepare response field
            string response_string = "";
            string response_status = "";
            string request_headers_string = "";

            //start (or continue) session.
            System.Net.ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls | SecurityProtocolType.Tls11 | SecurityProtocolType.Tls12;
            // The TLS choice above is process-wide through ServicePointManager; a new HttpClient
            // is created and disposed for each run.
            using (HttpClient client = new HttpClient())
            {
                // new Uri throws for a relative or malformed URL before anything is sent.
                using (HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(verb.ToString()), new Uri(url_replaced)))
                {
                    OutputHandler.SendMessage("Accessing Url: " + url_replaced, OutputHandler.MessageType.general);

                    //Add headers to request
                    foreach (NameValueTuple name_value_i in headers)
                    {
                        // TryAddWithoutValidation returns false for names that belong on content,
                        // such as Content-Type. The result is ignored, and the Raw body case
                        // applies Content-Type separately.
                        bool add_success = request.Headers.TryAddWithoutValidation(name_value_i.name, ReplacePlaceHoldersWithFieldValues(name_value_i.value, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None));
                    }

                    //add authorization
                    switch (authorization_type)
                    {
                        case AuthorizationType.BasicAuth:
                            {
                                // Credentials are joined as user:password and Base64-encoded from
                                // ASCII, e.g. "a" and "b" give "YTpi". Authorization values get no
                                // placeholder replacement, and setting Authorization replaces any
                                // Authorization entry taken from headers.
                                request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.ASCII.GetBytes(basic_auth_user + ":" + basic_auth_password)));
                                break;
                            }
                        case AuthorizationType.BearerToken:
                            {
                                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", bearer_token_auth_token);
                                break;
                            }
                        case AuthorizationType.OAuth2:
                            {
                                request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", OAuth2_access_token);
                                break;
                            }
                    }

                    //fetch all request headers as for debug
                    request_headers_string = request.Headers.ToString();
                    // Every occurrence of the Authorization parameter is replaced by *** in the
                    // logged copy. Headers were captured before content was attached, so content
                    // headers do not appear in it.
                    if (request.Headers.Authorization != null && !string.IsNullOrEmpty(request.Headers.Authorization.Parameter))
                    {
                        request_headers_string = request_headers_string.Replace(request.Headers.Authorization.Parameter, "***");
                    }

                    //Add the body to the request
                    switch (body_type)
                    {
                        case BodyType.Raw:
                            {
                                // StringContent defaults to text/plain in UTF-8. A Content-Type
                                // entry in headers overrides it, taken without placeholder
                                // replacement; if several exist the last one wins, and Parse
                                // throws on an invalid media type.
                                request.Content = new StringContent(body_replaced);
                                foreach (NameValueTuple name_value_i in headers)
                                {
                                    if (name_value_i.name.Equals("Content-Type", StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(name_value_i.value);
                                    }
                                }
                                break;
                            }
                        case BodyType.XWWWFormUrlEncoded:
                            {
                                var formData2 = new List<KeyValuePair<string, string>>();
                                foreach (NameValueTuple name_value_i in body_form)
                                {
                                    formData2.Add(new KeyValuePair<string, string>(name_value_i.name, ReplacePlaceHoldersWithFieldValues(name_value_i.value, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None)));
                                }
                                // Values are placeholder-filled and names are used as written;
                                // FormUrlEncodedContent does the encoding.
                                request.Content = new FormUrlEncodedContent(formData2);
                                break;
                            }
                        case BodyType.FormData:
                            {
                                request.Content = new MultipartFormDataContent();
                                // Each pair becomes a text part named by its name.
                                foreach (NameValueTuple name_value_i in body_form)
                                {
                                    (request.Content as MultipartFormDataContent).Add(new StringContent(ReplacePlaceHoldersWithFieldValues(name_value_i.value, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None)), name_value_i.name);
                                }
                                // The content keeps its multipart/form-data type with the boundary its parts are cut by.
                                break;
                            }
                        case BodyType.None:
                        default:
                            {
                                break;
                            }
                    }

                    //run and get response
                    using (HttpResponseMessage response = client.SendAsync(request).Result)
                    {
                        // Result blocks on the async calls, and a transport failure surfaces as an
                        // AggregateException. Non-success statuses do not throw: 404 gives "404
                        // NotFound" and the error body is still read.
                        response_status = ((int)response.StatusCode).ToString() + " " + response.StatusCode.ToString();
                        response_string = response.Content.ReadAsStringAsync().Result;
                    }
                }
            }

            //Add response properties to fields
            if (EmailProcessor.email_being_processed.fields.ContainsFieldName("http_response_url")) { EmailProcessor.email_being_processed.fields.RemoveField("http_response_url"); }
            if (EmailProcessor.email_being_processed.fields.ContainsFieldName("http_response_request_headers")) { EmailProcessor.email_being_processed.fields.RemoveField("http_response_request_headers"); }
            if (EmailProcessor.email_being_processed.fields.ContainsFieldName("http_response_request_body")) { EmailProcessor.email_being_processed.fields.RemoveField("http_response_request_body"); }
            if (EmailProcessor.email_being_processed.fields.ContainsFieldName("http_response_status")) { EmailProcessor.email_being_processed.fields.RemoveField("http_response_status"); }
            if (EmailProcessor.email_being_processed.fields.ContainsFieldName("http_response_body")) { EmailProcessor.email_being_processed.fields.RemoveField("http_response_body"); }

            // Because the fields were removed above, AddValue leaves each with only this request's
            // value, even when several HTTP actions run on one email.
            EmailProcessor.email_being_processed.fields.AddValue("http_response_url", url_replaced);
            EmailProcessor.email_being_processed.fields.AddValue("http_response_request_headers", request_headers_string);
            EmailProcessor.email_being_processed.fields.AddValue("http_response_request_body", body_replaced);
            EmailProcessor.email_being_processed.fields.AddValue("http_response_status", response_status);
            EmailProcessor.email_being_processed.fields.AddValue("http_response_body", response_string);

            //Create reporting table
            FieldValueList fields = new FieldValueList();
            // A separate list holds the same five values, so the output table shows only this
            // request's results and not the email's other fields.
            fields.AddValue("http_response_url", url_replaced);
            fields.AddValue("http_response_request_headers", request_headers_string);
            fields.AddValue("http_response_request_body", body_replaced);
            fields.AddValue("http_response_status", response_status);
            fields.AddValue("http_response_body", response_string);

            //Log body
            OutputHandler.SendMessage("", OutputHandler.MessageType.general);
            OutputHandler.SendMessage("Here is the data that was received:", OutputHandler.MessageType.general);
            ulong debug = OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, fields, null, EmailProcessor.email_being_processed);//set email_being_processed so that "secure flag" can be read            
        }

        public override List<string> ActionGetAddedFields()
        {
            // Lists only the body and status out of the five fields that RunSpecific sets.
            return new List<string>() { "http_response_body", "http_response_status", };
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
