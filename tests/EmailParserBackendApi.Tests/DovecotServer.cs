using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using MailKit;
using MailKit.Net.Imap;
using MailKit.Security;
using MimeKit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// A private Dovecot server (Debian's dovecot-imapd and dovecot-pop3d) for the tests of one
    /// class: its own configuration in a new temporary folder, IMAP, IMAPS, POP3 and POP3S on free
    /// ports of 127.0.0.1, a self-signed certificate, one passwd-file user (USER / PASSWORD) with a
    /// maildir. Stopped and removed on Dispose. Must run as root (it drops to nobody for the mail).
    /// </summary>
    public class DovecotServer : IDisposable
    {
        public const string USER = "test";
        public const string PASSWORD = "secret";
        public const string HOST = "127.0.0.1";

        public readonly int imap_port;
        public readonly int imaps_port;
        public readonly int pop3_port;
        public readonly int pop3s_port;
        readonly string folder;
        readonly string config;
        readonly Process server;

        public DovecotServer()
        {
            TestEnvironment.EnsureInitialized();
            // A short path: Dovecot's unix sockets live under base_dir and their paths must stay short.
            folder = Path.Combine("/tmp", "dv" + Guid.NewGuid().ToString("N").Substring(0, 10));
            Directory.CreateDirectory(folder);
            Run("chmod", "755 " + folder);
            string mail = Path.Combine(folder, "mail");
            Directory.CreateDirectory(mail);
            Run("chown", "nobody:nogroup " + mail);
            Run("openssl", "req -x509 -newkey rsa:2048 -nodes -days 2 -subj /CN=localhost -keyout " +
                Path.Combine(folder, "key.pem") + " -out " + Path.Combine(folder, "cert.pem"));
            File.WriteAllText(Path.Combine(folder, "passwd"), USER + ":{PLAIN}" + PASSWORD + "::::::\n");

            imap_port = FreePort();
            imaps_port = FreePort();
            pop3_port = FreePort();
            pop3s_port = FreePort();
            config = Path.Combine(folder, "dovecot.conf");
            File.WriteAllText(config, string.Join("\n", new[]
            {
                "base_dir = " + Path.Combine(folder, "run"),
                "instance_name = " + Path.GetFileName(folder),
                "protocols = imap pop3",
                "listen = 127.0.0.1",
                "log_path = " + Path.Combine(folder, "dovecot.log"),
                "default_internal_user = dovecot",
                "default_login_user = dovenull",
                "disable_plaintext_auth = no",
                "auth_mechanisms = plain login",
                "auth_failure_delay = 0",
                "ssl = yes",
                "ssl_cert = <" + Path.Combine(folder, "cert.pem"),
                "ssl_key = <" + Path.Combine(folder, "key.pem"),
                "mail_location = maildir:" + mail + "/%u/Maildir",
                "pop3_uidl_format = %08Xu%08Xv",
                "namespace inbox {", "  inbox = yes", "  separator = .", "  prefix =", "}",
                "passdb {", "  driver = passwd-file", "  args = scheme=PLAIN username_format=%u " + Path.Combine(folder, "passwd"), "}",
                "userdb {", "  driver = static", "  args = uid=nobody gid=nogroup home=" + mail + "/%u", "}",
                "service imap-login {",
                "  inet_listener imap {", "    address = 127.0.0.1", "    port = " + imap_port, "  }",
                "  inet_listener imaps {", "    address = 127.0.0.1", "    port = " + imaps_port, "  }",
                "}",
                "service pop3-login {",
                "  inet_listener pop3 {", "    address = 127.0.0.1", "    port = " + pop3_port, "  }",
                "  inet_listener pop3s {", "    address = 127.0.0.1", "    port = " + pop3s_port, "  }",
                "}",
                "protocol imap {", "  mail_max_userip_connections = 50", "}",
                "protocol pop3 {", "  mail_max_userip_connections = 50", "}",
                ""
            }));
            // In the foreground as a child process: a daemon would keep the output pipes of Run open.
            server = Process.Start(new ProcessStartInfo(Tool("dovecot"), "-F -c " + config) { UseShellExecute = false });

            DateTime give_up = DateTime.Now.AddSeconds(30);
            while (true)
            {
                try
                {
                    using (ImapClient client = Connect())
                        client.Disconnect(true);
                    break;
                }
                catch (Exception e) when (e is SocketException || e is IOException || e is ImapProtocolException)
                {
                    if (server.HasExited || DateTime.Now > give_up)
                    {
                        if (!server.HasExited)
                            server.Kill();
                        throw new Exception("Dovecot did not start: " + Log());
                    }
                    Thread.Sleep(100);
                }
            }
        }

        /// <summary>The server's log (for failure messages).</summary>
        public string Log()
        {
            string log = Path.Combine(folder, "dovecot.log");
            return File.Exists(log) ? File.ReadAllText(log) : "";
        }

        /// <summary>An IMAP connection of the test itself (outside the code under test), logged in.</summary>
        public ImapClient Connect()
        {
            ImapClient client = new ImapClient();
            client.Connect(HOST, imap_port, SecureSocketOptions.None);
            client.Authenticate(USER, PASSWORD);
            return client;
        }

        /// <summary>Stores messages in a folder of the user's mailbox (created when missing) with IMAP APPEND; returns their UIDs.</summary>
        public List<uint> Append(string folder_name, params MimeMessage[] messages)
        {
            List<uint> uids = new List<uint>();
            using (ImapClient client = Connect())
            {
                IMailFolder target = GetOrCreateFolder(client, folder_name);
                foreach (MimeMessage message in messages)
                {
                    UniqueId? uid = target.Append(message);
                    uids.Add(uid.HasValue ? uid.Value.Id : 0);
                }
                client.Disconnect(true);
            }
            return uids;
        }

        /// <summary>Stores raw .eml bytes in a folder (created when missing).</summary>
        public List<uint> Append(string folder_name, params byte[][] emls)
        {
            List<MimeMessage> messages = new List<MimeMessage>();
            foreach (byte[] eml in emls)
                messages.Add(MimeMessage.Load(new MemoryStream(eml)));
            return Append(folder_name, messages.ToArray());
        }

        /// <summary>The messages now in a folder (empty when the folder does not exist).</summary>
        public List<MimeMessage> Messages(string folder_name)
        {
            List<MimeMessage> messages = new List<MimeMessage>();
            using (ImapClient client = Connect())
            {
                IMailFolder target;
                try
                {
                    target = client.GetFolder(folder_name);
                }
                catch (FolderNotFoundException)
                {
                    return messages;
                }
                target.Open(FolderAccess.ReadOnly);
                for (int i = 0; i < target.Count; i++)
                    messages.Add(target.GetMessage(i));
                client.Disconnect(true);
            }
            return messages;
        }

        /// <summary>Removes every message of a folder.</summary>
        public void Empty(string folder_name)
        {
            using (ImapClient client = Connect())
            {
                IMailFolder target = GetOrCreateFolder(client, folder_name);
                target.Open(FolderAccess.ReadWrite);
                if (target.Count > 0)
                {
                    target.AddFlags(UniqueIdRange.All, MessageFlags.Deleted, true);
                    target.Expunge();
                }
                client.Disconnect(true);
            }
        }

        static IMailFolder GetOrCreateFolder(ImapClient client, string folder_name)
        {
            if (string.Equals(folder_name, "INBOX", StringComparison.OrdinalIgnoreCase))
                return client.Inbox;
            try
            {
                return client.GetFolder(folder_name);
            }
            catch (FolderNotFoundException)
            {
                return client.GetFolder(client.PersonalNamespaces[0]).Create(folder_name, true);
            }
        }

        /// <summary>A simple message for the tests.</summary>
        public static MimeMessage Message(string from, string to, string subject, string text)
        {
            MimeMessage message = new MimeMessage();
            message.From.Add(MailboxAddress.Parse(from));
            message.To.Add(MailboxAddress.Parse(to));
            message.Subject = subject;
            message.Date = DateTimeOffset.Now;
            message.Body = new TextPart("plain") { Text = text };
            return message;
        }

        /// <summary>The client ends of the server's established connections on its IMAP port (from /proc/net/tcp).</summary>
        public List<string> ImapConnections()
        {
            string local = ":" + imap_port.ToString("X4");
            List<string> clients = new List<string>();
            foreach (string line in File.ReadAllLines("/proc/net/tcp"))
            {
                string[] columns = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                if (columns.Length > 3 && columns[1].EndsWith(local) && columns[3] == "01")
                    clients.Add(columns[2]);
            }
            return clients;
        }

        public static int FreePort()
        {
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            try
            {
                Run(Tool("doveadm"), "-c " + config + " stop");
            }
            catch (Exception)
            {
            }
            try
            {
                if (!server.WaitForExit(10000))
                    server.Kill();
            }
            catch (InvalidOperationException)
            {
            }
            try
            {
                Directory.Delete(folder, true);
            }
            catch (Exception)
            {
            }
        }

        // The server binaries are in /usr/sbin, which a test run's PATH may lack.
        static string Tool(string name)
        {
            foreach (string tool_folder in new[] { "/usr/sbin", "/usr/bin" })
                if (File.Exists(Path.Combine(tool_folder, name)))
                    return Path.Combine(tool_folder, name);
            return name;
        }

        static void Run(string file, string arguments)
        {
            ProcessStartInfo start = new ProcessStartInfo(file, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (Process process = Process.Start(start))
            {
                string error = process.StandardError.ReadToEndAsync().Result;
                string output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new Exception(file + " " + arguments + " failed: " + output + error);
            }
        }
    }
}
