// Stand-in for MailBee.NET's MailBee.ImapMail namespace (not served by any registry): only the
// members the backend calls, over MailKit's ImapClient.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using MailBee.Mime;
using MailBee.Security;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Search;

namespace MailBee.ImapMail
{
    /// <summary>
    /// What DownloadEnvelopes fetches besides the UID.
    /// </summary>
    [Flags]
    public enum EnvelopeParts
    {
        None = 0,
        InternalDate = 1,
        MessageEnvelope = 2
    }

    /// <summary>
    /// Summary of one message. Dates are local time, DateTime.MinValue when not fetched.
    /// </summary>
    public class Envelope
    {
        internal Envelope()
        {
            From = new EmailAddress();
            Subject = "";
        }

        public long Uid { get; internal set; }

        /// <summary>
        /// When the server received the message (INTERNALDATE).
        /// </summary>
        public DateTime DateReceived { get; internal set; }

        /// <summary>
        /// The Date header.
        /// </summary>
        public DateTime Date { get; internal set; }

        public EmailAddress From { get; internal set; }

        public string Subject { get; internal set; }
    }

    public class EnvelopeCollection : IEnumerable<Envelope>
    {
        readonly List<Envelope> items = new List<Envelope>();

        public int Count
        {
            get { return items.Count; }
        }

        public Envelope this[int index]
        {
            get { return items[index]; }
        }

        public void Add(Envelope envelope)
        {
            items.Add(envelope);
        }

        /// <summary>
        /// Reverses the order of the envelopes in place.
        /// </summary>
        public void Reverse()
        {
            items.Reverse();
        }

        public IEnumerator<Envelope> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class Folder
    {
        internal Folder(string name)
        {
            Name = name;
        }

        /// <summary>
        /// Full name of the folder, e.g. "INBOX.Archive".
        /// </summary>
        public string Name { get; private set; }
    }

    public class FolderCollection : IEnumerable<Folder>
    {
        readonly List<Folder> items = new List<Folder>();

        public int Count
        {
            get { return items.Count; }
        }

        public Folder this[int index]
        {
            get { return items[index]; }
        }

        internal void Add(Folder folder)
        {
            items.Add(folder);
        }

        public IEnumerator<Folder> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Message numbers returned by a search; a UidCollection when UIDs were asked for.
    /// </summary>
    public class MessageIndexCollection : IEnumerable<long>
    {
        internal readonly List<long> items = new List<long>();

        public int Count
        {
            get { return items.Count; }
        }

        public long[] ToArray()
        {
            return items.ToArray();
        }

        public IEnumerator<long> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class UidCollection : MessageIndexCollection
    {
    }

    public static class ImapUtils
    {
        /// <summary>
        /// The string as an IMAP literal: {length}CRLF followed by the text (length in UTF-8 bytes).
        /// </summary>
        public static string ToLiteral(string value)
        {
            value = value ?? "";
            return "{" + Encoding.UTF8.GetByteCount(value) + "}\r\n" + value;
        }
    }

    /// <summary>
    /// The server answered NO or BAD. The message holds the server's text.
    /// </summary>
    public class MailBeeImapNegativeResponseException : Exception
    {
        public MailBeeImapNegativeResponseException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    /// <summary>
    /// An IMAP connection. One folder at a time is selected; all message commands work on it.
    /// DataSent / DataReceived carry the raw protocol bytes (IDLE notifications included).
    /// </summary>
    public class Imap : IDisposable
    {
        readonly ImapClient client;
        readonly CancellationTokenSource abort_source = new CancellationTokenSource();
        IMailFolder folder;
        CancellationTokenSource idle_done;
        Task idle_task;
        volatile bool is_aborted;

        public Imap()
        {
            client = new ImapClient(new DataTransferLogger(this, () => DataSent, () => DataReceived));
            // Certificates are not checked, as MailBee does by default.
            client.ServerCertificateValidationCallback = (s, c, h, e) => true;
            SslMode = SslStartupMode.Manual;
        }

