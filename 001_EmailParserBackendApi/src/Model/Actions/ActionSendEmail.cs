/*
 * Sends one email per run through MailBee's SMTP component. Before use, every setting is passed
 * through ReplacePlaceHoldersWithFieldValues, so the server, credentials, addresses, subject,
 * bodies and attachment path can all take values from the email being processed. The constructor
 * and OnDeserializedSpecific supply defaults: STARTTLS, port 587 and empty text. RunSpecific
 * checks the required settings and substitutes placeholders. It then configures the server and
 * attaches files, and finally connects, greets, logs in, sends and disconnects, in that order.
 * OnDataSent and OnDataReceived copy the SMTP conversation to debug output.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Runtime.Serialization;
using System.IO;

using EmailParserBackendApi.InternalServices;

namespace EmailParserBackendApi.Model.Actions
{
    [Serializable()]
    [DataContract]
    public class ActionSendEmail : Action
    {
        /// <summary>
        /// Each value maps to a MailBee startup mode in RunSpecific: None to Manual, SSL to
        /// OnConnect, TLS to UseStartTls.
        /// </summary>
        public enum SMTPSecurityProtocolSendEmail
        {
            None = 0,
            SSL,
            TLS,
        }

        /// <summary>
        /// A new action starts with STARTTLS on port 587 with the default-port flag set, and every
        /// text setting empty.
        /// </summary>
        public ActionSendEmail()
        {
            this.SMTP_server = "";
            this.SMTP_user_name = "";
            this.SMTP_password = "";
            this.SMTP_security = SMTPSecurityProtocolSendEmail.TLS;
            this.SMTP_use_default_port = true;
            this.SMTP_server_port = 587;
            this.from = "";
            this.to = "";
            this.cc = "";
            this.bcc = "";
            this.subject = "";
            this.body_plain_text = "";
            this.body_html = "";
            this.attach_files_at = "";
        }

        [DataMember]
        public string SMTP_server { get; set; }

        [DataMember]
        public string SMTP_user_name { get; set; }

        [DataMember]
        public string SMTP_password { get; set; }

        [DataMember]
        public SMTPSecurityProtocolSendEmail SMTP_security { get; set; }

        [DataMember]
        public bool SMTP_use_default_port { get; set; }

        [DataMember]
        public int SMTP_server_port { get; set; }

        [DataMember]
        public string from { get; set; }

        [DataMember]
        public string to { get; set; }

        [DataMember]
        public string cc { get; set; }

        [DataMember]
        public string bcc { get; set; }

        [DataMember]
        public string subject { get; set; }

        [DataMember]
        public string body_plain_text { get; set; }

        [DataMember]
        public string body_html { get; set; }

        [DataMember]
        public string attach_files_at { get; set; }

        protected override void OnDeserializedSpecific()
        {
            if (this.SMTP_server == null)
            {
                this.SMTP_server = "";
            }
            if (this.SMTP_user_name == null)
            {
                this.SMTP_user_name = "";
            }
            if (this.SMTP_password == null)
            {
                this.SMTP_password = "";
            }
            // A stored port of 0 counts as unset and becomes 587. SMTP_security and
            // SMTP_use_default_port keep whatever was deserialized.
            if (this.SMTP_server_port == 0)
            {
                this.SMTP_server_port = 587;
            }
            if (this.from == null)
            {
                this.from = "";
            }
            if (this.to == null)
            {
                this.to = "";
            }
            if (this.cc == null)
            {
                this.cc = "";
            }
            if (this.bcc == null)
            {
                this.bcc = "";
            }
            if (this.subject == null)
            {
                this.subject = "";
            }
            if (this.body_plain_text == null)
            {
                this.body_plain_text = "";
            }
            if (this.body_html == null)
            {
                this.body_html = "";
            }
            if (this.attach_files_at == null)
            {
                this.attach_files_at = "";
            }
        }

        /// <summary>
        /// Only the server, sender, recipient and subject are required. They are checked before
        /// placeholder substitution, so a setting made only of a placeholder passes even if it
        /// later resolves to empty text.
        /// </summary>
        private void ValidateSettings()
        {
            if (string.IsNullOrWhiteSpace(this.SMTP_server)) throw new Exception("SMTP server should be specified for Action 'Send Email'.");
            if (string.IsNullOrWhiteSpace(this.from)) throw new Exception("Email originator should be specified for Action 'Send Email'.");
            if (string.IsNullOrWhiteSpace(this.to)) throw new Exception("Email recipient should be specified for Action 'Send Email'.");
            if (string.IsNullOrWhiteSpace(this.subject)) throw new Exception("Email subject should be specified for Action 'Send Email'.");
        }

        protected override void RunSpecific()
        {
            this.ValidateSettings();

            // Every setting, including the password, is substituted with
            // FieldValueEncodeType.None, so field values are inserted without encoding.
            string SMTP_server_altered = this.ReplacePlaceHoldersWithFieldValues(this.SMTP_server, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);
            string SMTP_user_name_altered = this.ReplacePlaceHoldersWithFieldValues(this.SMTP_user_name, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);
            string SMTP_password_altered = this.ReplacePlaceHoldersWithFieldValues(this.SMTP_password, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);
            string from_altered = this.ReplacePlaceHoldersWithFieldValues(this.from, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);
            string to_altered = this.ReplacePlaceHoldersWithFieldValues(this.to, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);
            string subject_altered = this.ReplacePlaceHoldersWithFieldValues(this.subject, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);
            string cc_altered = this.ReplacePlaceHoldersWithFieldValues(this.cc, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);
            string bcc_altered = this.ReplacePlaceHoldersWithFieldValues(this.bcc, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);

            string body_plain_text_altered = this.ReplacePlaceHoldersWithFieldValues(this.body_plain_text, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);
            string body_html_altered = this.ReplacePlaceHoldersWithFieldValues(this.body_html, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);
            string attach_files_at_altered = this.ReplacePlaceHoldersWithFieldValues(this.attach_files_at, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);

            using (MailBee.SmtpMail.Smtp oSmtp = new MailBee.SmtpMail.Smtp())
            {
                oSmtp.DataReceived += new MailBee.DataTransferEventHandler(OnDataReceived);
                oSmtp.DataSent += new MailBee.DataTransferEventHandler(OnDataSent);

                // Credentials are registered only when both the user name and the password are
                // non-empty after substitution; otherwise the server is added with no credentials.
                if (SMTP_user_name_altered.Length > 0)
                {
                    if (SMTP_password_altered.Length > 0)
                    {
                        oSmtp.SmtpServers.Add(SMTP_server_altered, SMTP_user_name_altered, SMTP_password_altered, MailBee.AuthenticationMethods.Auto);
                    }
                    else
                    {
                        oSmtp.SmtpServers.Add(SMTP_server_altered);
                    }
                }
                else
                {
                    oSmtp.SmtpServers.Add(SMTP_server_altered);
                }

                // Port 465 is used only when the default-port flag is set and security is SSL;
                // every other case uses SMTP_server_port. For example, SSL with the flag gives
                // 465, while TLS with the flag gives the stored port, 587 by default.
                oSmtp.SmtpServers[0].Port = (SMTP_use_default_port && SMTP_security == SMTPSecurityProtocolSendEmail.SSL) ? 465 : SMTP_server_port;
                switch (SMTP_security)
                {
                    case SMTPSecurityProtocolSendEmail.None:
                        {
                            // With Manual mode, no TLS is negotiated by itself when connecting.
                            oSmtp.SmtpServers[0].SslMode = MailBee.Security.SslStartupMode.Manual;
                            oSmtp.SmtpServers[0].SslProtocol = MailBee.Security.SecurityProtocol.Auto;
                            break;
                        }
                    case SMTPSecurityProtocolSendEmail.SSL:
                        {
                            oSmtp.SmtpServers[0].SslMode = MailBee.Security.SslStartupMode.OnConnect;
                            oSmtp.SmtpServers[0].SslProtocol = MailBee.Security.SecurityProtocol.Auto;
                            break;
                        }
                    case SMTPSecurityProtocolSendEmail.TLS:
                        {
                            // STARTTLS upgrades the plain connection after it opens, and it is
                            // limited here to TLS 1.0 through 1.2.
                            oSmtp.SmtpServers[0].SslMode = MailBee.Security.SslStartupMode.UseStartTls;
                            oSmtp.SmtpServers[0].SslProtocol = MailBee.Security.SecurityProtocol.Tls1 | MailBee.Security.SecurityProtocol.Tls11 | MailBee.Security.SecurityProtocol.Tls12;
                            break;
                        }
                }

                // Assigning through AsString lets MailBee parse address lists from the substituted
                // text, so the to, cc and bcc settings may each hold several addresses.
                oSmtp.From.AsString = from_altered;
                oSmtp.To.AsString = to_altered;
                oSmtp.Cc.AsString = cc_altered;
                oSmtp.Bcc.AsString = bcc_altered;
                oSmtp.Subject = subject_altered;

                oSmtp.BodyPlainText = body_plain_text_altered;
                oSmtp.BodyHtmlText = body_html_altered;

                // The attachment path may name a single file or a directory. For a directory,
                // Directory.GetFiles returns only the files directly inside it, not those in
                // subdirectories.
                if (attach_files_at_altered.Length > 0)
                {
                    // Any exception while reading the path or attaching, such as a missing path,
                    // is caught and ignored, so the email is still sent with whatever was attached
                    // before it.
                    try
                    {
                        FileAttributes fileAttributes = File.GetAttributes(attach_files_at_altered);

                        if ((fileAttributes & FileAttributes.Directory) == FileAttributes.Directory)
                        {
                            // Its a directory, attach all files
                            string[] file_names = System.IO.Directory.GetFiles(attach_files_at_altered);
                            foreach (var fn in file_names)
                            {
                                OutputHandler.SendMessage("Attaching file: " + fn, OutputHandler.MessageType.general, null, null, null, -1);

                                oSmtp.AddAttachment(fn);
                            }
                        }
                        else
                        {
                            // Its a file, attach the file
                            OutputHandler.SendMessage("Attaching file: " + attach_files_at_altered, OutputHandler.MessageType.general, null, null, null, -1);

                            bool success = oSmtp.AddAttachment(attach_files_at_altered);
                        }
                    }
                    catch
                    {

                    }
                }

                OutputHandler.SendMessage("Trying to connect.", OutputHandler.MessageType.general, null, null, null, -1);

                // The SMTP session runs in protocol order: connect, greeting, authentication, then
                // sending.
                bool connected = oSmtp.Connect();

                bool said_hello = oSmtp.Hello();

                OutputHandler.SendMessage("Connected, now trying to auth.", OutputHandler.MessageType.general, null, null, null, -1);

                bool logged_in = oSmtp.Login();

                OutputHandler.SendMessage("Logged in, now trying to send.", OutputHandler.MessageType.general, null, null, null, -1);

                // The charset and request encoding are set to UTF-8 before Send, so non-ASCII
                // subjects and bodies go out encoded as UTF-8.
                oSmtp.Message.Charset = "UTF-8";
                oSmtp.RequestEncoding = Encoding.UTF8;

                // If Send returns false, a disconnect is tried with any error ignored, and then an
                // exception fails the action. On success, the disconnect below also ignores
                // errors. The using block disposes the Smtp object in both cases.
                if (oSmtp.Send())
                {
                    OutputHandler.SendMessage("Sent mail.", OutputHandler.MessageType.general, null, null, null, -1);
                }
                else
                {
                    try
                    {
                        bool disconnected = oSmtp.Disconnect();
                    }
                    catch
                    {

                    }
                    throw new Exception("Unable to send the email, perhaps you should verify the SMTP configuration is correct.");
                }

                try
                {
                    oSmtp.Disconnect();
                }
                catch
                {

                }
            }
        }

        /// <summary>
        /// Writes outgoing SMTP data to debug output. Chunks of 256 bytes or more keep only their
        /// first 256 bytes plus a marker; a 300-byte chunk, for example, shows 256 bytes and the
        /// note. Exceptions are swallowed so that logging cannot interrupt the session.
        /// </summary>
        void OnDataSent(Object sender, MailBee.DataTransferEventArgs e)
        {
            try
            {
                string text_to_send;
                if (e.Data.Length < 256)
                {
                    text_to_send = System.Text.Encoding.Default.GetString(e.Data);
                }
                else
                {
                    byte[] cut_data = new byte[256];
                    System.Buffer.BlockCopy(e.Data, 0, cut_data, 0, 256);
                    text_to_send = System.Text.Encoding.Default.GetString(cut_data) + "... <i>(intentionally cut off as longer than 256 bytes)</i>";
                }

                OutputHandler.SendMessage("<-" + text_to_send, OutputHandler.MessageType.debug, null, null, null, -1);
            }
            catch
            {

            }
        }

        /// <summary>
        /// Writes incoming data to debug output in full, without truncation. Like OnDataSent, it
        /// decodes with Encoding.Default and swallows any exception.
        /// </summary>
        void OnDataReceived(Object sender, MailBee.DataTransferEventArgs e)
        {
            try
            {
                string text_received = System.Text.Encoding.Default.GetString(e.Data);

                OutputHandler.SendMessage("<-" + text_received, OutputHandler.MessageType.debug, null, null, null, -1);
            }
            catch
            {

            }
        }
        /// <summary>
        /// This action adds no fields to the email.
        /// </summary>
        public override List<string> ActionGetAddedFields()
        {
            return new List<string>();
        }
        public override void OnFinishedProcessingABatchOfEmailsSpecific()
        {

        }
        public override void OnFinishedProcessingAnEmailSpecific()
        {

        }
        protected override void DisposeSpecific()
        {

        }
    }
}
