using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using System.Xml.Linq;
using MimeKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudStandIn
{
    /// <summary>
    /// The Microsoft part of the stand-in server, on the same mail store:
    /// - Graph v1.0 mail (/v1.0/me/...) for the account of the request's bearer token: mail folders
    ///   (a folder's id is its name; "inbox", "deleteditems" and the other well-known names work too),
    ///   a folder's messages ($select, $top, $skip, $orderby, $search, $count; each option at most
    ///   once, as Graph wants), delta ($skiptoken pages, then a deltaLink whose $deltaToken is the
    ///   Store's change sequence), a message, its MIME content ($value), delete and move.
    /// - Exchange Web Services (SOAP 1.1, POST /EWS/Exchange.asmx) for the HTTP Basic user, whose
    ///   password is Store.values["ews_user:&lt;user&gt;"] or the user's entry in ews_users.json
    ///   ({"user": "password"}) in the data folder. The user's mailbox is the account of the same name
    ///   (without a "DOMAIN\" part); a shared mailbox is another account, public folders are the
    ///   folders of the account "public". FindItem, GetFolder, FindFolder, CreateFolder,
    ///   SyncFolderItems, GetItem (with MimeContent), DeleteItem and MoveItem. A folder id is
    ///   "&lt;account&gt;|&lt;folder&gt;" ("&lt;account&gt;|" is the message folder root), an item id
    ///   the Store id, a sync state the folder id and the Store's change sequence.
    /// </summary>
    internal static class Microsoft
    {
        public const string PUBLIC_FOLDERS_ACCOUNT = "public";

        static readonly Dictionary<string, string> well_known_folders = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "inbox", Store.INBOX }, { "deleteditems", "Deleted Items" }, { "sentitems", "Sent Items" },
            { "drafts", "Drafts" }, { "junkemail", "Junk Email" }, { "archive", "Archive" },
        };

        public static bool Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (path.StartsWith("/v1.0/me/"))
            {
                Graph(context);
                return true;
            }
            if (path.Equals("/EWS/Exchange.asmx", StringComparison.OrdinalIgnoreCase) && context.Request.HttpMethod == "POST")
            {
                Ews(context);
                return true;
            }
            return false;
        }

        // ---- the mail store, as both services see it ----

        static string MailFolder()
        {
            return Path.Combine(Store.data_folder, "mail");
        }

        static bool SameFolder(string a, string b)
        {
            return a != null && b != null && a.Equals(b, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>The account's folder of that name as the store spells it, or null.</summary>
        static string ExistingFolder(string account, string name)
        {
            string account_dir = Path.Combine(MailFolder(), account);
            if (!Directory.Exists(account_dir))
                return null;
            return Directory.GetDirectories(account_dir).Select(Path.GetFileName).FirstOrDefault(f => SameFolder(f, name));
        }

        /// <summary>The folders of an account; a mailbox always has its inbox, the public folders need not.</summary>
        static List<string> ChildFolders(string account)
        {
            if (account != PUBLIC_FOLDERS_ACCOUNT)
                return Store.Folders(account);
            string account_dir = Path.Combine(MailFolder(), account);
            return Directory.Exists(account_dir) ? Directory.GetDirectories(account_dir).Select(Path.GetFileName).OrderBy(f => f).ToList() : new List<string>();
        }

        static string DisplayName(string folder)
        {
            return folder == Store.INBOX ? "Inbox" : folder;
        }

        /// <summary>A message of any account (EWS item ids are unique in the store).</summary>
        static Store.MailItem FindAnywhere(string id)
        {
            foreach (string account_dir in Directory.GetDirectories(MailFolder()))
            {
                Store.MailItem item = Store.Find(Path.GetFileName(account_dir), id);
                if (item != null)
                    return item;
            }
            return null;
        }

        /// <summary>
        /// The arrivals in (true) and departures from (false) a folder after the sequence number
        /// "after", oldest first: mail added or moved there, and mail removed or moved away.
        /// </summary>
        static List<KeyValuePair<Store.Change, bool>> FolderEvents(string account, string folder, long after)
        {
            var events = new List<KeyValuePair<Store.Change, bool>>();
            var folder_of = new Dictionary<string, string>();
            foreach (Store.Change change in Store.ChangesSince(account, 0))
            {
                string before;
                folder_of.TryGetValue(change.id, out before);
                if (change.kind == "removed")
                    before = change.folder;
                string now = change.kind == "removed" ? null : change.folder;
                folder_of[change.id] = now;
                if (change.sequence <= after)
                    continue;
                if (!SameFolder(before, folder) && SameFolder(now, folder))
                    events.Add(new KeyValuePair<Store.Change, bool>(change, true));
                else if (SameFolder(before, folder) && !SameFolder(now, folder))
                    events.Add(new KeyValuePair<Store.Change, bool>(change, false));
            }
            return events;
        }

        static MimeMessage Parse(Store.MailItem item)
        {
            return MimeMessage.Load(item.path);
        }

        static DateTime SentTime(MimeMessage message, Store.MailItem item)
        {
            return message.Date == DateTimeOffset.MinValue ? item.time : message.Date.UtcDateTime;
        }

        /// <summary>The Message-ID; like Exchange, one is made up for mail without it.</summary>
        static string InternetMessageId(MimeMessage message, Store.MailItem item)
        {
            return "<" + (message.MessageId ?? item.id + "@127.0.0.1") + ">";
        }

        static bool Matches(MimeMessage message, string search)
        {
            search = search.Trim().Trim('"').Trim();
            string text = (message.Subject ?? "") + "\n" + message.From.ToString() + "\n" + (message.TextBody ?? "");
            return text.IndexOf(search, StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // ---- Graph ----

        static void GraphError(HttpListenerContext context, int status, string code, string message)
        {
            Http.WriteJson(context, status, new { error = new { code = code, message = message } });
        }

        static void Graph(HttpListenerContext context)
        {
            string account = Store.AccountOf(context);
            if (account == null)
            {
                GraphError(context, 401, "InvalidAuthenticationToken", "Access token is empty, expired or not valid.");
                return;
            }
            string raw_url = context.Request.RawUrl;
            int query_start = raw_url.IndexOf('?');
            // After "v1.0" and "me".
            string[] segments = (query_start < 0 ? raw_url : raw_url.Substring(0, query_start)).Trim('/').Split('/').Skip(2).Select(Uri.UnescapeDataString).ToArray();
            // Option names without '$', in lower case.
            var query = new Dictionary<string, string>();
            foreach (string pair in (query_start < 0 ? "" : raw_url.Substring(query_start + 1)).Split(new char[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                string name = HttpUtility.UrlDecode(equals < 0 ? pair : pair.Substring(0, equals)).TrimStart('$').ToLowerInvariant();
                if (query.ContainsKey(name))
                {
                    GraphError(context, 400, "BadRequest", "Query option '" + name + "' was specified more than once, but it must be specified at most once.");
                    return;
                }
                query[name] = equals < 0 ? "" : HttpUtility.UrlDecode(pair.Substring(equals + 1));
            }
            string method = context.Request.HttpMethod;
            int count = segments.Length;

            if (count >= 1 && segments[0] == "mailFolders" && method == "GET")
            {
                if (count == 1)
                {
                    GraphFolders(context, account, query);
                    return;
                }
                string folder = GraphFolder(account, segments[1]);
                if (folder == null)
                {
                    GraphError(context, 404, "ErrorItemNotFound", "The specified object was not found in the store.");
                    return;
                }
                if (count == 2)
                {
                    Http.WriteJson(context, 200, FolderJson(account, folder));
                    return;
                }
                if (count == 3 && segments[2] == "messages")
                {
                    GraphMessages(context, account, folder, query);
                    return;
                }
                if (count == 4 && segments[2] == "messages" && segments[3] == "delta")
                {
                    GraphDelta(context, account, folder, query);
                    return;
                }
            }
            if (count >= 2 && segments[0] == "messages")
            {
                Store.MailItem item = Store.Find(account, segments[1]);
                if (item == null)
                {
                    GraphError(context, 404, "ErrorItemNotFound", "The specified object was not found in the store.");
                    return;
                }
                if (count == 2 && method == "GET")
                {
                    Http.WriteJson(context, 200, Select(MessageJson(item), query));
                    return;
                }
                if (count == 2 && method == "DELETE")
                {
                    Store.Delete(item);
                    context.Response.StatusCode = 204;
                    context.Response.OutputStream.Close();
                    return;
                }
                if (count == 3 && segments[2] == "$value" && method == "GET")
                {
                    Http.Write(context, 200, "text/plain", File.ReadAllBytes(item.path));
                    return;
                }
                if (count == 3 && segments[2] == "move" && method == "POST")
                {
                    JObject body = JObject.Parse(Http.ReadBodyText(context));
                    string destination = GraphFolder(account, (string)body["destinationId"] ?? "");
                    if (destination == null)
                    {
                        GraphError(context, 400, "ErrorInvalidIdMalformed", "Id is malformed.");
                        return;
                    }
                    Store.Move(item, destination);
                    Http.WriteJson(context, 201, MessageJson(Store.Find(account, item.id)));
                    return;
                }
            }
            GraphError(context, 400, "BadRequest", "Unsupported request: " + method + " " + context.Request.Url.AbsolutePath);
        }

        /// <summary>The folder of a Graph folder id (its name, or a well-known name), or null.</summary>
        static string GraphFolder(string account, string id)
        {
            string existing = ExistingFolder(account, id);
            if (existing != null)
                return existing;
            string well_known;
            if (well_known_folders.TryGetValue(id, out well_known))
                return ExistingFolder(account, well_known) ?? well_known;
            return null;
        }

        static JObject FolderJson(string account, string folder)
        {
            return new JObject(
                new JProperty("id", folder),
                new JProperty("displayName", DisplayName(folder)),
                new JProperty("parentFolderId", "msgfolderroot"),
                new JProperty("childFolderCount", 0),
                new JProperty("totalItemCount", Store.Messages(account, folder).Count));
        }

        static void GraphFolders(HttpListenerContext context, string account, Dictionary<string, string> query)
        {
            List<string> folders = Store.Folders(account);
            int top = query.ContainsKey("top") ? int.Parse(query["top"]) : 10;
            int skip = query.ContainsKey("skip") ? int.Parse(query["skip"]) : 0;
            var answer = new JObject(new JProperty("value", new JArray(folders.Skip(skip).Take(top).Select(f => FolderJson(account, f)))));
            if (skip + top < folders.Count)
                answer["@odata.nextLink"] = Http.base_address + "/v1.0/me/mailFolders?$top=" + top + "&$skip=" + (skip + top);
            Http.WriteJson(context, 200, answer);
        }

        static string Iso(DateTime time)
        {
            return time.ToUniversalTime().ToString("yyyy-MM-ddTHH:mm:ss'Z'");
        }

        static JObject Recipient(MailboxAddress address)
        {
            return new JObject(new JProperty("emailAddress", new JObject(
                new JProperty("name", string.IsNullOrEmpty(address.Name) ? address.Address : address.Name),
                new JProperty("address", address.Address))));
        }

        static JObject MessageJson(Store.MailItem item)
        {
            MimeMessage message = Parse(item);
            MailboxAddress from = message.From.Mailboxes.FirstOrDefault();
            return new JObject(
                new JProperty("id", item.id),
                new JProperty("subject", message.Subject ?? ""),
                new JProperty("sentDateTime", Iso(SentTime(message, item))),
                new JProperty("receivedDateTime", Iso(item.time)),
                new JProperty("from", from == null ? null : Recipient(from)),
                new JProperty("toRecipients", new JArray(message.To.Mailboxes.Select(Recipient))),
                new JProperty("ccRecipients", new JArray(message.Cc.Mailboxes.Select(Recipient))),
                new JProperty("internetMessageId", InternetMessageId(message, item)),
                new JProperty("parentFolderId", item.folder),
                new JProperty("bodyPreview", (message.TextBody ?? "").Length > 255 ? message.TextBody.Substring(0, 255) : message.TextBody ?? ""));
        }

        /// <summary>Keeps the id and the $select properties (all when there is no $select).</summary>
        static JObject Select(JObject message, Dictionary<string, string> query)
        {
            string select;
            if (!query.TryGetValue("select", out select))
                return message;
            var names = new HashSet<string>(select.Split(',').Select(s => s.Trim()), StringComparer.OrdinalIgnoreCase) { "id" };
            return new JObject(message.Properties().Where(p => names.Contains(p.Name)));
        }

        static void GraphMessages(HttpListenerContext context, string account, string folder, Dictionary<string, string> query)
        {
            if (query.ContainsKey("search") && query.ContainsKey("orderby"))
            {
                GraphError(context, 400, "ErrorInvalidUrlQuery", "The query parameter 'OrderBy' is invalid with $search.");
                return;
            }
            // Newest first unless $orderby says otherwise.
            List<Store.MailItem> items = Store.Messages(account, folder);
            items.Reverse();
            List<JObject> messages = new List<JObject>();
            foreach (Store.MailItem item in items)
            {
                if (query.ContainsKey("search") && !Matches(Parse(item), query["search"]))
                    continue;
                messages.Add(MessageJson(item));
            }
            if (query.ContainsKey("orderby"))
            {
                string[] order = query["orderby"].Trim().Split(' ');
                string json_path = order[0].Replace('/', '.');
                Func<JObject, string> key = m => (string)m.SelectToken(json_path) ?? "";
                bool descending = order.Length > 1 && order[1].Equals("desc", StringComparison.OrdinalIgnoreCase);
                messages = (descending ? messages.OrderByDescending(key, StringComparer.OrdinalIgnoreCase) : messages.OrderBy(key, StringComparer.OrdinalIgnoreCase)).ToList();
            }
            int top = query.ContainsKey("top") ? Math.Min(int.Parse(query["top"]), 1000) : 10;
            int skip = query.ContainsKey("skip") ? int.Parse(query["skip"]) : 0;
            var answer = new JObject(new JProperty("@odata.context", Http.base_address + "/v1.0/$metadata#users('me')/mailFolders('" + folder + "')/messages"));
            if (query.ContainsKey("count") && query["count"] == "true")
                answer["@odata.count"] = messages.Count;
            answer["value"] = new JArray(messages.Skip(skip).Take(top).Select(m => Select(m, query)));
            if (skip + top < messages.Count)
            {
                var next = new Dictionary<string, string>(query);
                next["skip"] = (skip + top).ToString();
                answer["@odata.nextLink"] = Http.base_address + "/v1.0/me/mailFolders/" + Uri.EscapeDataString(folder) + "/messages?"
                    + string.Join("&", next.Select(o => "$" + o.Key + "=" + Uri.EscapeDataString(o.Value)));
            }
            Http.WriteJson(context, 200, answer);
        }

        /// <summary>
        /// Message delta: without a token, every message of the folder; with $deltaToken, those that
        /// arrived since (and "@removed" for those that left). Pages of Prefer odata.maxpagesize
        /// (10 by default) carry a $skiptoken "from.to.offset"; the last one the deltaLink.
        /// </summary>
        static void GraphDelta(HttpListenerContext context, string account, string folder, Dictionary<string, string> query)
        {
            long from = -1, to, offset = 0, current = Store.CurrentSequence;
            if (query.ContainsKey("skiptoken"))
            {
                string[] parts = query["skiptoken"].Split('.');
                if (parts.Length != 3 || !long.TryParse(parts[0], out from) || !long.TryParse(parts[1], out to) || !long.TryParse(parts[2], out offset) || to > current)
                {
                    GraphError(context, 400, "SyncStateNotFound", "InvalidSkipTokenParameter");
                    return;
                }
            }
            else if (query.ContainsKey("deltatoken"))
            {
                if (!long.TryParse(query["deltatoken"], out from) || from < 0 || from > current)
                {
                    GraphError(context, 400, "SyncStateNotFound", "InvalidDeltaTokenParameter");
                    return;
                }
                to = current;
            }
            else
                to = current;

            var entries = new List<JObject>();
            if (from < 0)
            {
                foreach (Store.MailItem item in Store.Messages(account, folder).Where(m => m.sequence_added <= to))
                    entries.Add(Select(MessageJson(item), query));
            }
            else
            {
                // The last change of each message counts: there now, or gone.
                var last = new Dictionary<string, KeyValuePair<Store.Change, bool>>();
                foreach (var change in FolderEvents(account, folder, from).Where(e => e.Key.sequence <= to))
                {
                    last.Remove(change.Key.id);
                    last[change.Key.id] = change;
                }
                foreach (var change in last.Values.OrderBy(e => e.Key.sequence))
                {
                    Store.MailItem item = change.Value ? Store.Find(account, change.Key.id) : null;
                    if (item != null && SameFolder(item.folder, folder))
                        entries.Add(Select(MessageJson(item), query));
                    else
                        entries.Add(new JObject(new JProperty("id", change.Key.id), new JProperty("@removed", new JObject(new JProperty("reason", "deleted")))));
                }
            }

            int page_size = 10;
            string prefer = string.Join(",", context.Request.Headers.GetValues("Prefer") ?? new string[0]);
            foreach (string preference in prefer.Split(','))
                if (preference.Trim().StartsWith("odata.maxpagesize="))
                    page_size = int.Parse(preference.Trim().Substring("odata.maxpagesize=".Length));
            string link = Http.base_address + "/v1.0/me/mailFolders/" + Uri.EscapeDataString(folder) + "/messages/delta?";
            var answer = new JObject(new JProperty("value", new JArray(entries.Skip((int)offset).Take(page_size))));
            if (offset + page_size < entries.Count)
                answer["@odata.nextLink"] = link + "$skiptoken=" + from + "." + to + "." + (offset + page_size);
            else
                answer["@odata.deltaLink"] = link + "$deltaToken=" + to;
            Http.WriteJson(context, 200, answer);
        }

        // ---- Exchange Web Services ----

        static readonly XNamespace S = "http://schemas.xmlsoap.org/soap/envelope/";
        static readonly XNamespace T = "http://schemas.microsoft.com/exchange/services/2006/types";
        static readonly XNamespace M = "http://schemas.microsoft.com/exchange/services/2006/messages";
        static readonly XNamespace E = "http://schemas.microsoft.com/exchange/services/2006/errors";

        /// <summary>An error that fails the whole request (a SOAP fault).</summary>
        class EwsFault : Exception
        {
            public readonly string code;
            public EwsFault(string code, string message) : base(message) { this.code = code; }
        }

        /// <summary>An error answered in the operation's response message.</summary>
        class EwsError : Exception
        {
            public readonly string code;
            public EwsError(string code, string message) : base(message) { this.code = code; }
        }

        /// <summary>A mailbox folder: folder null is the account's message folder root.</summary>
        class EwsFolder
        {
            public string account;
            public string folder;
            public string Id { get { return account + "|" + (folder ?? ""); } }
        }

        static string PasswordOf(string user)
        {
            string password;
            if (Store.values.TryGetValue("ews_user:" + user, out password))
                return password;
            string users_file = Path.Combine(Store.data_folder, "ews_users.json");
            if (!File.Exists(users_file))
                return null;
            var users = JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(users_file));
            return users.TryGetValue(user, out password) ? password : null;
        }

        static void Ews(HttpListenerContext context)
        {
            string user = null, password = null;
            string authorization = context.Request.Headers["Authorization"] ?? "";
            if (authorization.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
            {
                string pair = Encoding.UTF8.GetString(Convert.FromBase64String(authorization.Substring(6).Trim()));
                int colon = pair.IndexOf(':');
                if (colon > 0)
                {
                    user = pair.Substring(0, colon);
                    password = pair.Substring(colon + 1);
                }
            }
            if (user == null || PasswordOf(user) == null || PasswordOf(user) != password)
            {
                context.Response.AddHeader("WWW-Authenticate", "Basic realm=\"127.0.0.1\"");
                Http.WriteText(context, 401, "text/html", "<html><body>401 Unauthorized</body></html>");
                return;
            }
            string account = user.Substring(user.LastIndexOf('\\') + 1);

            XElement body;
            try
            {
                XDocument request = XDocument.Parse(Http.ReadBodyText(context));
                XElement operation = request.Root.Element(S + "Body").Elements().First();
                XElement version = request.Root.Element(S + "Header") == null ? null : request.Root.Element(S + "Header").Element(T + "RequestServerVersion");
                bool exchange_2007 = version == null || (string)version.Attribute("Version") == "Exchange2007_SP1";
                List<XElement> messages;
                switch (operation.Name == M + operation.Name.LocalName ? operation.Name.LocalName : "")
                {
                    case "FindItem": messages = FindItem(account, operation); break;
                    case "FindFolder": messages = FindFolder(account, operation); break;
                    case "GetFolder": messages = GetFolder(account, operation); break;
                    case "CreateFolder": messages = CreateFolder(account, operation); break;
                    case "SyncFolderItems": messages = SyncFolderItems(account, operation, exchange_2007); break;
                    case "GetItem": messages = GetItem(operation); break;
                    case "DeleteItem": messages = DeleteItem(operation); break;
                    case "MoveItem": messages = MoveItem(account, operation); break;
                    default: throw new EwsFault("ErrorInvalidRequest", "The request is invalid.");
                }
                body = new XElement(M + (operation.Name.LocalName + "Response"), new XElement(M + "ResponseMessages", messages));
            }
            catch (Exception e)
            {
                EwsFault fault = e as EwsFault ?? new EwsFault("ErrorSchemaValidation", "The request failed schema validation: " + e.Message);
                XDocument answer = new XDocument(new XDeclaration("1.0", "utf-8", null),
                    new XElement(S + "Envelope", new XAttribute(XNamespace.Xmlns + "s", S.NamespaceName),
                        new XElement(S + "Body", new XElement(S + "Fault",
                            new XElement("faultcode", new XAttribute(XNamespace.Xmlns + "a", T.NamespaceName), "a:" + fault.code),
                            new XElement("faultstring", new XAttribute(XNamespace.Xml + "lang", "en-US"), fault.Message),
                            new XElement("detail",
                                new XElement(E + "ResponseCode", fault.code),
                                new XElement(E + "Message", fault.Message))))));
                Http.WriteText(context, 500, "text/xml; charset=utf-8", answer.Declaration + answer.ToString(SaveOptions.DisableFormatting));
                return;
            }
            XDocument envelope = new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement(S + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "s", S.NamespaceName),
                    new XAttribute(XNamespace.Xmlns + "m", M.NamespaceName),
                    new XAttribute(XNamespace.Xmlns + "t", T.NamespaceName),
                    new XElement(S + "Header", new XElement(T + "ServerVersionInfo",
                        new XAttribute("MajorVersion", 15), new XAttribute("MinorVersion", 1), new XAttribute("MajorBuildNumber", 2507),
                        new XAttribute("MinorBuildNumber", 6), new XAttribute("Version", "V2017_07_11"))),
                    new XElement(S + "Body", body)));
            Http.WriteText(context, 200, "text/xml; charset=utf-8", envelope.Declaration + envelope.ToString(SaveOptions.DisableFormatting));
        }

        /// <summary>Runs one part of an operation; an EwsError becomes an error response message.</summary>
        static XElement Respond(string name, Func<object[]> content)
        {
            try
            {
                return new XElement(M + name, new XAttribute("ResponseClass", "Success"), new XElement(M + "ResponseCode", "NoError"), content());
            }
            catch (EwsError e)
            {
                return new XElement(M + name, new XAttribute("ResponseClass", "Error"),
                    new XElement(M + "MessageText", e.Message), new XElement(M + "ResponseCode", e.code), new XElement(M + "DescriptiveLinkKey", 0));
            }
        }

        static EwsError FolderNotFound()
        {
            return new EwsError("ErrorFolderNotFound", "The specified folder could not be found in the store.");
        }

        static EwsError ItemNotFound()
        {
            return new EwsError("ErrorItemNotFound", "The specified object was not found in the store.");
        }

        /// <summary>The folder of a t:FolderId or t:DistinguishedFolderId (in the user's mailbox unless it names one).</summary>
        static EwsFolder ResolveFolder(string account, XElement id)
        {
            if (id.Name == T + "DistinguishedFolderId")
            {
                XElement mailbox = id.Element(T + "Mailbox");
                string owner = mailbox == null ? account : ((string)mailbox.Element(T + "EmailAddress") ?? "").Trim();
                if (!owner.Equals(account, StringComparison.OrdinalIgnoreCase) && !Directory.Exists(Path.Combine(MailFolder(), owner)))
                    throw new EwsError("ErrorNonExistentMailbox", "The SMTP address has no mailbox associated with it.");
                string name = (string)id.Attribute("Id");
                if (name == "msgfolderroot" || name == "root")
                    return new EwsFolder() { account = owner };
                if (name == "publicfoldersroot")
                    return new EwsFolder() { account = PUBLIC_FOLDERS_ACCOUNT };
                string folder;
                if (!well_known_folders.TryGetValue(name, out folder))
                    throw FolderNotFound();
                Store.CreateFolder(owner, ExistingFolder(owner, folder) ?? folder);
                return new EwsFolder() { account = owner, folder = ExistingFolder(owner, folder) };
            }
            if (id.Name == T + "FolderId")
            {
                string value = (string)id.Attribute("Id") ?? "";
                int bar = value.IndexOf('|');
                if (bar <= 0)
                    throw new EwsError("ErrorInvalidIdMalformed", "Id is malformed.");
                var found = new EwsFolder() { account = value.Substring(0, bar) };
                if (bar < value.Length - 1)
                {
                    found.folder = ExistingFolder(found.account, value.Substring(bar + 1));
                    if (found.folder == null)
                        throw FolderNotFound();
                }
                else if (!Directory.Exists(Path.Combine(MailFolder(), found.account)) && found.account != PUBLIC_FOLDERS_ACCOUNT)
                    throw FolderNotFound();
                return found;
            }
            throw new EwsFault("ErrorSchemaValidation", "The request failed schema validation: unexpected element " + id.Name.LocalName + ".");
        }

        /// <summary>The base shape (IdOnly or AllProperties) and the FieldURIs / extended property tags asked for.</summary>
        class Shape
        {
            public bool all;
            public HashSet<string> fields = new HashSet<string>();

            public Shape(XElement shape)
            {
                all = (string)shape.Element(T + "BaseShape") != "IdOnly";
                XElement additional = shape.Element(T + "AdditionalProperties");
                if (additional == null)
                    return;
                foreach (XElement property in additional.Elements())
                {
                    if (property.Name == T + "FieldURI")
                        fields.Add((string)property.Attribute("FieldURI"));
                    else if (property.Name == T + "ExtendedFieldURI")
                        fields.Add("0x" + Convert.ToInt32(((string)property.Attribute("PropertyTag")).Substring(2), 16).ToString("x") + ":" + (string)property.Attribute("PropertyType"));
                }
            }

            public bool Has(string field)
            {
                return all || fields.Contains(field);
            }
        }

        static XElement FolderXml(EwsFolder folder, Shape shape)
        {
            string name = folder.folder == null ? (folder.account == PUBLIC_FOLDERS_ACCOUNT ? "IPM_SUBTREE" : "Top of Information Store") : DisplayName(folder.folder);
            XElement element = new XElement(T + "Folder", new XElement(T + "FolderId", new XAttribute("Id", folder.Id), new XAttribute("ChangeKey", "1")));
            if (shape.Has("folder:DisplayName"))
                element.Add(new XElement(T + "DisplayName", name));
            if (shape.Has("folder:TotalCount"))
                element.Add(new XElement(T + "TotalCount", folder.folder == null ? 0 : Store.Messages(folder.account, folder.folder).Count));
            if (shape.Has("folder:ChildFolderCount"))
                element.Add(new XElement(T + "ChildFolderCount", folder.folder == null ? ChildFolders(folder.account).Count : 0));
            return element;
        }

        static XElement ItemXml(Store.MailItem item, Shape shape)
        {
            MimeMessage message = Parse(item);
            MailboxAddress from = message.From.Mailboxes.FirstOrDefault();
            XElement element = new XElement(T + "Message");
            // MimeContent only when asked for by name, as Exchange does.
            if (shape.fields.Contains("item:MimeContent"))
                element.Add(new XElement(T + "MimeContent", new XAttribute("CharacterSet", "UTF-8"), Convert.ToBase64String(File.ReadAllBytes(item.path))));
            element.Add(new XElement(T + "ItemId", new XAttribute("Id", item.id), new XAttribute("ChangeKey", "1")));
            if (shape.Has("item:ParentFolderId"))
                element.Add(new XElement(T + "ParentFolderId", new XAttribute("Id", item.account + "|" + item.folder), new XAttribute("ChangeKey", "1")));
            if (shape.Has("item:Subject"))
                element.Add(new XElement(T + "Subject", message.Subject ?? ""));
            if (shape.Has("item:DateTimeReceived"))
                element.Add(new XElement(T + "DateTimeReceived", Iso(item.time)));
            if (shape.Has("item:DateTimeSent"))
                element.Add(new XElement(T + "DateTimeSent", Iso(SentTime(message, item))));
            if (shape.fields.Contains("0xc1a:String") && from != null)
                element.Add(new XElement(T + "ExtendedProperty",
                    new XElement(T + "ExtendedFieldURI", new XAttribute("PropertyTag", "0xc1a"), new XAttribute("PropertyType", "String")),
                    new XElement(T + "Value", from.Address)));
            if (shape.Has("message:From") && from != null)
                element.Add(new XElement(T + "From", new XElement(T + "Mailbox",
                    new XElement(T + "Name", from.Name ?? ""), new XElement(T + "EmailAddress", from.Address), new XElement(T + "RoutingType", "SMTP"))));
            if (shape.Has("message:InternetMessageId"))
                element.Add(new XElement(T + "InternetMessageId", InternetMessageId(message, item)));
            return element;
        }

        static XElement RootFolder(int offset, int shown, int total, XElement content)
        {
            return new XElement(M + "RootFolder", new XAttribute("IndexedPagingOffset", offset + shown), new XAttribute("TotalItemsInView", total),
                new XAttribute("IncludesLastItemInRange", offset + shown >= total ? "true" : "false"), content);
        }

        static List<XElement> FindItem(string account, XElement operation)
        {
            return new List<XElement>() { Respond("FindItemResponseMessage", () =>
            {
                Shape shape = new Shape(operation.Element(M + "ItemShape"));
                EwsFolder folder = ResolveFolder(account, operation.Element(M + "ParentFolderIds").Elements().First());
                List<Store.MailItem> items = folder.folder == null ? new List<Store.MailItem>() : Store.Messages(folder.account, folder.folder);
                // Newest first unless a sort order says otherwise.
                items.Reverse();
                string search = (string)operation.Element(M + "QueryString");
                if (!string.IsNullOrWhiteSpace(search))
                    items = items.Where(i => Matches(Parse(i), search)).ToList();
                XElement sort = operation.Element(M + "SortOrder");
                if (sort != null)
                {
                    XElement order = sort.Elements(T + "FieldOrder").First();
                    XElement field = order.Elements().First();
                    string uri = field.Name == T + "FieldURI" ? (string)field.Attribute("FieldURI") : "0x" + Convert.ToInt32(((string)field.Attribute("PropertyTag")).Substring(2), 16).ToString("x");
                    Func<Store.MailItem, IComparable> key;
                    if (uri == "item:DateTimeReceived")
                        key = i => i.sequence_added;
                    else if (uri == "item:DateTimeSent")
                        key = i => SentTime(Parse(i), i);
                    else if (uri == "item:Subject")
                        key = i => (Parse(i).Subject ?? "").ToLowerInvariant();
                    else if (uri == "0xc1a")
                        key = i => Parse(i).From.Mailboxes.Select(a => a.Address.ToLowerInvariant()).FirstOrDefault() ?? "";
                    else
                        throw new EwsError("ErrorInvalidPropertyForOperation", "This property is not valid for sorting: " + uri + ".");
                    items = ((string)order.Attribute("Order") == "Descending" ? items.OrderByDescending(key) : items.OrderBy(key)).ToList();
                }
                XElement view = operation.Element(M + "IndexedPageItemView");
                int offset = (int)view.Attribute("Offset");
                List<Store.MailItem> page = items.Skip(offset).Take((int?)view.Attribute("MaxEntriesReturned") ?? int.MaxValue).ToList();
                return new object[] { RootFolder(offset, page.Count, items.Count, new XElement(T + "Items", page.Select(i => ItemXml(i, shape)))) };
            }) };
        }

        static List<XElement> FindFolder(string account, XElement operation)
        {
            return new List<XElement>() { Respond("FindFolderResponseMessage", () =>
            {
                Shape shape = new Shape(operation.Element(M + "FolderShape"));
                EwsFolder parent = ResolveFolder(account, operation.Element(M + "ParentFolderIds").Elements().First());
                // Mail folders are one level deep: a deep search finds what a shallow one does.
                List<EwsFolder> folders = parent.folder != null ? new List<EwsFolder>()
                    : ChildFolders(parent.account).Select(f => new EwsFolder() { account = parent.account, folder = f }).ToList();
                XElement restriction = operation.Element(M + "Restriction");
                if (restriction != null)
                {
                    XElement equal = restriction.Element(T + "IsEqualTo");
                    if (equal == null || (string)equal.Element(T + "FieldURI").Attribute("FieldURI") != "folder:DisplayName")
                        throw new EwsError("ErrorUnsupportedPathForQuery", "The property path is not supported for the requested search.");
                    string value = (string)equal.Element(T + "FieldURIOrConstant").Element(T + "Constant").Attribute("Value");
                    folders = folders.Where(f => DisplayName(f.folder).Equals(value, StringComparison.OrdinalIgnoreCase)).ToList();
                }
                XElement view = operation.Element(M + "IndexedPageFolderView");
                int offset = (int)view.Attribute("Offset");
                List<EwsFolder> page = folders.Skip(offset).Take((int?)view.Attribute("MaxEntriesReturned") ?? int.MaxValue).ToList();
                return new object[] { RootFolder(offset, page.Count, folders.Count, new XElement(T + "Folders", page.Select(f => FolderXml(f, shape)))) };
            }) };
        }

        static List<XElement> GetFolder(string account, XElement operation)
        {
            Shape shape = new Shape(operation.Element(M + "FolderShape"));
            return operation.Element(M + "FolderIds").Elements().Select(id => Respond("GetFolderResponseMessage", () =>
                new object[] { new XElement(M + "Folders", FolderXml(ResolveFolder(account, id), shape)) })).ToList();
        }

        static List<XElement> CreateFolder(string account, XElement operation)
        {
            EwsFolder parent = null;
            EwsError parent_error = null;
            try
            {
                parent = ResolveFolder(account, operation.Element(M + "ParentFolderId").Elements().First());
            }
            catch (EwsError e)
            {
                parent_error = e;
            }
            return operation.Element(M + "Folders").Elements().Select(folder => Respond("CreateFolderResponseMessage", () =>
            {
                if (parent_error != null)
                    throw parent_error;
                string name = ((string)folder.Element(T + "DisplayName") ?? "").Trim();
                if (parent.folder != null)
                    throw new EwsError("ErrorInvalidParentFolder", "Mail folders can only be created in the message folder root here.");
                if (name.Length == 0 || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Contains("|"))
                    throw new EwsError("ErrorInvalidFolderTypeForOperation", "The folder name is not valid.");
                if (ExistingFolder(parent.account, name) != null || (name.Equals("Inbox", StringComparison.OrdinalIgnoreCase) && parent.account != PUBLIC_FOLDERS_ACCOUNT))
                    throw new EwsError("ErrorFolderExists", "A folder with the specified name already exists.");
                Store.CreateFolder(parent.account, name);
                return new object[] { new XElement(M + "Folders", new XElement(T + "Folder",
                    new XElement(T + "FolderId", new XAttribute("Id", new EwsFolder() { account = parent.account, folder = name }.Id), new XAttribute("ChangeKey", "1")))) };
            })).ToList();
        }

        static string SyncState(EwsFolder folder, long sequence)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(folder.Id + "|" + sequence));
        }

        static List<XElement> SyncFolderItems(string account, XElement operation, bool exchange_2007)
        {
            if (exchange_2007 && operation.Element(M + "SyncScope") != null)
                throw new EwsFault("ErrorSchemaValidation", "The request failed schema validation: The element 'SyncFolderItems' has invalid child element 'SyncScope'.");
            return new List<XElement>() { Respond("SyncFolderItemsResponseMessage", () =>
            {
                Shape shape = new Shape(operation.Element(M + "ItemShape"));
                EwsFolder folder = ResolveFolder(account, operation.Element(M + "SyncFolderId").Elements().First());
                long after = 0;
                string state = (string)operation.Element(M + "SyncState");
                if (!string.IsNullOrEmpty(state))
                {
                    string decoded;
                    try { decoded = Encoding.UTF8.GetString(Convert.FromBase64String(state)); }
                    catch (FormatException) { decoded = ""; }
                    int bar = decoded.LastIndexOf('|');
                    if (bar < 0 || decoded.Substring(0, bar) != folder.Id || !long.TryParse(decoded.Substring(bar + 1), out after) || after > Store.CurrentSequence)
                        throw new EwsError("ErrorInvalidSyncStateData", "Synchronization state data is corrupt or otherwise invalid.");
                }
                int max = (int)operation.Element(M + "MaxChangesReturned");
                if (max < 1 || max > 512)
                    throw new EwsError("ErrorInvalidArgument", "MaxChangesReturned must be between 1 and 512.");
                var events = folder.folder == null ? new List<KeyValuePair<Store.Change, bool>>() : FolderEvents(folder.account, folder.folder, after);
                var page = events.Take(max).ToList();
                XElement changes = new XElement(M + "Changes");
                foreach (var change in page)
                {
                    Store.MailItem item = change.Value ? Store.Find(folder.account, change.Key.id) : null;
                    if (change.Value && (item == null || !SameFolder(item.folder, folder.folder)))
                        continue; // arrived and left again: its departure follows
                    changes.Add(change.Value ? new XElement(T + "Create", ItemXml(item, shape))
                        : new XElement(T + "Delete", new XElement(T + "ItemId", new XAttribute("Id", change.Key.id), new XAttribute("ChangeKey", "1"))));
                }
                long reached = page.Count > 0 ? page.Last().Key.sequence : Math.Max(after, Store.CurrentSequence);
                return new object[] { new XElement(M + "SyncState", SyncState(folder, reached)),
                    new XElement(M + "IncludesLastItemInRange", page.Count == events.Count ? "true" : "false"), changes };
            }) };
        }

        static List<XElement> GetItem(XElement operation)
        {
            Shape shape = new Shape(operation.Element(M + "ItemShape"));
            return operation.Element(M + "ItemIds").Elements().Select(id => Respond("GetItemResponseMessage", () =>
            {
                Store.MailItem item = FindAnywhere((string)id.Attribute("Id") ?? "");
                if (item == null)
                    throw ItemNotFound();
                return new object[] { new XElement(M + "Items", ItemXml(item, shape)) };
            })).ToList();
        }

        static List<XElement> DeleteItem(XElement operation)
        {
            string mode = (string)operation.Attribute("DeleteType");
            return operation.Element(M + "ItemIds").Elements().Select(id => Respond("DeleteItemResponseMessage", () =>
            {
                Store.MailItem item = FindAnywhere((string)id.Attribute("Id") ?? "");
                if (item == null)
                    throw ItemNotFound();
                if (mode == "MoveToDeletedItems" && !SameFolder(item.folder, "Deleted Items"))
                    Store.Move(item, ExistingFolder(item.account, "Deleted Items") ?? "Deleted Items");
                else
                    Store.Delete(item);
                return new object[0];
            })).ToList();
        }

        static List<XElement> MoveItem(string account, XElement operation)
        {
            EwsFolder destination = null;
            EwsError destination_error = null;
            try
            {
                destination = ResolveFolder(account, operation.Element(M + "ToFolderId").Elements().First());
            }
            catch (EwsError e)
            {
                destination_error = e;
            }
            return operation.Element(M + "ItemIds").Elements().Select(id => Respond("MoveItemResponseMessage", () =>
            {
                if (destination_error != null)
                    throw destination_error;
                Store.MailItem item = FindAnywhere((string)id.Attribute("Id") ?? "");
                if (item == null)
                    throw ItemNotFound();
                if (destination.folder == null || !destination.account.Equals(item.account, StringComparison.OrdinalIgnoreCase))
                    throw new EwsError("ErrorMoveCopyFailed", "An internal server error occurred. The operation failed.");
                Store.Move(item, destination.folder);
                return new object[] { new XElement(M + "Items", new XElement(T + "Message",
                    new XElement(T + "ItemId", new XAttribute("Id", item.id), new XAttribute("ChangeKey", "2")))) };
            })).ToList();
        }
    }
}