        public event DataTransferEventHandler DataSent;

        public event DataTransferEventHandler DataReceived;

        public SslStartupMode SslMode { get; set; }

        public bool IsConnected
        {
            get { return client.IsConnected; }
        }

        public bool IsLoggedIn
        {
            get { return client.IsAuthenticated; }
        }

        public bool IsIdle
        {
            get { return client.IsIdle; }
        }

        public bool IsAborted
        {
            get { return is_aborted; }
        }

        /// <summary>
        /// Number of messages in the selected folder.
        /// </summary>
        public int MessageCount
        {
            get { return folder != null ? folder.Count : 0; }
        }

        public bool Connect(string serverName, int port)
        {
            client.Connect(serverName, port, SecurityMapping.ToSocketOptions(SslMode), Token);
            return true;
        }

        public bool Login(string accountName, string password, AuthenticationMethods authMethods)
        {
            if ((authMethods & AuthenticationMethods.Auto) == 0)
            {
                // SASL PLAIN stays only when allowed; the LOGIN command is MailKit's fallback when
                // no mechanism is left.
                foreach (string mechanism in client.AuthenticationMechanisms.ToList())
                {
                    if (mechanism != "PLAIN" || (authMethods & AuthenticationMethods.SaslPlain) == 0)
                        client.AuthenticationMechanisms.Remove(mechanism);
                }
            }
            client.Authenticate(accountName, password, Token);
            return true;
        }

        public bool SelectFolder(string folderName)
        {
            return Run(() =>
            {
                IMailFolder selected = client.GetFolder(folderName, Token);
                selected.Open(FolderAccess.ReadWrite, Token);
                folder = selected;
                return true;
            });
        }

        public bool Noop()
        {
            return Run(() => { client.NoOp(Token); return true; });
        }

        /// <summary>
        /// The capability name if the server announced it, else null.
        /// </summary>
        public string GetExtension(string name)
        {
            ImapCapabilities capability;
            string enum_name = (name ?? "").Replace("+", "Plus").Replace("=", "").Replace("-", "");
            if (Enum.TryParse(enum_name, true, out capability) && capability != ImapCapabilities.None && (client.Capabilities & capability) == capability)
                return name;
            return null;
        }

        public EnvelopeCollection DownloadEnvelopes(string messageIndexSet, bool indexIsUid)
        {
            return DownloadEnvelopes(messageIndexSet, indexIsUid, EnvelopeParts.MessageEnvelope | EnvelopeParts.InternalDate, 0);
        }

        public EnvelopeCollection DownloadEnvelopes(string messageIndexSet, bool indexIsUid, EnvelopeParts parts, int bodyPreviewSize)
        {
            return Run(() =>
            {
                MessageSummaryItems items = MessageSummaryItems.UniqueId;
                if ((parts & EnvelopeParts.InternalDate) != 0)
                    items |= MessageSummaryItems.InternalDate;
                if ((parts & EnvelopeParts.MessageEnvelope) != 0)
                    items |= MessageSummaryItems.Envelope;
                IList<IMessageSummary> summaries;
                if (indexIsUid)
                {
                    summaries = SelectedFolder.Fetch(ParseUids(messageIndexSet), items, Token);
                }
                else
                {
                    Match range = Regex.Match(messageIndexSet.Trim(), @"^(\d+):(\d+|\*)$");
                    if (SelectedFolder.Count == 0)
                        summaries = new List<IMessageSummary>();
                    else if (range.Success)
                        summaries = SelectedFolder.Fetch(int.Parse(range.Groups[1].Value) - 1, range.Groups[2].Value == "*" ? -1 : int.Parse(range.Groups[2].Value) - 1, items, Token);
                    else
                        summaries = SelectedFolder.Fetch(ParseIndexes(messageIndexSet), items, Token);
                }
                EnvelopeCollection result = new EnvelopeCollection();
                foreach (IMessageSummary summary in summaries.OrderBy(x => x.Index))
                    result.Add(ToEnvelope(summary));
                return result;
            });
        }

