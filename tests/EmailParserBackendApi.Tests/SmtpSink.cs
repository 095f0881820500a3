using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// An SMTP receiver for the tests on a free port of 127.0.0.1: plain text (no STARTTLS), accepts
    /// any AUTH PLAIN/LOGIN, and keeps every message it receives with its envelope.
    /// </summary>
    public class SmtpSink : IDisposable
    {
        public class Received
        {
            public string mail_from;
            public List<string> rcpt_to = new List<string>();
            public string user;
            public byte[] data;
        }

        public readonly int port;
        readonly TcpListener listener;
        readonly List<Received> received = new List<Received>();

        public SmtpSink()
        {
            listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            port = ((IPEndPoint)listener.LocalEndpoint).Port;
            new Thread(Accept) { IsBackground = true }.Start();
        }

        /// <summary>The messages received so far.</summary>
        public List<Received> Messages
        {
            get
            {
                lock (received)
                    return new List<Received>(received);
            }
        }

        public void Clear()
        {
            lock (received)
                received.Clear();
        }

        /// <summary>Waits until at least count messages have arrived (or the timeout passes); returns them.</summary>
        public List<Received> WaitFor(int count, int timeout_ms = 15000)
        {
            DateTime give_up = DateTime.Now.AddMilliseconds(timeout_ms);
            while (Messages.Count < count && DateTime.Now < give_up)
                Thread.Sleep(50);
            return Messages;
        }

        void Accept()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = listener.AcceptTcpClient();
                }
                catch (Exception)
                {
                    return;
                }
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        void Serve(TcpClient client)
        {
            try
            {
                using (client)
                using (NetworkStream stream = client.GetStream())
                {
                    Received current = new Received();
                    Write(stream, "220 sink ESMTP ready");
                    string line;
                    while ((line = ReadLine(stream)) != null)
                    {
                        string command = line.ToUpperInvariant();
                        if (command.StartsWith("EHLO"))
                            Write(stream, "250-sink\r\n250-8BITMIME\r\n250-AUTH PLAIN LOGIN\r\n250 SIZE 50000000");
                        else if (command.StartsWith("HELO"))
                            Write(stream, "250 sink");
                        else if (command.StartsWith("AUTH PLAIN"))
                        {
                            string[] parts = line.Split(' ');
                            if (parts.Length < 3)
                            {
                                Write(stream, "334 ");
                                parts = new[] { "", "", ReadLine(stream) };
                            }
                            string[] plain = Encoding.UTF8.GetString(Convert.FromBase64String(parts[2])).Split('\0');
                            current.user = plain.Length > 1 ? plain[1] : "";
                            Write(stream, "235 2.7.0 ok");
                        }
                        else if (command.StartsWith("AUTH LOGIN"))
                        {
                            Write(stream, "334 VXNlcm5hbWU6");
                            current.user = Encoding.UTF8.GetString(Convert.FromBase64String(ReadLine(stream)));
                            Write(stream, "334 UGFzc3dvcmQ6");
                            ReadLine(stream);
                            Write(stream, "235 2.7.0 ok");
                        }
                        else if (command.StartsWith("MAIL FROM:"))
                        {
                            current = new Received { user = current.user, mail_from = Address(line) };
                            Write(stream, "250 ok");
                        }
                        else if (command.StartsWith("RCPT TO:"))
                        {
                            current.rcpt_to.Add(Address(line));
                            Write(stream, "250 ok");
                        }
                        else if (command == "DATA")
                        {
                            Write(stream, "354 go ahead");
                            MemoryStream data = new MemoryStream();
                            byte[] data_line;
                            while ((data_line = ReadLineBytes(stream)) != null && !(data_line.Length == 1 && data_line[0] == '.'))
                            {
                                int skip = data_line.Length > 1 && data_line[0] == '.' && data_line[1] == '.' ? 1 : 0;
                                data.Write(data_line, skip, data_line.Length - skip);
                                data.WriteByte((byte)'\r');
                                data.WriteByte((byte)'\n');
                            }
                            current.data = data.ToArray();
                            lock (received)
                                received.Add(current);
                            current = new Received { user = current.user };
                            Write(stream, "250 queued");
                        }
                        else if (command == "QUIT")
                        {
                            Write(stream, "221 bye");
                            return;
                        }
                        else if (command == "RSET" || command == "NOOP")
                            Write(stream, "250 ok");
                        else
                            Write(stream, "502 unknown command");
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        static string Address(string line)
        {
            int start = line.IndexOf('<');
            int end = line.IndexOf('>');
            return start >= 0 && end > start ? line.Substring(start + 1, end - start - 1) : line.Substring(line.IndexOf(':') + 1).Trim();
        }

        static string ReadLine(NetworkStream stream)
        {
            byte[] bytes = ReadLineBytes(stream);
            return bytes == null ? null : Encoding.UTF8.GetString(bytes);
        }

        // A line without its CRLF, read byte by byte (8BITMIME bodies keep their bytes).
        static byte[] ReadLineBytes(NetworkStream stream)
        {
            MemoryStream line = new MemoryStream();
            int b;
            while ((b = stream.ReadByte()) != -1)
            {
                if (b == '\n')
                    break;
                line.WriteByte((byte)b);
            }
            if (b == -1 && line.Length == 0)
                return null;
            if (line.Length > 0 && line.GetBuffer()[line.Length - 1] == '\r')
                line.SetLength(line.Length - 1);
            return line.ToArray();
        }

        static void Write(NetworkStream stream, string reply)
        {
            byte[] bytes = Encoding.ASCII.GetBytes(reply + "\r\n");
            stream.Write(bytes, 0, bytes.Length);
        }

        public void Dispose()
        {
            listener.Stop();
        }
    }
}
