// Stand-in for MailBee.NET's MailBee.Mime namespace (not served by any registry): only the members
// the backend calls, over MimeKit (MIME parsing and building) and HtmlAgilityPack (HTML to text).
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using HtmlAgilityPack;
using MimeKit;

namespace MailBee.Mime
{
    /// <summary>
    /// One e-mail address. AsString gives "Name" &lt;address&gt;, or the bare address when there is
    /// no display name.
    /// </summary>
    public class EmailAddress
    {
        string email = "";
        string display_name = "";

        internal Action Changed;

        public EmailAddress()
        {
        }

        internal EmailAddress(MailboxAddress mailbox)
        {
            email = mailbox.Address ?? "";
            display_name = mailbox.Name ?? "";
        }

        public string Email
        {
            get { return email; }
            set { email = value ?? ""; OnChanged(); }
        }

        public string DisplayName
        {
            get { return display_name; }
            set { display_name = value ?? ""; OnChanged(); }
        }

        public string AsString
        {
            get
            {
                if (display_name.Length == 0)
                    return email;
                return "\"" + display_name.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\" <" + email + ">";
            }
            set
            {
                MailboxAddress mailbox = ParseFirst(value);
                if (mailbox != null)
                {
                    email = mailbox.Address ?? "";
                    display_name = mailbox.Name ?? "";
                }
                else
                {
                    email = (value ?? "").Trim();
                    display_name = "";
                }
                OnChanged();
            }
        }

        public override string ToString()
        {
            return AsString;
        }

        internal MailboxAddress ToMailbox()
        {
            if (email.Length == 0)
                return null;
            return new MailboxAddress(display_name, email);
        }

        internal static MailboxAddress ParseFirst(string text)
        {
            if (string.IsNullOrWhiteSpace(text))
                return null;
            InternetAddressList list;
            if (InternetAddressList.TryParse(text, out list))
                return list.Mailboxes.FirstOrDefault();
            return null;
        }

        void OnChanged()
        {
            if (Changed != null)
                Changed();
        }
    }

    /// <summary>
    /// The addresses of one header (To, Cc, Bcc, Reply-To). Groups are flattened.
    /// </summary>
    public class EmailAddressCollection : IEnumerable<EmailAddress>
    {
        readonly List<EmailAddress> items = new List<EmailAddress>();

        internal Action Changed;

        public EmailAddressCollection()
        {
        }

        internal EmailAddressCollection(InternetAddressList list)
        {
            foreach (MailboxAddress mailbox in list.Mailboxes)
                AddItem(new EmailAddress(mailbox));
        }

        public int Count
        {
            get { return items.Count; }
        }

        public EmailAddress this[int index]
        {
            get { return items[index]; }
        }

        /// <summary>
        /// Removes every address whose e-mail part equals the given one (case-insensitive); ""
        /// removes the empty ones.
        /// </summary>
        public void Remove(string email)
        {
            string target = (email ?? "").Trim();
            int removed = items.RemoveAll(x => string.Equals(x.Email.Trim(), target, StringComparison.OrdinalIgnoreCase));
            if (removed > 0)
                OnChanged();
        }

        public string AsString
        {
            get { return string.Join(", ", items.Select(x => x.AsString)); }
            set
            {
                items.Clear();
                if (!string.IsNullOrWhiteSpace(value))
                {
                    InternetAddressList list;
                    if (InternetAddressList.TryParse(value, out list))
                    {
                        foreach (MailboxAddress mailbox in list.Mailboxes)
                            AddItem(new EmailAddress(mailbox));
                    }
                    else
                    {
                        // Parsed one by one so that one bad entry does not drop the others.
                        foreach (string piece in value.Split(new[] { ',', ';' }, StringSplitOptions.RemoveEmptyEntries))
                        {
                            if (string.IsNullOrWhiteSpace(piece))
                                continue;
                            EmailAddress address = new EmailAddress();
                            address.AsString = piece;
                            AddItem(address);
                        }
                    }
                }
                OnChanged();
            }
        }

        public override string ToString()
        {
            return AsString;
        }

        public IEnumerator<EmailAddress> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal void WriteTo(InternetAddressList list)
        {
            list.Clear();
            foreach (EmailAddress address in items)
            {
                MailboxAddress mailbox = address.ToMailbox();
                if (mailbox != null)
                    list.Add(mailbox);
            }
        }

