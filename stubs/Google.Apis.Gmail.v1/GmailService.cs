// Stand-in for Google's generated Google.Apis.Gmail.v1 client (no package restores): only the members the
// backend calls, in the generated-client shape over the served Google.Apis library (Gmail REST API v1).
// The API and batch addresses come from the appSettings "GmailApiBaseUri" / "GmailApiBatchUri",
// defaulting to Google's.
using System.Collections.Generic;
using System.Configuration;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Gmail.v1
{
    /// <summary>The Gmail service.</summary>
    public class GmailService : BaseClientService
    {
        /// <summary>Constructs a new service.</summary>
        public GmailService(BaseClientService.Initializer initializer) : base(initializer)
        {
            Users = new UsersResource(this);
            BaseUri = GetEffectiveUri(BaseUriOverride,
                ConfigurationManager.AppSettings["GmailApiBaseUri"] ?? "https://gmail.googleapis.com/");
            BatchUri = GetEffectiveUri(null,
                ConfigurationManager.AppSettings["GmailApiBatchUri"] ?? "https://gmail.googleapis.com/batch/gmail/v1");
        }

        public override IList<string> Features => new string[0];

        public override string Name => "gmail";

        public override string BaseUri { get; }

        public override string BasePath => "";

        public override string BatchUri { get; }

        public override string BatchPath => "batch/gmail/v1";

        /// <summary>Available OAuth 2.0 scopes for use with the Gmail API.</summary>
        public class Scope
        {
            /// <summary>Read, compose, send, and permanently delete all your email from Gmail.</summary>
            public static string MailGoogleCom = "https://mail.google.com/";
        }

        /// <summary>Gets the Users resource.</summary>
        public virtual UsersResource Users { get; }
    }

    /// <summary>A base abstract class for Gmail requests.</summary>
    public abstract class GmailBaseServiceRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        protected GmailBaseServiceRequest(IClientService service) : base(service)
        {
        }

        /// <summary>Selector specifying which fields to include in a partial response.</summary>
        [RequestParameter("fields", RequestParameterType.Query)]
        public virtual string Fields { get; set; }

        protected override void InitParameters()
        {
            base.InitParameters();
            RequestParameters.Add("fields", new Parameter
            {
                Name = "fields",
                IsRequired = false,
                ParameterType = "query",
                DefaultValue = null,
                Pattern = null,
            });
        }
    }

    /// <summary>The "users" collection of methods.</summary>
    public class UsersResource
    {
        private readonly IClientService service;

        public UsersResource(IClientService service)
        {
            this.service = service;
            History = new HistoryResource(service);
            Labels = new LabelsResource(service);
            Messages = new MessagesResource(service);
        }

        /// <summary>Gets the History resource.</summary>
        public virtual HistoryResource History { get; }

        /// <summary>The "history" collection of methods.</summary>
        public class HistoryResource
        {
            private readonly IClientService service;

            public HistoryResource(IClientService service)
            {
                this.service = service;
            }

            /// <summary>Lists the history of all changes to the given mailbox.</summary>
            public virtual ListRequest List(string userId)
            {
                return new ListRequest(service, userId);
            }

            /// <summary>Lists the history of all changes to the given mailbox.</summary>
            public class ListRequest : GmailBaseServiceRequest<Google.Apis.Gmail.v1.Data.ListHistoryResponse>
            {
                public ListRequest(IClientService service, string userId) : base(service)
                {
                    UserId = userId;
                    InitParameters();
                }

                /// <summary>The user's email address. The special value `me` can be used to indicate the authenticated user.</summary>
                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; private set; }

                /// <summary>Only return messages with a label matching the ID.</summary>
                [RequestParameter("labelId", RequestParameterType.Query)]
                public virtual string LabelId { get; set; }

                /// <summary>Required. Returns history records after the specified `startHistoryId`.</summary>
                [RequestParameter("startHistoryId", RequestParameterType.Query)]
                public virtual ulong? StartHistoryId { get; set; }

                public override string MethodName => "list";

                public override string HttpMethod => "GET";

                public override string RestPath => "gmail/v1/users/{userId}/history";

                protected override void InitParameters()
                {
                    base.InitParameters();
                    RequestParameters.Add("userId", new Parameter
                    {
                        Name = "userId",
                        IsRequired = true,
                        ParameterType = "path",
                        DefaultValue = "me",
                        Pattern = null,
                    });
                    RequestParameters.Add("labelId", new Parameter
                    {
                        Name = "labelId",
                        IsRequired = false,
                        ParameterType = "query",
                        DefaultValue = null,
                        Pattern = null,
                    });
                    RequestParameters.Add("startHistoryId", new Parameter
                    {
                        Name = "startHistoryId",
                        IsRequired = false,
                        ParameterType = "query",
                        DefaultValue = null,
                        Pattern = null,
                    });
                }
            }
        }

        /// <summary>Gets the Labels resource.</summary>
        public virtual LabelsResource Labels { get; }

        /// <summary>The "labels" collection of methods.</summary>
        public class LabelsResource
        {
            private readonly IClientService service;

            public LabelsResource(IClientService service)
            {
                this.service = service;
            }

            /// <summary>Creates a new label.</summary>
            public virtual CreateRequest Create(Google.Apis.Gmail.v1.Data.Label body, string userId)
            {
                return new CreateRequest(service, body, userId);
            }

            /// <summary>Creates a new label.</summary>
            public class CreateRequest : GmailBaseServiceRequest<Google.Apis.Gmail.v1.Data.Label>
            {
                public CreateRequest(IClientService service, Google.Apis.Gmail.v1.Data.Label body, string userId) : base(service)
                {
                    UserId = userId;
                    Body = body;
                    InitParameters();
                }

                /// <summary>The user's email address. The special value `me` can be used to indicate the authenticated user.</summary>
                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; private set; }

                Google.Apis.Gmail.v1.Data.Label Body { get; set; }

                protected override object GetBody() => Body;

                public override string MethodName => "create";

                public override string HttpMethod => "POST";

                public override string RestPath => "gmail/v1/users/{userId}/labels";

                protected override void InitParameters()
                {
                    base.InitParameters();
                    RequestParameters.Add("userId", new Parameter
                    {
                        Name = "userId",
                        IsRequired = true,
                        ParameterType = "path",
                        DefaultValue = "me",
                        Pattern = null,
                    });
                }
            }

            /// <summary>Gets the specified label.</summary>
            public virtual GetRequest Get(string userId, string id)
            {
                return new GetRequest(service, userId, id);
            }

            /// <summary>Gets the specified label.</summary>
            public class GetRequest : GmailBaseServiceRequest<Google.Apis.Gmail.v1.Data.Label>
            {
                public GetRequest(IClientService service, string userId, string id) : base(service)
                {
                    UserId = userId;
                    Id = id;
                    InitParameters();
                }

                /// <summary>The user's email address. The special value `me` can be used to indicate the authenticated user.</summary>
                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; private set; }

                /// <summary>The ID of the label to retrieve.</summary>
                [RequestParameter("id", RequestParameterType.Path)]
                public virtual string Id { get; private set; }

                public override string MethodName => "get";

                public override string HttpMethod => "GET";

                public override string RestPath => "gmail/v1/users/{userId}/labels/{id}";

                protected override void InitParameters()
                {
                    base.InitParameters();
                    RequestParameters.Add("userId", new Parameter
                    {
                        Name = "userId",
                        IsRequired = true,
                        ParameterType = "path",
                        DefaultValue = "me",
                        Pattern = null,
                    });
                    RequestParameters.Add("id", new Parameter
                    {
                        Name = "id",
                        IsRequired = true,
                        ParameterType = "path",
                        DefaultValue = null,
                        Pattern = null,
                    });
                }
            }

            /// <summary>Lists all labels in the user's mailbox.</summary>
            public virtual ListRequest List(string userId)
            {
                return new ListRequest(service, userId);
            }

            /// <summary>Lists all labels in the user's mailbox.</summary>
            public class ListRequest : GmailBaseServiceRequest<Google.Apis.Gmail.v1.Data.ListLabelsResponse>
            {
                public ListRequest(IClientService service, string userId) : base(service)
                {
                    UserId = userId;
                    InitParameters();
                }

                /// <summary>The user's email address. The special value `me` can be used to indicate the authenticated user.</summary>
                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; private set; }

                public override string MethodName => "list";

                public override string HttpMethod => "GET";

                public override string RestPath => "gmail/v1/users/{userId}/labels";

                protected override void InitParameters()
                {
                    base.InitParameters();
                    RequestParameters.Add("userId", new Parameter
                    {
                        Name = "userId",
                        IsRequired = true,
                        ParameterType = "path",
                        DefaultValue = "me",
                        Pattern = null,
                    });
                }
            }
        }

        /// <summary>Gets the Messages resource.</summary>
        public virtual MessagesResource Messages { get; }

        /// <summary>The "messages" collection of methods.</summary>
        public class MessagesResource
        {
            private readonly IClientService service;

            public MessagesResource(IClientService service)
            {
                this.service = service;
            }

            /// <summary>Deletes many messages by message ID.</summary>
            public virtual BatchDeleteRequest BatchDelete(Google.Apis.Gmail.v1.Data.BatchDeleteMessagesRequest body, string userId)
            {
                return new BatchDeleteRequest(service, body, userId);
            }

            /// <summary>Deletes many messages by message ID.</summary>
            public class BatchDeleteRequest : GmailBaseServiceRequest<string>
            {
                public BatchDeleteRequest(IClientService service, Google.Apis.Gmail.v1.Data.BatchDeleteMessagesRequest body, string userId) : base(service)
                {
                    UserId = userId;
                    Body = body;
                    InitParameters();
                }

                /// <summary>The user's email address. The special value `me` can be used to indicate the authenticated user.</summary>
                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; private set; }

                Google.Apis.Gmail.v1.Data.BatchDeleteMessagesRequest Body { get; set; }

                protected override object GetBody() => Body;

                public override string MethodName => "batchDelete";

                public override string HttpMethod => "POST";

                public override string RestPath => "gmail/v1/users/{userId}/messages/batchDelete";

                protected override void InitParameters()
                {
                    base.InitParameters();
                    RequestParameters.Add("userId", new Parameter
                    {
                        Name = "userId",
                        IsRequired = true,
                        ParameterType = "path",
                        DefaultValue = "me",
                        Pattern = null,
                    });
                }
            }

            /// <summary>Gets the specified message.</summary>
            public virtual GetRequest Get(string userId, string id)
            {
                return new GetRequest(service, userId, id);
            }

            /// <summary>Gets the specified message.</summary>
            public class GetRequest : GmailBaseServiceRequest<Google.Apis.Gmail.v1.Data.Message>
            {
                public GetRequest(IClientService service, string userId, string id) : base(service)
                {
                    UserId = userId;
                    Id = id;
                    InitParameters();
                }

                /// <summary>The user's email address. The special value `me` can be used to indicate the authenticated user.</summary>
                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; private set; }

                /// <summary>The ID of the message to retrieve.</summary>
                [RequestParameter("id", RequestParameterType.Path)]
                public virtual string Id { get; private set; }

                /// <summary>The format to return the message in.</summary>
                [RequestParameter("format", RequestParameterType.Query)]
                public virtual System.Nullable<FormatEnum> Format { get; set; }

                /// <summary>The format to return the message in.</summary>
                public enum FormatEnum
                {
                    /// <summary>Returns only email message ID and labels; does not return the email headers, body, or payload.</summary>
                    [StringValue("minimal")]
                    Minimal = 0,

                    /// <summary>Returns the full email message data with body content in the `raw` field as a base64url encoded string.</summary>
                    [StringValue("raw")]
                    Raw = 2,
                }

                public override string MethodName => "get";

                public override string HttpMethod => "GET";

                public override string RestPath => "gmail/v1/users/{userId}/messages/{id}";

                protected override void InitParameters()
                {
                    base.InitParameters();
                    RequestParameters.Add("userId", new Parameter
                    {
                        Name = "userId",
                        IsRequired = true,
                        ParameterType = "path",
                        DefaultValue = "me",
                        Pattern = null,
                    });
                    RequestParameters.Add("id", new Parameter
                    {
                        Name = "id",
                        IsRequired = true,
                        ParameterType = "path",
                        DefaultValue = null,
                        Pattern = null,
                    });
                    RequestParameters.Add("format", new Parameter
                    {
                        Name = "format",
                        IsRequired = false,
                        ParameterType = "query",
                        DefaultValue = "full",
                        Pattern = null,
                    });
                }
            }

            /// <summary>Lists the messages in the user's mailbox.</summary>
            public virtual ListRequest List(string userId)
            {
                return new ListRequest(service, userId);
            }

            /// <summary>Lists the messages in the user's mailbox.</summary>
            public class ListRequest : GmailBaseServiceRequest<Google.Apis.Gmail.v1.Data.ListMessagesResponse>
            {
                public ListRequest(IClientService service, string userId) : base(service)
                {
                    UserId = userId;
                    InitParameters();
                }

                /// <summary>The user's email address. The special value `me` can be used to indicate the authenticated user.</summary>
                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; private set; }

                /// <summary>Only return messages with labels that match all of the specified label IDs.</summary>
                [RequestParameter("labelIds", RequestParameterType.Query)]
                public virtual Repeatable<string> LabelIds { get; set; }

                /// <summary>Maximum number of messages to return.</summary>
                [RequestParameter("maxResults", RequestParameterType.Query)]
                public virtual System.Nullable<long> MaxResults { get; set; }

                /// <summary>Page token to retrieve a specific page of results in the list.</summary>
                [RequestParameter("pageToken", RequestParameterType.Query)]
                public virtual string PageToken { get; set; }

                /// <summary>Only return messages matching the specified query. Supports the same query format as the Gmail search box.</summary>
                [RequestParameter("q", RequestParameterType.Query)]
                public virtual string Q { get; set; }

                public override string MethodName => "list";

                public override string HttpMethod => "GET";

                public override string RestPath => "gmail/v1/users/{userId}/messages";

                protected override void InitParameters()
                {
                    base.InitParameters();
                    RequestParameters.Add("userId", new Parameter
                    {
                        Name = "userId",
                        IsRequired = true,
                        ParameterType = "path",
                        DefaultValue = "me",
                        Pattern = null,
                    });
                    RequestParameters.Add("labelIds", new Parameter
                    {
                        Name = "labelIds",
                        IsRequired = false,
                        ParameterType = "query",
                        DefaultValue = null,
                        Pattern = null,
                    });
                    RequestParameters.Add("maxResults", new Parameter
                    {
                        Name = "maxResults",
                        IsRequired = false,
                        ParameterType = "query",
                        DefaultValue = "100",
                        Pattern = null,
                    });
                    RequestParameters.Add("pageToken", new Parameter
                    {
                        Name = "pageToken",
                        IsRequired = false,
                        ParameterType = "query",
                        DefaultValue = null,
                        Pattern = null,
                    });
                    RequestParameters.Add("q", new Parameter
                    {
                        Name = "q",
                        IsRequired = false,
                        ParameterType = "query",
                        DefaultValue = null,
                        Pattern = null,
                    });
                }
            }

            /// <summary>Modifies the labels on the specified message.</summary>
            public virtual ModifyRequest Modify(Google.Apis.Gmail.v1.Data.ModifyMessageRequest body, string userId, string id)
            {
                return new ModifyRequest(service, body, userId, id);
            }

            /// <summary>Modifies the labels on the specified message.</summary>
            public class ModifyRequest : GmailBaseServiceRequest<Google.Apis.Gmail.v1.Data.Message>
            {
                public ModifyRequest(IClientService service, Google.Apis.Gmail.v1.Data.ModifyMessageRequest body, string userId, string id) : base(service)
                {
                    UserId = userId;
                    Id = id;
                    Body = body;
                    InitParameters();
                }

                /// <summary>The user's email address. The special value `me` can be used to indicate the authenticated user.</summary>
                [RequestParameter("userId", RequestParameterType.Path)]
                public virtual string UserId { get; private set; }

                /// <summary>The ID of the message to modify.</summary>
                [RequestParameter("id", RequestParameterType.Path)]
                public virtual string Id { get; private set; }

                Google.Apis.Gmail.v1.Data.ModifyMessageRequest Body { get; set; }

                protected override object GetBody() => Body;

                public override string MethodName => "modify";

                public override string HttpMethod => "POST";

                public override string RestPath => "gmail/v1/users/{userId}/messages/{id}/modify";

                protected override void InitParameters()
                {
                    base.InitParameters();
                    RequestParameters.Add("userId", new Parameter
                    {
                        Name = "userId",
                        IsRequired = true,
                        ParameterType = "path",
                        DefaultValue = "me",
                        Pattern = null,
                    });
                    RequestParameters.Add("id", new Parameter
                    {
                        Name = "id",
                        IsRequired = true,
                        ParameterType = "path",
                        DefaultValue = null,
                        Pattern = null,
                    });
                }
            }
        }

        /// <summary>Gets the current user's Gmail profile.</summary>
        public virtual GetProfileRequest GetProfile(string userId)
        {
            return new GetProfileRequest(service, userId);
        }

        /// <summary>Gets the current user's Gmail profile.</summary>
        public class GetProfileRequest : GmailBaseServiceRequest<Google.Apis.Gmail.v1.Data.Profile>
        {
            public GetProfileRequest(IClientService service, string userId) : base(service)
            {
                UserId = userId;
                InitParameters();
            }

            /// <summary>The user's email address. The special value `me` can be used to indicate the authenticated user.</summary>
            [RequestParameter("userId", RequestParameterType.Path)]
            public virtual string UserId { get; private set; }

            public override string MethodName => "getProfile";

            public override string HttpMethod => "GET";

            public override string RestPath => "gmail/v1/users/{userId}/profile";

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("userId", new Parameter
                {
                    Name = "userId",
                    IsRequired = true,
                    ParameterType = "path",
                    DefaultValue = "me",
                    Pattern = null,
                });
            }
        }
    }
}
