// Stand-in for MailBee.NET's MailBee.SmtpMail namespace (not served by any registry): only the
// members the backend calls, over MailKit's SmtpClient. The message is a MailBee.Mime.MailMessage
// built through From/To/.../AddAttachment and sent as MIME by MailKit.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using MailBee.Mime;
using MailBee.Security;
using MailKit.Net.Smtp;

namespace MailBee.SmtpMail
{
    /// <summary>
    /// An SMTP server to send through; credentials only when it needs a login.
    /// </summary>
    public class SmtpServer
    {
        public SmtpServer()
        {
            Port = 25;
            SslMode = SslStartupMode.Manual;
            SslProtocol = SecurityProtocol.Auto;
            AuthMethods = AuthenticationMethods.None;
        }

        public string Name { get; set; }

        public int Port { get; set; }

        public string AccountName { get; set; }

        public string Password { get; set; }

        public AuthenticationMethods AuthMethods { get; set; }

        public SslStartupMode SslMode { get; set; }

        public SecurityProtocol SslProtocol { get; set; }
    }

    public class SmtpServerCollection : IEnumerable<SmtpServer>
    {
        readonly List<SmtpServer> items = new List<SmtpServer>();

        public int Count
        {
            get { return items.Count; }
        }

        public SmtpServer this[int index]
        {
            get { return items[index]; }
        }

        public SmtpServer Add(string serverName)
        {
            SmtpServer server = new SmtpServer();
            server.Name = serverName;
            items.Add(server);
            return server;
        }

        public SmtpServer Add(string serverName, string accountName, string password, AuthenticationMethods authMethods)
        {
            SmtpServer server = Add(serverName);
            server.AccountName = accountName;
            server.Password = password;
            server.AuthMethods = authMethods;
            return server;
        }

        public IEnumerator<SmtpServer> GetEnumerator()
        {
            return items.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    /// <summary>
    /// Sends one message through SmtpServers[0]. TLS as its SslMode asks: implicit (OnConnect),
    /// STARTTLS (UseStartTls) or none (Manual, the default).
    /// </summary>
    public class Smtp : IDisposable
    {
        readonly SmtpClient client;

        public Smtp()
        {
            client = new SmtpClient(new DataTransferLogger(this, () => DataSent, () => DataReceived));
            // Certificates are not checked, as MailBee does by default.
            client.ServerCertificateValidationCallback = (s, c, h, e) => true;
            SmtpServers = new SmtpServerCollection();
            Message = new MailMessage();
        }

        public event DataTransferEventHandler DataSent;

        public event DataTransferEventHandler DataReceived;

        public SmtpServerCollection SmtpServers { get; private set; }

        public MailMessage Message { get; set; }

        /// <summary>
        /// Kept for the callers; MailKit sends 8-bit/UTF-8 addresses with SMTPUTF8 when needed.
        /// </summary>
        public Encoding RequestEncoding { get; set; }

        public EmailAddress From
        {
            get { return Message.From; }
        }

        public EmailAddressCollection To
        {
            get { return Message.To; }
        }

        public EmailAddressCollection Cc
        {
            get { return Message.Cc; }
        }

        public EmailAddressCollection Bcc
        {
            get { return Message.Bcc; }
        }

        public string Subject
        {
            get { return Message.Subject; }
            set { Message.Subject = value; }
        }

        public string BodyPlainText
        {
            get { return Message.BodyPlainText; }
            set { Message.BodyPlainText = value; }
        }

        public string BodyHtmlText
        {
            get { return Message.BodyHtmlText; }
            set { Message.BodyHtmlText = value; }
        }

        public bool AddAttachment(string filename)
        {
            return Message.Attachments.Add(filename);
        }

        public bool Connect()
        {
            SmtpServer server = Server;
            client.SslProtocols = SecurityMapping.ToSslProtocols(server.SslProtocol);
            client.Connect(server.Name, server.Port, SecurityMapping.ToSocketOptions(server.SslMode));
            return true;
        }

        /// <summary>
        /// EHLO/HELO is already sent by Connect.
        /// </summary>
        public bool Hello()
        {
            return client.IsConnected;
        }

        /// <summary>
        /// Authenticates when the server entry has an account name; otherwise nothing to do.
        /// </summary>
        public bool Login()
        {
            SmtpServer server = Server;
            if (!string.IsNullOrEmpty(server.AccountName))
                client.Authenticate(server.AccountName, server.Password ?? "");
            return true;
        }

        public bool Send()
        {
            if (!client.IsConnected)
            {
                Connect();
                Login();
            }
            client.Send(Message.ToMimeMessage());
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

        SmtpServer Server
        {
            get
            {
                if (SmtpServers.Count == 0)
                    throw new InvalidOperationException("No SMTP server is set.");
                return SmtpServers[0];
            }
        }
    }
}