        void AddItem(EmailAddress address)
        {
            address.Changed = OnChanged;
            items.Add(address);
        }

        void OnChanged()
        {
            if (Changed != null)
                Changed();
        }
    }

    /// <summary>
    /// One attachment (any leaf part of the message other than its plain and HTML bodies).
    /// Filename is safe to use as a file name; Size and GetData work on the decoded content.
    /// </summary>
    public class Attachment
    {
        byte[] data;

        internal Attachment(MimeEntity entity, string filename)
        {
            Entity = entity;
            Filename = filename;
        }

        internal MimeEntity Entity { get; private set; }

        public string Filename { get; private set; }

        public string SavedAs { get; private set; }

        public int Size
        {
            get { return Data.Length; }
        }

        public byte[] GetData()
        {
            return (byte[])Data.Clone();
        }

        public byte[] GetData(int offset, int length)
        {
            byte[] all = Data;
            if (offset < 0 || offset > all.Length)
                throw new ArgumentOutOfRangeException("offset");
            length = Math.Max(0, Math.Min(length, all.Length - offset));
            byte[] chunk = new byte[length];
            Buffer.BlockCopy(all, offset, chunk, 0, length);
            return chunk;
        }

        /// <summary>
        /// Writes the decoded content to the file. Returns false if the file exists and overwrite
        /// is false.
        /// </summary>
        public bool Save(string filename, bool overwrite)
        {
            if (!overwrite && File.Exists(filename))
                return false;
            File.WriteAllBytes(filename, Data);
            SavedAs = Path.GetFullPath(filename);
            return true;
        }

        /// <summary>
        /// Saves under Filename in the folder. When the file exists and overwrite is false, a free
        /// name "name (n).ext" is used instead.
        /// </summary>
        public bool SaveToFolder(string folderName, bool overwrite)
        {
            string path = Path.Combine(folderName, Filename);
            if (!overwrite)
            {
                string name = Path.GetFileNameWithoutExtension(Filename);
                string ext = Path.GetExtension(Filename);
                for (int n = 1; File.Exists(path); n++)
                    path = Path.Combine(folderName, name + " (" + n + ")" + ext);
            }
            return Save(path, true);
        }

