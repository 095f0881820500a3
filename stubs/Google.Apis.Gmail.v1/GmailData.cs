// Stand-in for Google's generated Google.Apis.Gmail.v1.Data namespace (no package restores): only the
// schema members the backend uses, with the Gmail REST API v1 JSON names.
using System.Collections.Generic;
using Google.Apis.Requests;
using Newtonsoft.Json;

namespace Google.Apis.Gmail.v1.Data
{
    public class BatchDeleteMessagesRequest : IDirectResponseSchema
    {
        /// <summary>The IDs of the messages to delete.</summary>
        [JsonProperty("ids")]
        public virtual IList<string> Ids { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>A record of a change to the user's mailbox.</summary>
    public class History : IDirectResponseSchema
    {
        /// <summary>The mailbox sequence ID.</summary>
        [JsonProperty("id")]
        public virtual ulong? Id { get; set; }

        /// <summary>Labels added to messages in this history record.</summary>
        [JsonProperty("labelsAdded")]
        public virtual IList<HistoryLabelAdded> LabelsAdded { get; set; }

        /// <summary>Messages added to the mailbox in this history record.</summary>
        [JsonProperty("messagesAdded")]
        public virtual IList<HistoryMessageAdded> MessagesAdded { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    public class HistoryLabelAdded : IDirectResponseSchema
    {
        /// <summary>Label IDs added to the message.</summary>
        [JsonProperty("labelIds")]
        public virtual IList<string> LabelIds { get; set; }

        [JsonProperty("message")]
        public virtual Message Message { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    public class HistoryMessageAdded : IDirectResponseSchema
    {
        [JsonProperty("message")]
        public virtual Message Message { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>Labels are used to categorize messages and threads within the user's mailbox.</summary>
    public class Label : IDirectResponseSchema
    {
        /// <summary>The immutable ID of the label.</summary>
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        /// <summary>The total number of messages with the label.</summary>
        [JsonProperty("messagesTotal")]
        public virtual int? MessagesTotal { get; set; }

        /// <summary>The display name of the label.</summary>
        [JsonProperty("name")]
        public virtual string Name { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    public class ListHistoryResponse : IDirectResponseSchema
    {
        /// <summary>List of history records.</summary>
        [JsonProperty("history")]
        public virtual IList<History> History { get; set; }

        /// <summary>The ID of the mailbox's current history record.</summary>
        [JsonProperty("historyId")]
        public virtual ulong? HistoryId { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    public class ListLabelsResponse : IDirectResponseSchema
    {
        /// <summary>List of labels.</summary>
        [JsonProperty("labels")]
        public virtual IList<Label> Labels { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    public class ListMessagesResponse : IDirectResponseSchema
    {
        /// <summary>List of messages.</summary>
        [JsonProperty("messages")]
        public virtual IList<Message> Messages { get; set; }

        /// <summary>Token to retrieve the next page of results in the list.</summary>
        [JsonProperty("nextPageToken")]
        public virtual string NextPageToken { get; set; }

        /// <summary>Estimated total number of results.</summary>
        [JsonProperty("resultSizeEstimate")]
        public virtual long? ResultSizeEstimate { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>An email message.</summary>
    public class Message : IDirectResponseSchema
    {
        /// <summary>The immutable ID of the message.</summary>
        [JsonProperty("id")]
        public virtual string Id { get; set; }

        /// <summary>The internal message creation timestamp (epoch ms).</summary>
        [JsonProperty("internalDate")]
        public virtual long? InternalDate { get; set; }

        /// <summary>List of IDs of labels applied to this message.</summary>
        [JsonProperty("labelIds")]
        public virtual IList<string> LabelIds { get; set; }

        /// <summary>The parsed email structure in the message parts.</summary>
        [JsonProperty("payload")]
        public virtual MessagePart Payload { get; set; }

        /// <summary>The entire email message in an RFC 2822 formatted and base64url encoded string.</summary>
        [JsonProperty("raw")]
        public virtual string Raw { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>A single MIME message part.</summary>
    public class MessagePart : IDirectResponseSchema
    {
        /// <summary>List of headers on this message part.</summary>
        [JsonProperty("headers")]
        public virtual IList<MessagePartHeader> Headers { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    public class MessagePartHeader : IDirectResponseSchema
    {
        /// <summary>The name of the header before the `:` separator.</summary>
        [JsonProperty("name")]
        public virtual string Name { get; set; }

        /// <summary>The value of the header after the `:` separator.</summary>
        [JsonProperty("value")]
        public virtual string Value { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    public class ModifyMessageRequest : IDirectResponseSchema
    {
        /// <summary>A list of IDs of labels to add to this message.</summary>
        [JsonProperty("addLabelIds")]
        public virtual IList<string> AddLabelIds { get; set; }

        /// <summary>A list IDs of labels to remove from this message.</summary>
        [JsonProperty("removeLabelIds")]
        public virtual IList<string> RemoveLabelIds { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>Profile for a Gmail user.</summary>
    public class Profile : IDirectResponseSchema
    {
        /// <summary>The ID of the mailbox's current history record.</summary>
        [JsonProperty("historyId")]
        public virtual ulong? HistoryId { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }
}
