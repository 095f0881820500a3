/*
 * Forwards the email being processed through an SMTP server using the MailBee SMTP client. The
 * settings are serialized data members; OnDeserializedSpecific turns missing strings into
 * defaults. RunSpecific first checks the required settings, then passes every setting through
 * ReplacePlaceHoldersWithFieldValues with the current email's fields. It then configures the
 * server, port and security mode, copies the HTML and plain bodies and the attachments, and
 * finally connects, greets, logs in and sends. Attachments are written to the temp folder so they
 * can be added by path, and those files are deleted once sending returns.
 */
using EmailParserBackendApi.Model.Items;
using EmailParserBackendApi.Model.Sources;
using EmailParserBackendApi.Model.Sources.Inboxes;
using EmailParserBackendApi.InternalServices;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using System.IO;
using System.Xml.Serialization;

using System.Text;

using MailBee;
using MailBee.Mime;
using MailBee.SmtpMail;
using MailBee.Security;

namespace EmailParserBackendApi.Model.Actions
{

    [Serializable]
    [DataContract]
    public class ActionEmailForward : Action
    {
        /// <summary>
        /// Defaults are STARTTLS on port 587 with empty addresses, and the subject starts as the
        /// subject placeholder constant rather than fixed text.
        /// </summary>
        public ActionEmailForward() : base()
        {
            SMTP_server = "";
            SMTP_user_name = "";
            SMTP_password = "";
            SMTP_security = SMTPSecurityProtocolForward.TLS;
            SMTP_use_default_port = true;
            SMTP_server_port = 587;

            email_From = "";
            email_To = "";
            email_Subject = FieldValueList.EMAIL_SUBJECT_PLACEHOLDER;
            email_CC = "";
            email_BCC = "";
        }


        /// <summary>
        /// RunSpecific maps these to MailBee modes: None to manual SSL startup, SSL to SSL on
        /// connect, and TLS to STARTTLS.
        /// </summary>
        public enum SMTPSecurityProtocolForward {
            None, SSL, TLS
        };


        [DataMember]
        public string SMTP_server { get; set; }

        [DataMember]
        public string SMTP_user_name { get; set; }

        [DataMember]
        public string SMTP_password { get; set; }

        [DataMember]
        public SMTPSecurityProtocolForward SMTP_security { get; set; }

        /// <summary>
        /// Only matters together with SSL: then port 465 is used instead of SMTP_server_port. For
        /// None and TLS the configured port is used even when this is true.
        /// </summary>
        [DataMember]
        public bool SMTP_use_default_port { get; set; }

        [DataMember]
        public int SMTP_server_port { get; set; }

        [DataMember]
        public string email_From { get; set; }

        [DataMember]
        public string email_To { get; set; }

        [DataMember]
        public string email_Subject { get; set; }

        [DataMember]
        public string email_CC { get; set; }

        [DataMember]
        public string email_BCC { get; set; }



        // any code after this point will be executed after the action has been deserialized from XML:
        protected override void OnDeserializedSpecific()
        {
            // Members absent from the serialized data come back null, skipping the constructor's
            // defaults. Restoring empty strings keeps later Trim and Length calls from throwing,
            // and the subject falls back to the same placeholder the constructor uses.
            if (SMTP_server == null)
                SMTP_server = "";
            if (SMTP_user_name == null)
                SMTP_user_name = "";
            if (SMTP_password == null)
                SMTP_password = "";

            if (email_From == null)
                email_From = "";
            if (email_To == null)
                email_To = "";
            if (email_Subject == null)
                email_Subject = FieldValueList.EMAIL_SUBJECT_PLACEHOLDER;
            if (email_CC == null)
                email_CC = "";
            if (email_BCC == null)
                email_BCC = "";
        }


        /// <summary>
        /// Only the server, From, To and Subject are required; user name, password, CC and BCC may
        /// stay empty. A value of only whitespace counts as empty.
        /// </summary>
        private void PerformSanityChecksBeforeExecution()
        {

            if (SMTP_server == null || SMTP_server.Trim().Length == 0)
                throw new Exception("The SMTP Server Address has not been configured correctly, please check the settings in this action. The configured value is: ");

            if (email_From == null || email_From.Trim().Length == 0)
                throw new Exception("The From Address setting for this action should not be empty. The configured value is: ");

            if (email_To == null || email_To.Trim().Length == 0)
                throw new Exception("The To Address setting for this action should not be empty. The configured value is: ");

            if (email_Subject == null || email_Subject.Trim().Length == 0)
                throw new Exception("The Subject Line setting for this action should not be empty. The configured value is: ");
        }