        public Task<EnvelopeCollection> DownloadEnvelopesAsync(string messageIndexSet, bool indexIsUid, EnvelopeParts parts, int bodyPreviewSize)
        {
            return Task.Run(() => DownloadEnvelopes(messageIndexSet, indexIsUid, parts, bodyPreviewSize));
        }

        public MailMessage DownloadEntireMessage(long index, bool indexIsUid)
        {
            return Run(() =>
            {
                using (Stream stream = indexIsUid ? SelectedFolder.GetStream(new UniqueId((uint)index), Token) : SelectedFolder.GetStream((int)index - 1, Token))
                using (MemoryStream copy = new MemoryStream())
                {
                    stream.CopyTo(copy);
                    return MailMessage.FromBytes(copy.ToArray());
                }
            });
        }

        /// <summary>
        /// All folders of the personal namespace.
        /// </summary>
        public FolderCollection DownloadFolders()
        {
            return Run(() =>
            {
                FolderCollection result = new FolderCollection();
                foreach (IMailFolder f in client.GetFolders(PersonalNamespace, false, Token))
                {
                    if (f.Exists)
                        result.Add(new Folder(f.FullName));
                }
                return result;
            });
        }

        /// <summary>
        /// Creates the folder by its full name, parents included when missing.
        /// </summary>
        public bool CreateFolder(string folderName)
        {
            return Run(() =>
            {
                IMailFolder parent = client.GetFolder(PersonalNamespace);
                char separator = parent.DirectorySeparator != '\0' ? parent.DirectorySeparator : PersonalNamespace.DirectorySeparator;
                string name = folderName;
                if (parent.FullName.Length > 0 && name.StartsWith(parent.FullName + separator))
                    name = name.Substring(parent.FullName.Length + 1);
                string[] names = name.Split(separator);
                for (int i = 0; i < names.Length; i++)
                {
                    IMailFolder child = null;
                    try
                    {
                        child = parent.GetSubfolder(names[i], Token);
                        if (!child.Exists)
                            child = null;
                    }
                    catch (FolderNotFoundException)
                    {
                    }
                    if (child == null)
                        child = parent.Create(names[i], true, Token);
                    parent = child;
                }
                return true;
            });
        }

        public bool MoveMessages(string messageIndexSet, bool indexIsUid, string targetFolderName)
        {
            return Run(() =>
            {
                IMailFolder target = client.GetFolder(targetFolderName, Token);
                if (indexIsUid)
                    SelectedFolder.MoveTo(ParseUids(messageIndexSet), target, Token);
                else
                    SelectedFolder.MoveTo(ParseIndexes(messageIndexSet), target, Token);
                return true;
            });
        }

        /// <summary>
        /// Flags the messages \Deleted; Expunge removes them.
        /// </summary>
        public bool DeleteMessages(string messageIndexSet, bool indexIsUid)
        {
            return Run(() =>
            {
                if (indexIsUid)
                    SelectedFolder.AddFlags(ParseUids(messageIndexSet), MessageFlags.Deleted, true, Token);
                else
                    SelectedFolder.AddFlags(ParseIndexes(messageIndexSet), MessageFlags.Deleted, true, Token);
                return true;
            });
        }

        public bool Expunge()
        {
            return Run(() => { SelectedFolder.Expunge(Token); return true; });
        }

        /// <summary>
        /// SEARCH with a raw IMAP query (null or "" for all). A query "TEXT" + literal goes through
        /// MailKit's typed search, which sends the literal properly.
        /// </summary>
        public MessageIndexCollection Search(bool returnUids, string searchCondition, string charset)
        {
            return Run(() =>
            {
                IList<UniqueId> uids;
                string text = TextLiteral(searchCondition);
                if (text != null)
                {
                    uids = SelectedFolder.Search(SearchQuery.MessageContains(text), Token);
                }
                else
                {
                    string query = string.IsNullOrWhiteSpace(searchCondition) ? "ALL" : searchCondition;
                    if (!string.IsNullOrEmpty(charset))
                        query = "CHARSET " + charset + " " + query;
                    uids = SelectedFolder.Search(query, Token).UniqueIds;
                }
                return ToCollection(uids, returnUids);
            });
        }