        byte[] Data
        {
            get
            {
                if (data == null)
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        MimePart part = Entity as MimePart;
                        MessagePart message_part = Entity as MessagePart;
                        if (part != null && part.Content != null)
                            part.Content.DecodeTo(stream);
                        else if (message_part != null && message_part.Message != null)
                            message_part.Message.WriteTo(stream);
                        data = stream.ToArray();
                    }
                }
                return data;
            }
        }

        internal static string SafeFileName(string name)
        {
            StringBuilder sb = new StringBuilder();
            foreach (char c in name)
            {
                if (c < 32 || "<>:\"/\\|?*".IndexOf(c) >= 0)
                    sb.Append('_');
                else
                    sb.Append(c);
            }
            string result = sb.ToString().Trim().TrimEnd('.');
            return result.Length == 0 ? "attachment" : result;
        }
    }

    /// <summary>
    /// The attachments of a message. Add puts a file in as a new attachment.
    /// </summary>
    public class AttachmentCollection : IEnumerable<Attachment>
    {
        readonly List<Attachment> items = new List<Attachment>();

        internal Action Changed;

        public int Count
        {
            get { return items.Count; }
        }

        public Attachment this[int index]
        {
            get { return items[index]; }
        }

        public bool Add(string filename)
        {
            return Add(filename, Path.GetFileName(filename));
        }

        public bool Add(string filename, string targetFilename)
        {
            if (string.IsNullOrEmpty(targetFilename))
                targetFilename = Path.GetFileName(filename);
            MimePart part = new MimePart(MimeTypes.GetMimeType(targetFilename));
            part.Content = new MimeContent(new MemoryStream(File.ReadAllBytes(filename)));
            part.ContentDisposition = new ContentDisposition(ContentDisposition.Attachment);
            part.ContentTransferEncoding = ContentEncoding.Base64;
            part.FileName = targetFilename;
            items.Add(new Attachment(part, Attachment.SafeFileName(targetFilename)));
            if (Changed != null)
                Changed();
            return true;
        }

        internal void AddEntity(MimeEntity entity)
        {
            items.Add(new Attachment(entity, NameFor(entity, items.Count + 1)));
        }

        public IEnumerator<Attachment> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        static string NameFor(MimeEntity entity, int number)
        {
            MimePart part = entity as MimePart;
            if (part != null && !string.IsNullOrWhiteSpace(part.FileName))
                return Attachment.SafeFileName(Path.GetFileName(part.FileName.Replace('\\', '/')));
            MessagePart message_part = entity as MessagePart;
            if (message_part != null)
            {
                string subject = message_part.Message != null ? message_part.Message.Subject : null;
                return Attachment.SafeFileName(string.IsNullOrWhiteSpace(subject) ? "message" : subject) + ".eml";
            }
            string ext;
            if (!MimeTypes.TryGetExtension(entity.ContentType.MimeType, out ext))
                ext = ".dat";
            return "attachment" + number + ext;
        }
    }

    /// <summary>
    /// Messages downloaded together (POP3 headers).
    /// </summary>
    public class MailMessageCollection : IEnumerable<MailMessage>
    {
        readonly List<MailMessage> items = new List<MailMessage>();

        public int Count
        {
            get { return items.Count; }
        }

        public MailMessage this[int index]
        {
            get { return items[index]; }
        }

        internal void Add(MailMessage message)
        {
            items.Add(message);
        }

        public IEnumerator<MailMessage> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// An e-mail message over a MimeKit MimeMessage. A loaded message keeps its original bytes
    /// (for Size and SaveMessage) until something in it is changed, and its original header text
    /// until a header is changed; after that MimeKit writes them again. Body texts are "" when the
    /// message has no such body.
    /// </summary>
    public class MailMessage : IDisposable
    {
        // Messages are written with CRLF line ends on every platform.
        static readonly FormatOptions CrLf = CreateCrLfOptions();

        MimeMessage mime;
        byte[] raw;
        string raw_header;
        bool raw_header_is_original;
        long? size;
        EmailAddress from;
        EmailAddressCollection to, cc, bcc, reply_to;
        AttachmentCollection attachments;
        string body_plain, body_html;
        bool headers_changed, body_changed;

        public MailMessage()
        {
            Reset(new MimeMessage(), null);
        }

        internal static MailMessage FromBytes(byte[] data)
        {
            MailMessage message = new MailMessage();
            message.LoadMessage(data);
            return message;
        }

        /// <summary>
        /// Charset used for the text parts when the body is built again (UTF-8 if not set).
        /// </summary>
        public string Charset { get; set; }

        /// <summary>
        /// 1-based position in the POP3 inbox it was downloaded from.
        /// </summary>
        public int IndexOnServer { get; internal set; }

        #region Loading and saving

        public bool LoadMessage(string filename)
        {
            return LoadMessage(File.ReadAllBytes(filename));
        }

        public bool LoadMessage(Stream stream)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                return LoadMessage(copy.ToArray());
            }
        }

        public bool LoadMessage(byte[] data)
        {
            MimeMessage loaded;
            using (MemoryStream stream = new MemoryStream(data, false))
            {
                loaded = MimeMessage.Load(stream);
            }
            Reset(loaded, data);
            return true;
        }

        public bool SaveMessage(string filename)
        {
            using (FileStream stream = File.Create(filename))
            {
                return SaveMessage(stream);
            }
        }

        public bool SaveMessage(Stream stream)
        {
            if (raw != null)
                stream.Write(raw, 0, raw.Length);
            else
                ToMimeMessage().WriteTo(CrLf, stream);
            return true;
        }

        /// <summary>
        /// The message as MimeKit sees it, with every change made through this object applied.
        /// </summary>
        internal MimeMessage ToMimeMessage()
        {
            if (headers_changed)
            {
                if (from != null)
                {
                    mime.From.Clear();
                    MailboxAddress mailbox = from.ToMailbox();
                    if (mailbox != null)
                        mime.From.Add(mailbox);
                }
                if (to != null)
                    to.WriteTo(mime.To);
                if (cc != null)
                    cc.WriteTo(mime.Cc);
                if (bcc != null)
                    bcc.WriteTo(mime.Bcc);
                if (reply_to != null)
                    reply_to.WriteTo(mime.ReplyTo);
                headers_changed = false;
            }
            if (body_changed)
            {
                mime.Body = BuildBody();
                body_changed = false;
            }
            return mime;
        }

        #endregion

        #region Headers

        public EmailAddress From
        {
            get
            {
                if (from == null)
                {
                    MailboxAddress mailbox = mime.From.Mailboxes.FirstOrDefault();
                    from = mailbox != null ? new EmailAddress(mailbox) : new EmailAddress();
                    from.Changed = HeadersChanged;
                }
                return from;
            }
        }

        public EmailAddressCollection To
        {
            get { return Addresses(ref to, mime.To); }
        }

        public EmailAddressCollection Cc
        {
            get { return Addresses(ref cc, mime.Cc); }
        }

        public EmailAddressCollection Bcc
        {
            get { return Addresses(ref bcc, mime.Bcc); }
        }

        public EmailAddressCollection ReplyTo
        {
            get { return Addresses(ref reply_to, mime.ReplyTo); }
        }

        public string Subject
        {
            get { return mime.Subject ?? ""; }
            set { mime.Subject = value ?? ""; HeadersChanged(); }
        }

        /// <summary>
        /// The Date header in local time; DateTime.MinValue when there is none.
        /// </summary>
        public DateTime Date
        {
            get
            {
                if (!mime.Headers.Contains(HeaderId.Date))
                    return DateTime.MinValue;
                return mime.Date.LocalDateTime;
            }
            set
            {
                if (value == DateTime.MinValue)
                    mime.Headers.Remove(HeaderId.Date);
                else
                    mime.Date = new DateTimeOffset(value);
                HeadersChanged();
            }
        }

        /// <summary>
        /// The header section as text: as received for a loaded message until one of its headers
        /// is changed.
        /// </summary>
        public string RawHeader
        {
            get
            {
                if (raw_header == null)
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        SaveMessage(stream);
                        byte[] data = stream.ToArray();
                        raw_header = Encoding.UTF8.GetString(data, 0, HeaderEnd(data));
                    }
                }
                return raw_header;
            }
        }

        /// <summary>
        /// Size of the whole message in bytes.
        /// </summary>
        public long Size
        {
            get
            {
                if (raw != null)
                    return raw.LongLength;
                if (!size.HasValue)
                {
                    using (MemoryStream stream = new MemoryStream())
                    {
                        ToMimeMessage().WriteTo(CrLf, stream);
                        size = stream.Length;
                    }
                }
                return size.Value;
            }
        }

        #endregion

        #region Bodies and attachments

        public string BodyPlainText
        {
            get { LoadBodies(); return body_plain; }
            set { LoadBodies(); body_plain = value ?? ""; BodyChanged(); }
        }

        public string BodyHtmlText
        {
            get { LoadBodies(); return body_html; }
            set { LoadBodies(); body_html = value ?? ""; BodyChanged(); }
        }

        public AttachmentCollection Attachments
        {
            get { LoadBodies(); return attachments; }
        }

        /// <summary>
        /// Sets the plain-text body to the text of the HTML body.
        /// </summary>
        public void MakePlainBodyFromHtmlBody()
        {
            BodyPlainText = HtmlToPlainText(BodyHtmlText);
        }

        #endregion

        /// <summary>
        /// A System.Net.Mail copy: addresses, subject, bodies (HTML as Body with the plain text as
        /// an alternate view, or the plain text alone) and attachments.
        /// </summary>
        public System.Net.Mail.MailMessage ConvertToSystemNetMail()
        {
            System.Net.Mail.MailMessage msg = new System.Net.Mail.MailMessage();
            if (From.Email.Length > 0)
                msg.From = new System.Net.Mail.MailAddress(From.Email, From.DisplayName);
            foreach (EmailAddress address in To)
                msg.To.Add(new System.Net.Mail.MailAddress(address.Email, address.DisplayName));
            foreach (EmailAddress address in Cc)
                msg.CC.Add(new System.Net.Mail.MailAddress(address.Email, address.DisplayName));
            foreach (EmailAddress address in Bcc)
                msg.Bcc.Add(new System.Net.Mail.MailAddress(address.Email, address.DisplayName));
            foreach (EmailAddress address in ReplyTo)
                msg.ReplyToList.Add(new System.Net.Mail.MailAddress(address.Email, address.DisplayName));
            msg.Subject = Subject;
            if (BodyHtmlText.Length > 0)
            {
                msg.Body = BodyHtmlText;
                msg.IsBodyHtml = true;
                if (BodyPlainText.Length > 0)
                    msg.AlternateViews.Add(System.Net.Mail.AlternateView.CreateAlternateViewFromString(BodyPlainText, Encoding.UTF8, "text/plain"));
            }
            else
            {
                msg.Body = BodyPlainText;
                msg.IsBodyHtml = false;
            }
            foreach (Attachment attachment in Attachments)
            {
                string media_type = attachment.Entity.ContentType.MimeType;
                msg.Attachments.Add(new System.Net.Mail.Attachment(new MemoryStream(attachment.GetData()), attachment.Filename, media_type));
            }
            return msg;
        }

        public void Dispose()
        {
            if (mime != null)
                mime.Dispose();
        }

        #region Private

        static FormatOptions CreateCrLfOptions()
        {
            FormatOptions options = FormatOptions.Default.Clone();
            options.NewLineFormat = NewLineFormat.Dos;
            return options;
        }

        void Reset(MimeMessage message, byte[] data)
        {
            mime = message;
            raw = data;
            raw_header = data != null ? Encoding.UTF8.GetString(data, 0, HeaderEnd(data)) : null;
            raw_header_is_original = data != null;
            size = null;
            from = null;
            to = cc = bcc = reply_to = null;
            attachments = null;
            body_plain = body_html = null;
            headers_changed = body_changed = false;
        }

        EmailAddressCollection Addresses(ref EmailAddressCollection field, InternetAddressList list)
        {
            if (field == null)
            {
                field = new EmailAddressCollection(list);
                field.Changed = HeadersChanged;
            }
            return field;
        }

        void Changed()
        {
            raw = null;
            size = null;
        }

        void HeadersChanged()
        {
            headers_changed = true;
            raw_header = null;
            raw_header_is_original = false;
            Changed();
        }

        void BodyChanged()
        {
            body_changed = true;
            // The received header text stays; a built one gets a new Content-Type.
            if (!raw_header_is_original)
                raw_header = null;
            Changed();
        }

        /// <summary>
        /// Splits the leaf parts: the first inline text/plain and text/html parts are the bodies,
        /// every other part is an attachment.
        /// </summary>
        void LoadBodies()
        {
            if (attachments != null)
                return;
            TextPart plain = null, html = null;
            AttachmentCollection found = new AttachmentCollection();
            foreach (MimeEntity entity in mime.BodyParts)
            {
                TextPart text = entity as TextPart;
                if (text != null && !text.IsAttachment)
                {
                    if (html == null && text.IsHtml)
                    {
                        html = text;
                        continue;
                    }
                    if (plain == null && text.IsPlain)
                    {
                        plain = text;
                        continue;
                    }
                }
                found.AddEntity(entity);
            }
            body_plain = plain != null ? DecodeText(plain) : "";
            body_html = html != null ? DecodeText(html) : "";
            found.Changed = BodyChanged;
            attachments = found;
        }

        /// <summary>
        /// The decoded text with its line ends as sent (TextPart.Text would turn CRLF into the
        /// platform's new line), in the charset MimeKit picks for the part.
        /// </summary>
        static string DecodeText(TextPart part)
        {
            if (part.Content == null)
                return "";
            Encoding encoding;
            part.GetText(out encoding);
            using (MemoryStream stream = new MemoryStream())
            {
                part.Content.DecodeTo(stream);
                return encoding.GetString(stream.ToArray()).TrimStart('\uFEFF');
            }
        }

        /// <summary>
        /// Plain and HTML bodies as multipart/alternative; inline parts with a Content-ID go with
        /// the HTML in multipart/related; the rest are attached in multipart/mixed.
        /// </summary>
        MimeEntity BuildBody()
        {
            TextPart plain = body_plain.Length > 0 ? MakeText("plain", body_plain) : null;
            TextPart html = body_html.Length > 0 ? MakeText("html", body_html) : null;
            List<MimeEntity> related = new List<MimeEntity>();
            List<MimeEntity> mixed = new List<MimeEntity>();
            foreach (Attachment attachment in attachments)
            {
                MimeEntity entity = attachment.Entity;
                if (html != null && !entity.IsAttachment && !string.IsNullOrEmpty(entity.ContentId))
                    related.Add(entity);
                else
                    mixed.Add(entity);
            }
            MimeEntity html_entity = html;
            if (html != null && related.Count > 0)
            {
                MultipartRelated multipart_related = new MultipartRelated();
                multipart_related.Add(html);
                foreach (MimeEntity entity in related)
                    multipart_related.Add(entity);
                html_entity = multipart_related;
            }
            MimeEntity body;
            if (plain != null && html_entity != null)
            {
                MultipartAlternative alternative = new MultipartAlternative();
                alternative.Add(plain);
                alternative.Add(html_entity);
                body = alternative;
            }
            else
            {
                body = plain != null ? plain : html_entity;
            }
            if (body == null)
                body = MakeText("plain", "");
            if (mixed.Count > 0)
            {
                Multipart multipart_mixed = new Multipart("mixed");
                multipart_mixed.Add(body);
                foreach (MimeEntity entity in mixed)
                    multipart_mixed.Add(entity);
                body = multipart_mixed;
            }
            return body;
        }

        TextPart MakeText(string subtype, string text)
        {
            TextPart part = new TextPart(subtype);
            part.SetText(string.IsNullOrEmpty(Charset) ? "utf-8" : Charset, text);
            part.ContentTransferEncoding = part.GetBestEncoding(EncodingConstraint.SevenBit);
            return part;
        }

        /// <summary>
        /// Length of the header section (up to the blank line, which is not included).
        /// </summary>
        static int HeaderEnd(byte[] data)
        {
            for (int i = 0; i < data.Length; i++)
            {
                if (data[i] != '\n')
                    continue;
                if (i + 1 < data.Length && data[i + 1] == '\n')
                    return i + 1;
                if (i + 2 < data.Length && data[i + 1] == '\r' && data[i + 2] == '\n')
                    return i + 1;
            }
            return data.Length;
        }

        /// <summary>
        /// Text of an HTML document: scripts, styles and comments dropped, entities decoded,
        /// white space collapsed, line breaks for &lt;br&gt; and block elements.
        /// </summary>
        internal static string HtmlToPlainText(string html)
        {
            if (string.IsNullOrEmpty(html))
                return "";
            HtmlDocument doc = new HtmlDocument();
            doc.LoadHtml(html);
            StringBuilder sb = new StringBuilder();
            AppendText(doc.DocumentNode, sb, false);
            string text = sb.ToString().Replace('\u00A0', ' ');
            List<string> lines = new List<string>();
            int blank = 0;
            foreach (string line in text.Split('\n'))
            {
                string trimmed = line.Trim(' ', '\t', '\r');
                if (trimmed.Length == 0)
                {
                    blank++;
                    if (blank > 1 || lines.Count == 0)
                        continue;
                }
                else
                {
                    blank = 0;
                }
                lines.Add(trimmed);
            }
            while (lines.Count > 0 && lines[lines.Count - 1].Length == 0)
                lines.RemoveAt(lines.Count - 1);
            return string.Join("\r\n", lines);
        }

        static readonly HashSet<string> skipped_elements = new HashSet<string> { "script", "style", "head", "title", "meta", "link", "noscript", "template" };
        static readonly HashSet<string> block_elements = new HashSet<string> { "div", "tr", "li", "ul", "ol", "table", "blockquote", "pre", "address", "section", "article", "header", "footer", "nav", "aside", "dl", "dt", "dd", "form", "fieldset", "center", "caption", "thead", "tbody", "tfoot" };
        static readonly HashSet<string> paragraph_elements = new HashSet<string> { "p", "h1", "h2", "h3", "h4", "h5", "h6", "hr" };

        static void AppendText(HtmlNode node, StringBuilder sb, bool preformatted)
        {
            switch (node.NodeType)
            {
                case HtmlNodeType.Comment:
                    return;
                case HtmlNodeType.Text:
                    {
                        string text = HtmlEntity.DeEntitize(((HtmlTextNode)node).Text);
                        if (!preformatted)
                            text = Regex.Replace(text, @"[ \t\r\n\f]+", " ");
                        sb.Append(text);
                        return;
                    }
            }
            string name = node.Name.ToLowerInvariant();
            if (node.NodeType == HtmlNodeType.Element)
            {
                if (skipped_elements.Contains(name))
                    return;
                if (name == "br")
                {
                    sb.Append('\n');
                    return;
                }
            }
            bool block = block_elements.Contains(name);
            bool paragraph = paragraph_elements.Contains(name);
            if (block)
                sb.Append('\n');
            else if (paragraph)
                sb.Append("\n\n");
            bool pre = preformatted || name == "pre";
            foreach (HtmlNode child in node.ChildNodes)
                AppendText(child, sb, pre);
            if (block)
                sb.Append('\n');
            else if (paragraph)
                sb.Append("\n\n");
            else if (name == "td" || name == "th")
                sb.Append(' ');
        }

        #endregion
    }
}