        override protected void RunSpecific()
        {


            // The checks run on the configured text before substitution, so a setting holding only
            // a placeholder passes here whatever its field later yields.
            PerformSanityChecksBeforeExecution();

            string email_From_replaced = ReplacePlaceHoldersWithFieldValues(email_From, EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields);
            string email_To_replaced = ReplacePlaceHoldersWithFieldValues(email_To, EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields);
            string email_Subject_replaced = ReplacePlaceHoldersWithFieldValues(email_Subject, EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields);
            string email_CC_replaced = ReplacePlaceHoldersWithFieldValues(email_CC, EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields);
            string email_BCC_replaced = ReplacePlaceHoldersWithFieldValues(email_BCC, EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields);

            // The server and credentials also go through substitution, so they too can be taken
            // from the email's fields.
            string SMTP_server_replaced = ReplacePlaceHoldersWithFieldValues(SMTP_server, EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields);
            string SMTP_user_name_replaced = ReplacePlaceHoldersWithFieldValues(SMTP_user_name, EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields);
            string SMTP_password_replaced = ReplacePlaceHoldersWithFieldValues(SMTP_password, EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields);



            using (Smtp smtp = new Smtp())
            {
                // Credentials are registered only when both the user name and the password are
                // non-empty after substitution. Otherwise the server is added without
                // authentication details.
                if (SMTP_user_name_replaced.Length > 0 && SMTP_password_replaced.Length > 0)
                {
                    SmtpServer _myServer;
                    _myServer = smtp.SmtpServers.Add(
                      SMTP_server_replaced,
                      SMTP_user_name_replaced /*Username*/,
                      SMTP_password_replaced/*Password*/,
                      AuthenticationMethods.Auto);
                }
                else
                {
                    SmtpServer smtpServer;
                    smtpServer = smtp.SmtpServers.Add(SMTP_server_replaced);
                }

                // Example: use default port with SSL gives 465. Use default port with TLS keeps
                // SMTP_server_port, 587 by default. With use default port off and a port of 2525,
                // any mode uses 2525.
                smtp.SmtpServers[0].Port = (SMTP_use_default_port && SMTP_security == SMTPSecurityProtocolForward.SSL) ? 465 : SMTP_server_port;




                // TLS:
                switch (SMTP_security)
                {
                    // Manual startup means no encryption is started automatically, so the session
                    // stays plain.
                    case SMTPSecurityProtocolForward.None:
                        smtp.SmtpServers[0].SslMode = SslStartupMode.Manual;
                        smtp.SmtpServers[0].SslProtocol = SecurityProtocol.Auto;
                        break;
                    case SMTPSecurityProtocolForward.SSL:
                        smtp.SmtpServers[0].SslMode = SslStartupMode.OnConnect;
                        smtp.SmtpServers[0].SslProtocol = SecurityProtocol.Auto;
                        break;
                    // STARTTLS upgrades the plain connection after the greeting, limited here to
                    // TLS 1.0, 1.1 and 1.2.
                    case SMTPSecurityProtocolForward.TLS:
                        smtp.SmtpServers[0].SslMode = SslStartupMode.UseStartTls;
                        smtp.SmtpServers[0].SslProtocol = SecurityProtocol.Tls12 | SecurityProtocol.Tls11 |
                                      SecurityProtocol.Tls1;
                        break;
                }






                smtp.From.AsString = email_From_replaced;

                smtp.To.AsString = email_To_replaced;

                smtp.Cc.AsString = email_CC_replaced;
                smtp.Bcc.AsString = email_BCC_replaced;



                smtp.Subject = email_Subject_replaced;




                // Both bodies come from the parsed field values, while attachments below come from
                // the MailBee message object itself.
                smtp.BodyHtmlText = EmailProcessor.email_being_processed.fields.GetValue(FieldNames.EMAIL_BODY_HTML);
                smtp.BodyPlainText = EmailProcessor.email_being_processed.fields.GetValue(FieldNames.EMAIL_BODY_PLAIN);

                // The second argument of SaveToFolder is true, and SavedAs then holds the written
                // file's path, which AddAttachment uses to attach it.
                foreach (Attachment attachment in EmailProcessor.email_being_processed.mailbee_email.Attachments)
                {

                    bool bSave = attachment.SaveToFolder(Path.GetTempPath(), true);

                    smtp.AddAttachment(attachment.SavedAs);

                }




                OutputHandler.SendMessage("Now, connecting to SMTP service and attempting to send the email.");


                // The order is connect, greeting, login, send. The boolean results are not checked
                // here, and Send is noted as throwing on failure.
                bool connect_result = smtp.Connect();
                smtp.Hello();
                OutputHandler.SendMessage("<b>Result:</b>");


                bool login_result = smtp.Login();


                OutputHandler.SendMessage("And now, sending the email...");
                // UTF-8 is set for both the message and the request encoding just before sending,
                // so non-ASCII subjects and bodies are encoded consistently.
                smtp.Message.Charset = "UTF-8";
                smtp.RequestEncoding = Encoding.UTF8;

                bool send_result = smtp.Send(); // throws Exception


                OutputHandler.SendMessage("<b>Forwarding operation completed.</b>");


                // Errors while deleting are swallowed, so one file that cannot be removed neither
                // stops the rest nor fails an email that was already sent.
                foreach (Attachment attachment in EmailProcessor.email_being_processed.mailbee_email.Attachments)
                {
                    try
                    {
                        File.Delete(attachment.SavedAs);
                    }
                    catch
                    {
                    }
                }
            }



        }

        /// <summary>
        /// Forwarding only sends mail and adds no fields for later actions to read.
        /// </summary>
        public override List<string> ActionGetAddedFields()
        {
            return new List<string>();
        }


        /// <summary>
        /// No per-batch state is kept, since each run builds and disposes its own Smtp client.
        /// </summary>
        public override void OnFinishedProcessingABatchOfEmailsSpecific()
        {
        }

        public override void OnFinishedProcessingAnEmailSpecific()
        {
        }


        override protected void DisposeSpecific()
        {
        }
    }

}