        /// <summary>
        /// SORT (e.g. "REVERSE DATE") of the messages matching the raw query, run in the background.
        /// </summary>
        public Task<MessageIndexCollection> SortedSearchAsync(bool returnUids, string searchCondition, string charset, string sortCondition)
        {
            return Task.Run(() => Run(() =>
            {
                IList<UniqueId> uids;
                string text = TextLiteral(searchCondition);
                if (text != null)
                {
                    uids = SelectedFolder.Sort(SearchQuery.MessageContains(text), ParseOrderBy(sortCondition), Token);
                }
                else
                {
                    string query = "(" + sortCondition + ") " + (string.IsNullOrEmpty(charset) ? "US-ASCII" : charset) + " " + (string.IsNullOrWhiteSpace(searchCondition) ? "ALL" : searchCondition);
                    uids = SelectedFolder.Sort(query, Token).UniqueIds;
                }
                return ToCollection(uids, returnUids);
            }));
        }

        /// <summary>
        /// Starts IDLE on the selected folder. New-mail notifications arrive through DataReceived
        /// ("* n EXISTS"). StopIdle ends it, EndIdle waits for the end.
        /// </summary>
        public Task IdleAsync()
        {
            idle_done = new CancellationTokenSource();
            idle_task = client.IdleAsync(idle_done.Token, Token);
            return idle_task;
        }

        public void StopIdle()
        {
            if (idle_done != null)
                idle_done.Cancel();
        }

        public bool EndIdle()
        {
            if (idle_task == null)
                return false;
            try
            {
                idle_task.Wait();
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                idle_task = null;
            }
        }

        /// <summary>
        /// Cancels whatever runs on this connection (MailKit drops the connection); the object
        /// cannot be used afterwards.
        /// </summary>
        public void Abort()
        {
            is_aborted = true;
            abort_source.Cancel();
        }

        public bool Disconnect()
        {
            if (client.IsIdle)
            {
                StopIdle();
                EndIdle();
            }
            client.Disconnect(true);
            return true;
        }

        public void Dispose()
        {
            client.Dispose();
        }

        #region Private

        CancellationToken Token
        {
            get { return abort_source.Token; }
        }

        ImapFolder SelectedFolder
        {
            get
            {
                if (folder == null || !folder.IsOpen)
                    throw new InvalidOperationException("No folder is selected.");
                return (ImapFolder)folder;
            }
        }

        FolderNamespace PersonalNamespace
        {
            get
            {
                if (client.PersonalNamespaces.Count > 0)
                    return client.PersonalNamespaces[0];
                return new FolderNamespace(client.Inbox.DirectorySeparator, "");
            }
        }

        /// <summary>
        /// Runs a command; a NO/BAD answer becomes MailBeeImapNegativeResponseException, and an
        /// aborted command an IOException (so a background task ends faulted, not cancelled).
        /// </summary>
        T Run<T>(Func<T> command)
        {
            try
            {
                return command();
            }
            catch (ImapCommandException e)
            {
                throw new MailBeeImapNegativeResponseException(e.Message, e);
            }
            catch (OperationCanceledException e)
            {
                throw new IOException("The IMAP operation was aborted.", e);
            }
        }

