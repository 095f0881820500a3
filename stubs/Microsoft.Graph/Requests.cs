// Stand-in for the Microsoft Graph .NET SDK v4 request builders and requests (Microsoft.Graph): only the
// chains the backend calls (/me/messages, /me/mailFolders and their messages, delta, $value, move), each one
// a real Graph REST request relative to the client's base URL.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    public class BaseRequestBuilder
    {
        public BaseRequestBuilder(string requestUrl, IBaseClient client)
        {
            RequestUrl = requestUrl;
            Client = client;
        }

        public string RequestUrl { get; private set; }
        public IBaseClient Client { get; private set; }

        public string AppendSegmentToRequestUrl(string urlSegment)
        {
            return RequestUrl + "/" + urlSegment;
        }

        /// <summary>
        /// Escapes an id for use as one path segment, leaving the characters a segment may hold
        /// as they are (ids often end in "=").
        /// </summary>
        protected static string EscapeSegment(string id)
        {
            string escaped = Uri.EscapeDataString(id ?? "");
            foreach (string allowed in new string[] { "=", "+", "!", "$", "'", "(", ")", "*", ",", ";", ":", "@" })
            {
                escaped = escaped.Replace(Uri.EscapeDataString(allowed), allowed);
            }
            return escaped;
        }
    }

    /// <summary>
    /// A request: its URL, query options and headers. A URL with a query (a next link) has that
    /// query split into QueryOptions, so more options can be added before sending it.
    /// </summary>
    public class BaseRequest
    {
        public BaseRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options)
        {
            Client = client;
            QueryOptions = new List<QueryOption>();
            Headers = new List<HeaderOption>();

            int query_start = requestUrl.IndexOf('?');
            if (query_start >= 0)
            {
                foreach (string pair in requestUrl.Substring(query_start + 1).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    int equals = pair.IndexOf('=');
                    string name = equals >= 0 ? pair.Substring(0, equals) : pair;
                    string value = equals >= 0 ? pair.Substring(equals + 1) : "";
                    QueryOptions.Add(new QueryOption(Uri.UnescapeDataString(name.Replace('+', ' ')), Uri.UnescapeDataString(value.Replace('+', ' '))));
                }
                requestUrl = requestUrl.Substring(0, query_start);
            }
            RequestUrl = requestUrl;

            if (options != null)
            {
                foreach (Option option in options)
                {
                    if (option is HeaderOption) Headers.Add((HeaderOption)option);
                    else if (option is QueryOption) QueryOptions.Add((QueryOption)option);
                }
            }
        }

        public string RequestUrl { get; private set; }
        public IBaseClient Client { get; private set; }
        public IList<QueryOption> QueryOptions { get; private set; }
        public IList<HeaderOption> Headers { get; private set; }

        private GraphServiceClient graph_client
        {
            get
            {
                GraphServiceClient client = Client as GraphServiceClient;
                if (client == null) throw new InvalidOperationException("The request has no GraphServiceClient.");
                return client;
            }
        }

        internal Task<JObject> SendForJsonAsync(HttpMethod method, string jsonBody)
        {
            return graph_client.SendForJsonAsync(method, RequestUrl, QueryOptions, Headers, jsonBody);
        }

        internal async Task<Stream> SendForStreamAsync(HttpMethod method)
        {
            HttpResponseMessage response = await graph_client.SendAsync(method, RequestUrl, QueryOptions, Headers, null).ConfigureAwait(false);
            // The body is copied so that the response can be released at once.
            MemoryStream stream = new MemoryStream();
            await response.Content.CopyToAsync(stream).ConfigureAwait(false);
            response.Dispose();
            stream.Position = 0;
            return stream;
        }

        internal async Task SendNoContentAsync(HttpMethod method)
        {
            HttpResponseMessage response = await graph_client.SendAsync(method, RequestUrl, QueryOptions, Headers, null).ConfigureAwait(false);
            response.Dispose();
        }

        internal async Task<TPage> SendForPageAsync<TPage, TItem>(Action<TPage, string> initializeNextPageRequest) where TPage : CollectionPage<TItem>, new()
        {
            JObject response = await SendForJsonAsync(HttpMethod.Get, null).ConfigureAwait(false);
            TPage page = new TPage();
            page.Fill(response);
            initializeNextPageRequest(page, page.NextLink);
            return page;
        }
    }

    // /me

    public interface IUserRequestBuilder
    {
        IUserMessagesCollectionRequestBuilder Messages { get; }
        IUserMailFoldersCollectionRequestBuilder MailFolders { get; }
    }

    public class UserRequestBuilder : BaseRequestBuilder, IUserRequestBuilder
    {
        public UserRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public IUserMessagesCollectionRequestBuilder Messages
        {
            get { return new UserMessagesCollectionRequestBuilder(AppendSegmentToRequestUrl("messages"), Client); }
        }

        public IUserMailFoldersCollectionRequestBuilder MailFolders
        {
            get { return new UserMailFoldersCollectionRequestBuilder(AppendSegmentToRequestUrl("mailFolders"), Client); }
        }
    }

    // /me/messages, /me/messages/{id}, /me/messages/{id}/$value, /me/messages/{id}/move

    public interface IUserMessagesCollectionRequestBuilder
    {
        IMessageRequestBuilder this[string id] { get; }
    }

    public class UserMessagesCollectionRequestBuilder : BaseRequestBuilder, IUserMessagesCollectionRequestBuilder
    {
        public UserMessagesCollectionRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public IMessageRequestBuilder this[string id]
        {
            get { return new MessageRequestBuilder(AppendSegmentToRequestUrl(EscapeSegment(id)), Client); }
        }
    }

    public interface IMessageRequestBuilder
    {
        IMessageRequest Request();
        IMessageRequest Request(IEnumerable<Option> options);
        IMessageContentRequestBuilder Content { get; }
        IMessageMoveRequestBuilder Move(string DestinationId);
    }

    public class MessageRequestBuilder : BaseRequestBuilder, IMessageRequestBuilder
    {
        public MessageRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public IMessageRequest Request()
        {
            return Request(null);
        }

        public IMessageRequest Request(IEnumerable<Option> options)
        {
            return new MessageRequest(RequestUrl, Client, options);
        }

        public IMessageContentRequestBuilder Content
        {
            get { return new MessageContentRequestBuilder(AppendSegmentToRequestUrl("$value"), Client); }
        }

        public IMessageMoveRequestBuilder Move(string DestinationId)
        {
            return new MessageMoveRequestBuilder(AppendSegmentToRequestUrl("move"), Client, DestinationId);
        }
    }

    public interface IMessageRequest
    {
        Task<Message> GetAsync();
        Task DeleteAsync();
    }

    public class MessageRequest : BaseRequest, IMessageRequest
    {
        public MessageRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options) : base(requestUrl, client, options) { }

        public async Task<Message> GetAsync()
        {
            JObject response = await SendForJsonAsync(HttpMethod.Get, null).ConfigureAwait(false);
            return response == null ? null : response.ToObject<Message>();
        }

        public Task DeleteAsync()
        {
            return SendNoContentAsync(HttpMethod.Delete);
        }
    }

    public interface IMessageContentRequestBuilder
    {
        IMessageContentRequest Request();
        IMessageContentRequest Request(IEnumerable<Option> options);
    }

    public class MessageContentRequestBuilder : BaseRequestBuilder, IMessageContentRequestBuilder
    {
        public MessageContentRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public IMessageContentRequest Request()
        {
            return Request(null);
        }

        public IMessageContentRequest Request(IEnumerable<Option> options)
        {
            return new MessageContentRequest(RequestUrl, Client, options);
        }
    }

    public interface IMessageContentRequest
    {
        Task<Stream> GetAsync();
    }

    public class MessageContentRequest : BaseRequest, IMessageContentRequest
    {
        public MessageContentRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options) : base(requestUrl, client, options) { }

        public Task<Stream> GetAsync()
        {
            return SendForStreamAsync(HttpMethod.Get);
        }
    }

    public interface IMessageMoveRequestBuilder
    {
        IMessageMoveRequest Request();
        IMessageMoveRequest Request(IEnumerable<Option> options);
    }

    public class MessageMoveRequestBuilder : BaseRequestBuilder, IMessageMoveRequestBuilder
    {
        private readonly string destination_id;

        public MessageMoveRequestBuilder(string requestUrl, IBaseClient client, string DestinationId) : base(requestUrl, client)
        {
            destination_id = DestinationId;
        }

        public IMessageMoveRequest Request()
        {
            return Request(null);
        }

        public IMessageMoveRequest Request(IEnumerable<Option> options)
        {
            return new MessageMoveRequest(RequestUrl, Client, options, destination_id);
        }
    }

    public interface IMessageMoveRequest
    {
        Task<Message> PostAsync();
    }

    public class MessageMoveRequest : BaseRequest, IMessageMoveRequest
    {
        private readonly string destination_id;

        public MessageMoveRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options, string DestinationId) : base(requestUrl, client, options)
        {
            destination_id = DestinationId;
        }

        public async Task<Message> PostAsync()
        {
            JObject body = new JObject(new JProperty("destinationId", destination_id));
            JObject response = await SendForJsonAsync(HttpMethod.Post, JsonConvert.SerializeObject(body, Formatting.None)).ConfigureAwait(false);
            return response == null ? null : response.ToObject<Message>();
        }
    }

    // /me/mailFolders, /me/mailFolders/{id|inbox}

    public interface IUserMailFoldersCollectionRequestBuilder
    {
        IMailFolderRequestBuilder this[string id] { get; }
        IMailFolderRequestBuilder Inbox { get; }
        IUserMailFoldersCollectionRequest Request();
        IUserMailFoldersCollectionRequest Request(IEnumerable<Option> options);
    }

    public class UserMailFoldersCollectionRequestBuilder : BaseRequestBuilder, IUserMailFoldersCollectionRequestBuilder
    {
        public UserMailFoldersCollectionRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public IMailFolderRequestBuilder this[string id]
        {
            get { return new MailFolderRequestBuilder(AppendSegmentToRequestUrl(EscapeSegment(id)), Client); }
        }

        public IMailFolderRequestBuilder Inbox
        {
            get { return new MailFolderRequestBuilder(AppendSegmentToRequestUrl("inbox"), Client); }
        }

        public IUserMailFoldersCollectionRequest Request()
        {
            return Request(null);
        }

        public IUserMailFoldersCollectionRequest Request(IEnumerable<Option> options)
        {
            return new UserMailFoldersCollectionRequest(RequestUrl, Client, options);
        }
    }

    public interface IUserMailFoldersCollectionRequest
    {
        IList<QueryOption> QueryOptions { get; }
        IList<HeaderOption> Headers { get; }
        Task<IUserMailFoldersCollectionPage> GetAsync();
    }

    public class UserMailFoldersCollectionRequest : BaseRequest, IUserMailFoldersCollectionRequest
    {
        public UserMailFoldersCollectionRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options) : base(requestUrl, client, options) { }

        public async Task<IUserMailFoldersCollectionPage> GetAsync()
        {
            return await SendForPageAsync<UserMailFoldersCollectionPage, MailFolder>((page, next_link) => page.InitializeNextPageRequest(Client, next_link)).ConfigureAwait(false);
        }
    }

    public interface IMailFolderRequestBuilder
    {
        IMailFolderRequest Request();
        IMailFolderRequest Request(IEnumerable<Option> options);
        IMailFolderMessagesCollectionRequestBuilder Messages { get; }
    }

    public class MailFolderRequestBuilder : BaseRequestBuilder, IMailFolderRequestBuilder
    {
        public MailFolderRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public IMailFolderRequest Request()
        {
            return Request(null);
        }

        public IMailFolderRequest Request(IEnumerable<Option> options)
        {
            return new MailFolderRequest(RequestUrl, Client, options);
        }

        public IMailFolderMessagesCollectionRequestBuilder Messages
        {
            get { return new MailFolderMessagesCollectionRequestBuilder(AppendSegmentToRequestUrl("messages"), Client); }
        }
    }

    public interface IMailFolderRequest
    {
        Task<MailFolder> GetAsync();
    }

    public class MailFolderRequest : BaseRequest, IMailFolderRequest
    {
        public MailFolderRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options) : base(requestUrl, client, options) { }

        public async Task<MailFolder> GetAsync()
        {
            JObject response = await SendForJsonAsync(HttpMethod.Get, null).ConfigureAwait(false);
            return response == null ? null : response.ToObject<MailFolder>();
        }
    }

    // /me/mailFolders/{id}/messages, /me/mailFolders/{id}/messages/delta

    public interface IMailFolderMessagesCollectionRequestBuilder
    {
        IMessageRequestBuilder this[string id] { get; }
        IMailFolderMessagesCollectionRequest Request();
        IMailFolderMessagesCollectionRequest Request(IEnumerable<Option> options);
        IMessageDeltaRequestBuilder Delta();
    }

    public class MailFolderMessagesCollectionRequestBuilder : BaseRequestBuilder, IMailFolderMessagesCollectionRequestBuilder
    {
        public MailFolderMessagesCollectionRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public IMessageRequestBuilder this[string id]
        {
            get { return new MessageRequestBuilder(AppendSegmentToRequestUrl(EscapeSegment(id)), Client); }
        }

        public IMailFolderMessagesCollectionRequest Request()
        {
            return Request(null);
        }

        public IMailFolderMessagesCollectionRequest Request(IEnumerable<Option> options)
        {
            return new MailFolderMessagesCollectionRequest(RequestUrl, Client, options);
        }

        public IMessageDeltaRequestBuilder Delta()
        {
            return new MessageDeltaRequestBuilder(AppendSegmentToRequestUrl("delta"), Client);
        }
    }

    public interface IMailFolderMessagesCollectionRequest
    {
        IList<QueryOption> QueryOptions { get; }
        IList<HeaderOption> Headers { get; }
        Task<IMailFolderMessagesCollectionPage> GetAsync();
    }

    public class MailFolderMessagesCollectionRequest : BaseRequest, IMailFolderMessagesCollectionRequest
    {
        public MailFolderMessagesCollectionRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options) : base(requestUrl, client, options) { }

        public async Task<IMailFolderMessagesCollectionPage> GetAsync()
        {
            return await SendForPageAsync<MailFolderMessagesCollectionPage, Message>((page, next_link) => page.InitializeNextPageRequest(Client, next_link)).ConfigureAwait(false);
        }
    }

    public interface IMessageDeltaRequestBuilder
    {
        IMessageDeltaRequest Request();
        IMessageDeltaRequest Request(IEnumerable<Option> options);
    }

    public class MessageDeltaRequestBuilder : BaseRequestBuilder, IMessageDeltaRequestBuilder
    {
        public MessageDeltaRequestBuilder(string requestUrl, IBaseClient client) : base(requestUrl, client) { }

        public IMessageDeltaRequest Request()
        {
            return Request(null);
        }

        public IMessageDeltaRequest Request(IEnumerable<Option> options)
        {
            return new MessageDeltaRequest(RequestUrl, Client, options);
        }
    }

    public interface IMessageDeltaRequest
    {
        IList<QueryOption> QueryOptions { get; }
        IList<HeaderOption> Headers { get; }
        Task<IMessageDeltaCollectionPage> GetAsync();
    }

    public class MessageDeltaRequest : BaseRequest, IMessageDeltaRequest
    {
        public MessageDeltaRequest(string requestUrl, IBaseClient client, IEnumerable<Option> options) : base(requestUrl, client, options) { }

        public async Task<IMessageDeltaCollectionPage> GetAsync()
        {
            return await SendForPageAsync<MessageDeltaCollectionPage, Message>((page, next_link) => page.InitializeNextPageRequest(Client, next_link)).ConfigureAwait(false);
        }
    }
}
