using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Actions;
using Xunit;
using Xunit.Abstractions;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// The HTTP request, Zapier and IFTTT actions on emails of a folder source, against a recorder
    /// on 127.0.0.1 that keeps what each request carried.
    /// </summary>
    public class WebhookActionTests
    {
        readonly ITestOutputHelper log;

        public WebhookActionTests(ITestOutputHelper log)
        {
            TestEnvironment.EnsureInitialized();
            this.log = log;
        }

        // The invoice with the multi-value field a parser would have given it.
        static Email Invoice(EmailFolder folder)
        {
            Email email = folder.Load(folder.Write("invoice.eml", EmailFolder.Invoice));
            email.fields.SetValue("$order", "77");
            email.fields.SetValues("$items", new List<string> { "pen", "ink" });
            return email;
        }

        [Theory]
        [InlineData(ActionHttpRequest.HttpVerb.GET, ActionHttpRequest.AuthorizationType.NoAuth, ActionHttpRequest.BodyType.None, null, "")]
        [InlineData(ActionHttpRequest.HttpVerb.POST, ActionHttpRequest.AuthorizationType.BasicAuth, ActionHttpRequest.BodyType.Raw, "application/json", "{\"order\":\"77\"}")]
        [InlineData(ActionHttpRequest.HttpVerb.PUT, ActionHttpRequest.AuthorizationType.BearerToken, ActionHttpRequest.BodyType.XWWWFormUrlEncoded, "application/x-www-form-urlencoded", "order=77&subject=Invoice+1001+for+order+77")]
        [InlineData(ActionHttpRequest.HttpVerb.PATCH, ActionHttpRequest.AuthorizationType.OAuth2, ActionHttpRequest.BodyType.FormData, "multipart/form-data", "Content-Disposition: form-data")]
        [InlineData(ActionHttpRequest.HttpVerb.DELETE, ActionHttpRequest.AuthorizationType.NoAuth, ActionHttpRequest.BodyType.None, null, "")]
        public void TheHttpRequestCarriesVerbHeadersAuthorizationAndBodyAndTheResponseBecomesFields(ActionHttpRequest.HttpVerb verb, ActionHttpRequest.AuthorizationType authorization, ActionHttpRequest.BodyType body_type, string content_type, string body_part)
        {
            using (HttpRecorder recorder = new HttpRecorder())
            using (EmailFolder folder = new EmailFolder("http"))
            {
                recorder.body = "{\"id\":42}";
                folder.Add(new ActionHttpRequest
                {
                    name = "http",
                    apply_to_output_from_id = folder.source.id,
                    verb = verb,
                    url = recorder.base_uri + "orders/[[$order]]?subject=[[#subject]]",
                    headers = new List<NameValueTuple> { new NameValueTuple("X-Sender", "[[SenderEmailAddress]]"), new NameValueTuple("Content-Type", "application/json; charset=utf-8") },
                    authorization_type = authorization,
                    basic_auth_user = "user",
                    basic_auth_password = "pass",
                    bearer_token_auth_token = "token-1",
                    OAuth2_access_token = "token-2",
                    body_type = body_type,
                    body = "{\"order\":\"[[$order]]\"}",
                    body_form = new List<NameValueTuple> { new NameValueTuple("order", "[[$order]]"), new NameValueTuple("subject", "[[#subject]]") }
                });

                Email email = Invoice(folder);
                log.WriteLine(folder.Process(email));

                HttpRecorder.Request request = recorder.Requests.Single();
                Assert.Equal(verb.ToString(), request.method);
                Assert.Equal("/orders/77?subject=Invoice%201001%20for%20order%2077", request.path_and_query);
                Assert.Equal("alice@shop.example", request.headers["X-Sender"]);
                string expected_authorization = authorization == ActionHttpRequest.AuthorizationType.BasicAuth ? "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("user:pass"))
                    : authorization == ActionHttpRequest.AuthorizationType.BearerToken ? "Bearer token-1"
                    : authorization == ActionHttpRequest.AuthorizationType.OAuth2 ? "Bearer token-2" : null;
                Assert.Equal(expected_authorization, request.headers["Authorization"]);
                if (content_type == null)
                    Assert.Equal("", request.body);
                else
                {
                    Assert.StartsWith(content_type, request.content_type);
                    Assert.Contains(body_part, request.body);
                }
                if (body_type == ActionHttpRequest.BodyType.FormData)
                    Assert.Contains("Invoice 1001 for order 77", request.body);

                Assert.Equal("200 OK", email.fields.GetValue("http_response_status"));
                Assert.Equal("{\"id\":42}", email.fields.GetValue("http_response_body"));
                Assert.Equal(recorder.base_uri + "orders/77?subject=Invoice%201001%20for%20order%2077", email.fields.GetValue("http_response_url"));
                Assert.DoesNotContain("pass", email.fields.GetValue("http_response_request_headers"));
                Assert.DoesNotContain("token-1", email.fields.GetValue("http_response_request_headers"));
            }
        }

        [Fact]
        public void AnErrorStatusIsKeptInTheFieldsAndAnEmptyUrlIsReported()
        {
            using (HttpRecorder recorder = new HttpRecorder())
            using (EmailFolder folder = new EmailFolder("http_errors"))
            {
                folder.Add(new ActionHttpRequest { name = "failing", apply_to_output_from_id = folder.source.id, verb = ActionHttpRequest.HttpVerb.POST, url = recorder.base_uri + "fail", body_type = ActionHttpRequest.BodyType.Raw, body = "[[#subject]]" });
                ActionHttpRequest empty = folder.Add(new ActionHttpRequest { name = "no url", apply_to_output_from_id = folder.source.id, url = "[[$missing]]" });

                Email email = folder.Load(folder.Write("newsletter.eml", EmailFolder.Newsletter));
                string output = folder.Process(email);
                log.WriteLine(output);

                Assert.Equal("500 InternalServerError", email.fields.GetValue("http_response_status"));
                Assert.Equal("Weekly newsletter", recorder.Requests.Single().body);
                Assert.Contains("URL is empty.", output);
            }
        }

        [Fact]
        public void ZapierPostsOneJsonObjectPerValueAndReportsMistakes()
        {
            using (HttpRecorder recorder = new HttpRecorder())
            using (EmailFolder folder = new EmailFolder("zapier"))
            {
                folder.Add(new ActionZapier { name = "zap", apply_to_output_from_id = folder.source.id, zapier_webhook_url = recorder.base_uri + "hooks/catch/1/", fields_to_send = new List<string> { "$items", FieldNamesSubject } });
                folder.Add(new ActionZapier { name = "zap without url", apply_to_output_from_id = folder.source.id, zapier_webhook_url = " ", fields_to_send = new List<string> { "$items" } });
                folder.Add(new ActionZapier { name = "zap failing", apply_to_output_from_id = folder.source.id, zapier_webhook_url = recorder.base_uri + "fail", fields_to_send = new List<string> { FieldNamesSubject } });

                string output = folder.Process(Invoice(folder));
                log.WriteLine(output);
                folder.Process(folder.Load(folder.Write("newsletter.eml", EmailFolder.Newsletter)));

                List<HttpRecorder.Request> posts = recorder.Requests.Where(r => r.path_and_query == "/hooks/catch/1/").ToList();
                Assert.All(posts, p => Assert.Equal("POST", p.method));
                Assert.All(posts, p => Assert.StartsWith("application/json", p.content_type));
                Assert.Equal(new[]
                {
                    "{\"$items\":\"pen\",\"#subject\":\"Invoice 1001 for order 77\"}",
                    "{\"$items\":\"ink\",\"#subject\":\"Invoice 1001 for order 77\"}",
                    "{\"$items\":\"\",\"#subject\":\"Weekly newsletter\"}"
                }, posts.Select(p => p.body));
                Assert.Contains("The Zapier web request URL must be specified.", output);
                Assert.Contains("The webhook service responded with an error, HTTP Status = InternalServerError", output);
            }
        }

        const string FieldNamesSubject = EmailParserBackendApi.Model.Items.FieldNames.EMAIL_SUBJECT;

        [Fact]
        public void IftttPostsValuesToTheConfiguredAddressAndReportsMistakes()
        {
            using (HttpRecorder recorder = new HttpRecorder())
            using (EmailFolder folder = new EmailFolder("ifttt"))
            {
                TestEnvironment.SetAppSetting("IftttBaseUri", recorder.base_uri);
                try
                {
                    folder.Add(new ActionIFTTT { name = "ifttt", apply_to_output_from_id = folder.source.id, ifttt_event_name = "new order", ifttt_webhook_key = "key-1", fields_to_send = new List<string> { "$order", "$items", FieldNamesSubject } });
                    folder.Add(new ActionIFTTT { name = "ifttt with four", apply_to_output_from_id = folder.source.id, ifttt_event_name = "e", ifttt_webhook_key = "k", fields_to_send = new List<string> { "$order", "$items", FieldNamesSubject, "#from" } });
                    folder.Add(new ActionIFTTT { name = "ifttt without key", apply_to_output_from_id = folder.source.id, ifttt_event_name = "e", ifttt_webhook_key = "", fields_to_send = new List<string> { "$order" } });

                    string output = folder.Process(Invoice(folder));
                    log.WriteLine(output);
                    folder.Process(folder.Load(folder.Write("newsletter.eml", EmailFolder.Newsletter)));

                    List<HttpRecorder.Request> posts = recorder.Requests;
                    Assert.All(posts, p => Assert.Equal("POST", p.method));
                    Assert.All(posts, p => Assert.Equal("/trigger/new+order/with/key/key-1", p.path_and_query));
                    Assert.Equal(new[]
                    {
                        "{\"value1\":\"77\",\"value2\":\"pen\",\"value3\":\"Invoice 1001 for order 77\"}",
                        "{\"value1\":\"77\",\"value2\":\"ink\",\"value3\":\"Invoice 1001 for order 77\"}",
                        "{\"value1\":\"\",\"value2\":\"\",\"value3\":\"Weekly newsletter\"}"
                    }, posts.Select(p => p.body));
                    Assert.Contains("the maximum amount of fields available to send to IFTTT is 3", output);
                    Assert.Contains("The IFTTT webhook key must be specified.", output);
                    Assert.DoesNotContain("key-1", output);
                }
                finally
                {
                    TestEnvironment.SetAppSetting("IftttBaseUri", "https://maker.ifttt.com/");
                }
            }
        }
    }
}