        static Envelope ToEnvelope(IMessageSummary summary)
        {
            Envelope envelope = new Envelope();
            envelope.Uid = summary.UniqueId.Id;
            envelope.DateReceived = summary.InternalDate.HasValue ? summary.InternalDate.Value.LocalDateTime : DateTime.MinValue;
            envelope.Date = DateTime.MinValue;
            if (summary.Envelope != null)
            {
                if (summary.Envelope.Date.HasValue)
                    envelope.Date = summary.Envelope.Date.Value.LocalDateTime;
                MimeKit.MailboxAddress from = summary.Envelope.From.Mailboxes.FirstOrDefault();
                if (from != null)
                    envelope.From = new EmailAddress(from);
                envelope.Subject = summary.Envelope.Subject ?? "";
            }
            return envelope;
        }

        static IList<UniqueId> ParseUids(string set)
        {
            UniqueIdSet uids;
            if (!UniqueIdSet.TryParse((set ?? "").Replace(" ", ""), out uids))
                throw new ArgumentException("Invalid UID set: " + set);
            return uids;
        }

        /// <summary>
        /// 1-based message numbers ("1,3:5,7:*") as MailKit's 0-based indexes.
        /// </summary>
        IList<int> ParseIndexes(string set)
        {
            List<int> indexes = new List<int>();
            int count = SelectedFolder.Count;
            foreach (string piece in (set ?? "").Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] ends = piece.Trim().Split(':');
                int first = ends[0] == "*" ? count : int.Parse(ends[0]);
                int last = ends.Length > 1 ? (ends[1] == "*" ? count : int.Parse(ends[1])) : first;
                for (int i = Math.Min(first, last); i <= Math.Max(first, last) && i <= count; i++)
                {
                    if (i >= 1)
                        indexes.Add(i - 1);
                }
            }
            return indexes;
        }

        /// <summary>
        /// The text of a "TEXT {n}CRLF..." query (as built with ImapUtils.ToLiteral), else null.
        /// </summary>
        static string TextLiteral(string query)
        {
            if (query == null)
                return null;
            Match m = Regex.Match(query, @"^\s*TEXT\s+\{\d+\}\r\n(.*)$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
            return m.Success ? m.Groups[1].Value : null;
        }

        static IList<OrderBy> ParseOrderBy(string sortCondition)
        {
            List<OrderBy> order = new List<OrderBy>();
            bool reverse = false;
            foreach (string word in (sortCondition ?? "DATE").ToUpperInvariant().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                if (word == "REVERSE")
                {
                    reverse = true;
                    continue;
                }
                OrderByType type;
                switch (word)
                {
                    case "ARRIVAL": type = OrderByType.Arrival; break;
                    case "CC": type = OrderByType.Cc; break;
                    case "FROM": type = OrderByType.From; break;
                    case "SIZE": type = OrderByType.Size; break;
                    case "SUBJECT": type = OrderByType.Subject; break;
                    case "TO": type = OrderByType.To; break;
                    case "DISPLAYFROM": type = OrderByType.DisplayFrom; break;
                    case "DISPLAYTO": type = OrderByType.DisplayTo; break;
                    default: type = OrderByType.Date; break;
                }
                order.Add(new OrderBy(type, reverse ? SortOrder.Descending : SortOrder.Ascending));
                reverse = false;
            }
            if (order.Count == 0)
                order.Add(OrderBy.Date);
            return order;
        }

        MessageIndexCollection ToCollection(IList<UniqueId> uids, bool returnUids)
        {
            MessageIndexCollection result = returnUids ? new UidCollection() : new MessageIndexCollection();
            if (returnUids)
            {
                foreach (UniqueId uid in uids)
                    result.items.Add(uid.Id);
            }
            else if (uids.Count > 0)
            {
                // Message numbers in the order of the UIDs.
                Dictionary<uint, int> numbers = SelectedFolder.Fetch(uids, MessageSummaryItems.UniqueId, Token).ToDictionary(x => x.UniqueId.Id, x => x.Index + 1);
                foreach (UniqueId uid in uids)
                {
                    int number;
                    if (numbers.TryGetValue(uid.Id, out number))
                        result.items.Add(number);
                }
            }
            return result;
        }

        #endregion
    }
}
