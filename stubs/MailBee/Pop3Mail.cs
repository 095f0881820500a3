// Stand-in for MailBee.NET's MailBee.Pop3Mail namespace (not served by any registry): only the
// members the backend calls, over MailKit's Pop3Client. Message numbers are 1-based as in
// MailBee (MailKit's are 0-based).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using MailBee.Mime;
using MailBee.Security;
using MailKit.Net.Pop3;

namespace MailBee.Pop3Mail
{
    /// <summary>
    /// What is fetched right after login. Nothing is preloaded here: lists are asked for on demand.
    /// </summary>
    public enum Pop3InboxPreloadOptions
    {
        None = 0
    }

    /// <summary>
    /// A POP3 connection. Deleted messages are removed on Disconnect (QUIT).
    /// </summary>
    public class Pop3 : IDisposable
    {
        readonly Pop3Client client;
        string server_response = "";

        public Pop3()
        {
            client = new Pop3Client(new DataTransferLogger(this, () => DataSent, () => DataReceived));
            // Certificates are not checked, as MailBee does by default.
            client.ServerCertificateValidationCallback = (s, c, h, e) => true;
            SslMode = SslStartupMode.Manual;
        }

        public event DataTransferEventHandler DataSent;

        public event DataTransferEventHandler DataReceived;

        public SslStartupMode SslMode { get; set; }

        public Pop3InboxPreloadOptions InboxPreloadOptions { get; set; }

        public bool IsConnected
        {
            get { return client.IsConnected; }
        }

        public bool IsLoggedIn
        {
            get { return client.IsAuthenticated; }
        }

        public int InboxMessageCount
        {
            get { return client.Count; }
        }

        public bool Connect(string serverName, int port)
        {
            client.Connect(serverName, port, SecurityMapping.ToSocketOptions(SslMode));
            return true;
        }

        /// <summary>
        /// Regular alone means USER/PASS: the SASL mechanisms are not tried.
        /// </summary>
        public bool Login(string accountName, string password, AuthenticationMethods authMethods)
        {
            if ((authMethods & AuthenticationMethods.Auto) == 0)
            {
                foreach (string mechanism in client.AuthenticationMechanisms.ToList())
                {
                    if (mechanism != "PLAIN" || (authMethods & AuthenticationMethods.SaslPlain) == 0)
                        client.AuthenticationMechanisms.Remove(mechanism);
                }
            }
            client.Authenticate(accountName, password);
            return true;
        }

        /// <summary>
        /// NOOP; false instead of an exception when it fails.
        /// </summary>
        public bool Noop2()
        {
            try
            {
                client.NoOp();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// MailKit has no raw POP3 command, so only UIDL is supported: its multi-line answer
        /// ("n uid" per message) is built from MailKit's UID list and kept for GetServerResponse.
        /// </summary>
        public bool ExecuteCustomCommand(string commandText, bool multiLineResponse)
        {
            string command = (commandText ?? "").Trim().ToUpperInvariant();
            if (command != "UIDL")
                throw new NotSupportedException("Only the UIDL command is supported: " + commandText);
            IList<string> uids = client.GetMessageUids();
            StringBuilder sb = new StringBuilder();
            sb.Append("+OK\r\n");
            for (int i = 0; i < uids.Count; i++)
                sb.Append((i + 1).ToString()).Append(' ').Append(uids[i]).Append("\r\n");
            sb.Append(".\r\n");
            server_response = sb.ToString();
            return true;
        }

        public string GetServerResponse()
        {
            return server_response;
        }

        public string[] GetMessageUids()
        {
            return client.GetMessageUids().ToArray();
        }

        /// <summary>
        /// 1-based number of the message with this UID; 0 if there is none.
        /// </summary>
        public int GetMessageIndexFromUid(string uid)
        {
            int index = client.GetMessageUids().IndexOf(uid);
            return index + 1;
        }

        /// <summary>
        /// UID of the 1-based message number; null if out of range.
        /// </summary>
        public string GetMessageUidFromIndex(int index)
        {
            if (index < 1 || index > client.Count)
                return null;
            return client.GetMessageUid(index - 1);
        }

        public MailMessage DownloadEntireMessage(int index)
        {
            using (Stream stream = client.GetStream(index - 1))
                return ToMessage(stream, index);
        }

        /// <summary>
        /// Headers (TOP n 0) of count messages from the 1-based number start on; count -1 means
        /// up to the last one.
        /// </summary>
        public MailMessageCollection DownloadMessageHeaders(int startIndex, int count)
        {
            if (count < 0)
                count = client.Count - startIndex + 1;
            MailMessageCollection result = new MailMessageCollection();
            if (count <= 0)
                return result;
            IList<Stream> streams = client.GetStreams(startIndex - 1, count, true);
            for (int i = 0; i < streams.Count; i++)
            {
                using (Stream stream = streams[i])
                    result.Add(ToMessage(stream, startIndex + i));
            }
            return result;
        }

        public bool DeleteMessage(int index)
        {
            client.DeleteMessage(index - 1);
            return true;
        }

        public bool Disconnect()
        {
            client.Disconnect(true);
            return true;
        }

        public void Dispose()
        {
            client.Dispose();
        }

        static MailMessage ToMessage(Stream stream, int index)
        {
            using (MemoryStream copy = new MemoryStream())
            {
                stream.CopyTo(copy);
                MailMessage message = MailMessage.FromBytes(copy.ToArray());
                message.IndexOnServer = index;
                return message;
            }
        }
    }
}
