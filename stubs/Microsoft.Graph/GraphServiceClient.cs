// Stand-in for the Microsoft Graph .NET SDK v4 (Microsoft.Graph; the Microsoft.Graph.Core 2.x it needs is not
// served by any registry): the client, authentication provider, options and exception the backend uses,
// sending real Graph REST requests over HttpClient and reading the JSON with Newtonsoft.Json.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    public interface IAuthenticationProvider
    {
        Task AuthenticateRequestAsync(HttpRequestMessage request);
    }

    public delegate Task AuthenticateRequestAsyncDelegate(HttpRequestMessage request);

    public class DelegateAuthenticationProvider : IAuthenticationProvider
    {
        public AuthenticateRequestAsyncDelegate AuthenticateRequestAsyncDelegate { get; set; }

        public DelegateAuthenticationProvider(AuthenticateRequestAsyncDelegate authenticateRequestAsyncDelegate)
        {
            AuthenticateRequestAsyncDelegate = authenticateRequestAsyncDelegate;
        }

        public Task AuthenticateRequestAsync(HttpRequestMessage request)
        {
            if (AuthenticateRequestAsyncDelegate == null) return Task.FromResult(0);
            return AuthenticateRequestAsyncDelegate(request);
        }
    }

    public abstract class Option
    {
        protected Option(string name, string value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; private set; }
        public string Value { get; private set; }
    }

    public class QueryOption : Option
    {
        public QueryOption(string name, string value) : base(name, value) { }
    }

    public class HeaderOption : Option
    {
        public HeaderOption(string name, string value) : base(name, value) { }
    }

    public class Error
    {
        [JsonProperty("code")]
        public string Code { get; set; }

        [JsonProperty("message")]
        public string Message { get; set; }

        public override string ToString()
        {
            return "Code: " + Code + "\r\nMessage: " + Message;
        }
    }

    public class ServiceException : System.Exception
    {
        public ServiceException(Error error, System.Net.Http.Headers.HttpResponseHeaders responseHeaders, HttpStatusCode statusCode, string rawResponseBody, System.Exception innerException = null)
            : base(error == null ? statusCode.ToString() : error.ToString(), innerException)
        {
            Error = error;
            ResponseHeaders = responseHeaders;
            StatusCode = statusCode;
            RawResponseBody = rawResponseBody;
        }

        public Error Error { get; private set; }
        public System.Net.Http.Headers.HttpResponseHeaders ResponseHeaders { get; private set; }
        public HttpStatusCode StatusCode { get; private set; }
        public string RawResponseBody { get; private set; }
    }

    public interface IBaseClient
    {
        string BaseUrl { get; }
        IAuthenticationProvider AuthenticationProvider { get; }
    }

    public class GraphServiceClient : IBaseClient
    {
        private static readonly HttpClient http_client = new HttpClient();

        public GraphServiceClient(string baseUrl, IAuthenticationProvider authenticationProvider)
        {
            BaseUrl = baseUrl.TrimEnd('/');
            AuthenticationProvider = authenticationProvider;
        }

        public string BaseUrl { get; set; }
        public IAuthenticationProvider AuthenticationProvider { get; set; }

        public IUserRequestBuilder Me
        {
            get { return new UserRequestBuilder(BaseUrl + "/me", this); }
        }

        /// <summary>
        /// Sends one request (with the query and header options) and returns the response after
        /// checking its status; a non-success status throws ServiceException.
        /// </summary>
        internal async Task<HttpResponseMessage> SendAsync(HttpMethod method, string requestUrl, IEnumerable<QueryOption> queryOptions, IEnumerable<HeaderOption> headers, string jsonBody)
        {
            string url = requestUrl;
            List<QueryOption> query_options = queryOptions == null ? new List<QueryOption>() : queryOptions.ToList();
            if (query_options.Count > 0)
            {
                url = url + (url.Contains("?") ? "&" : "?") + string.Join("&", query_options.Select(o => Uri.EscapeDataString(o.Name).Replace("%24", "$") + "=" + Uri.EscapeDataString(o.Value ?? "")));
            }

            HttpRequestMessage request = new HttpRequestMessage(method, url);
            if (headers != null)
            {
                foreach (HeaderOption header in headers)
                {
                    request.Headers.TryAddWithoutValidation(header.Name, header.Value);
                }
            }
            if (jsonBody != null)
            {
                request.Content = new StringContent(jsonBody, Encoding.UTF8, "application/json");
            }
            if (AuthenticationProvider != null)
            {
                await AuthenticationProvider.AuthenticateRequestAsync(request).ConfigureAwait(false);
            }

            HttpResponseMessage response = await http_client.SendAsync(request, HttpCompletionOption.ResponseHeadersRead).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                string raw = response.Content == null ? null : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                Error error = null;
                try
                {
                    JObject body = JObject.Parse(raw);
                    if (body["error"] != null) error = body["error"].ToObject<Error>();
                }
                catch
                {
                }
                if (error == null) error = new Error() { Code = response.StatusCode.ToString(), Message = response.ReasonPhrase };
                HttpStatusCode status_code = response.StatusCode;
                System.Net.Http.Headers.HttpResponseHeaders response_headers = response.Headers;
                response.Dispose();
                throw new ServiceException(error, response_headers, status_code, raw);
            }
            return response;
        }

        internal async Task<JObject> SendForJsonAsync(HttpMethod method, string requestUrl, IEnumerable<QueryOption> queryOptions, IEnumerable<HeaderOption> headers, string jsonBody)
        {
            using (HttpResponseMessage response = await SendAsync(method, requestUrl, queryOptions, headers, jsonBody).ConfigureAwait(false))
            {
                string text = response.Content == null ? "" : await response.Content.ReadAsStringAsync().ConfigureAwait(false);
                if (string.IsNullOrWhiteSpace(text)) return null;
                using (JsonTextReader reader = new JsonTextReader(new System.IO.StringReader(text)) { DateParseHandling = DateParseHandling.None })
                {
                    return JObject.Load(reader);
                }
            }
        }
    }
}
