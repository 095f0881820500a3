// Stand-in for the Microsoft Graph .NET SDK v4 entity types (Microsoft.Graph): only the properties the backend
// reads, mapped to Graph's camelCase JSON names with Newtonsoft.Json.
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Microsoft.Graph
{
    public class Entity
    {
        [JsonProperty("id")]
        public string Id { get; set; }

        [JsonProperty("@odata.type")]
        public string ODataType { get; set; }

        /// <summary>
        /// Every JSON member without a property of its own (e.g. "@removed" in a delta page).
        /// </summary>
        [JsonExtensionData]
        public IDictionary<string, object> AdditionalData { get; set; }
    }

    public class EmailAddress
    {
        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }
    }

    public class Recipient
    {
        [JsonProperty("emailAddress")]
        public EmailAddress EmailAddress { get; set; }
    }

    public class OutlookItem : Entity
    {
    }

    public class Message : OutlookItem
    {
        [JsonProperty("subject")]
        public string Subject { get; set; }

        [JsonProperty("sentDateTime")]
        public DateTimeOffset? SentDateTime { get; set; }

        [JsonProperty("receivedDateTime")]
        public DateTimeOffset? ReceivedDateTime { get; set; }

        [JsonProperty("from")]
        public Recipient From { get; set; }

        [JsonProperty("toRecipients")]
        public IEnumerable<Recipient> ToRecipients { get; set; }
    }

    public class MailFolder : Entity
    {
        [JsonProperty("displayName")]
        public string DisplayName { get; set; }
    }

    /// <summary>
    /// One page of a collection: its items, the other members of the response ("@odata.count",
    /// "@odata.nextLink", "@odata.deltaLink", ...) in AdditionalData, and the request for the next
    /// page when the response has a next link.
    /// </summary>
    public interface ICollectionPage<T> : IList<T>
    {
        IList<T> CurrentPage { get; }
        IDictionary<string, object> AdditionalData { get; set; }
    }

    public class CollectionPage<T> : List<T>, ICollectionPage<T>
    {
        public CollectionPage()
        {
            AdditionalData = new Dictionary<string, object>();
        }

        public IList<T> CurrentPage { get { return this; } }

        public IDictionary<string, object> AdditionalData { get; set; }

        /// <summary>
        /// Fills the page from a collection response: "value" holds the items, every other member
        /// goes to AdditionalData (JSON numbers as long, strings as string).
        /// </summary>
        internal void Fill(JObject response)
        {
            if (response == null) return;
            foreach (JProperty property in response.Properties())
            {
                if (property.Name == "value" && property.Value is JArray)
                {
                    foreach (JToken item in (JArray)property.Value)
                    {
                        AddRange(new T[] { item.ToObject<T>() });
                    }
                }
                else
                {
                    AdditionalData[property.Name] = property.Value is JValue ? ((JValue)property.Value).Value : property.Value;
                }
            }
        }

        internal string NextLink
        {
            get
            {
                object next_link;
                if (AdditionalData.TryGetValue("@odata.nextLink", out next_link) && next_link != null) return next_link.ToString();
                return null;
            }
        }
    }

    public interface IMailFolderMessagesCollectionPage : ICollectionPage<Message>
    {
        IMailFolderMessagesCollectionRequest NextPageRequest { get; }
    }

    public class MailFolderMessagesCollectionPage : CollectionPage<Message>, IMailFolderMessagesCollectionPage
    {
        public IMailFolderMessagesCollectionRequest NextPageRequest { get; private set; }

        public void InitializeNextPageRequest(IBaseClient client, string nextPageLinkString)
        {
            if (!string.IsNullOrEmpty(nextPageLinkString))
            {
                NextPageRequest = new MailFolderMessagesCollectionRequest(nextPageLinkString, client, null);
            }
        }
    }

    public interface IMessageDeltaCollectionPage : ICollectionPage<Message>
    {
        IMessageDeltaRequest NextPageRequest { get; }
    }

    public class MessageDeltaCollectionPage : CollectionPage<Message>, IMessageDeltaCollectionPage
    {
        public IMessageDeltaRequest NextPageRequest { get; private set; }

        public void InitializeNextPageRequest(IBaseClient client, string nextPageLinkString)
        {
            if (!string.IsNullOrEmpty(nextPageLinkString))
            {
                NextPageRequest = new MessageDeltaRequest(nextPageLinkString, client, null);
            }
        }
    }

    public interface IUserMailFoldersCollectionPage : ICollectionPage<MailFolder>
    {
        IUserMailFoldersCollectionRequest NextPageRequest { get; }
    }

    public class UserMailFoldersCollectionPage : CollectionPage<MailFolder>, IUserMailFoldersCollectionPage
    {
        public IUserMailFoldersCollectionRequest NextPageRequest { get; private set; }

        public void InitializeNextPageRequest(IBaseClient client, string nextPageLinkString)
        {
            if (!string.IsNullOrEmpty(nextPageLinkString))
            {
                NextPageRequest = new UserMailFoldersCollectionRequest(nextPageLinkString, client, null);
            }
        }
    }
}
