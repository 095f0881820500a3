using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;

namespace CloudStandIn
{
    /// <summary>
    /// The stand-in's state, in files under the data folder:
    /// - mail/&lt;account&gt;/&lt;folder&gt;/&lt;id&gt;.eml: each mailbox is a folder of .eml files, one
    ///   folder per label or mail folder ("INBOX" is the inbox). Files dropped there appear as new mail.
    /// - state.json: the sequence of mail changes (for Gmail history, Graph delta and EWS sync), the
    ///   issued tokens, and anything else a service keeps in `Store.values`.
    /// - files/: whatever else a service keeps as files (spreadsheets, Lambda functions).
    /// </summary>
    internal static class Store
    {
        public const string INBOX = "INBOX";
        public static readonly object mutex = new object();
        public static string data_folder;
        static string mail_folder;
        static State state = new State();

        public class MailItem
        {
            public string id;
            public string account;
            public string folder;
            public long sequence_added;
            [JsonIgnore] public string path;
            [JsonIgnore] public DateTime time;
        }

        public class Change
        {
            public long sequence;
            public string account;
            public string id;
            public string folder;
            /// <summary>added, removed or moved</summary>
            public string kind;
        }

        public class Token
        {
            public string account;
            public string access_token;
            public string refresh_token;
            public DateTime expires;
        }

        class State
        {
            public long sequence;
            public List<MailItem> mail = new List<MailItem>();
            public List<Change> changes = new List<Change>();
            public List<Token> tokens = new List<Token>();
            public Dictionary<string, string> values = new Dictionary<string, string>();
        }

        public static void Open(string folder)
        {
            data_folder = Path.GetFullPath(folder);
            mail_folder = Path.Combine(data_folder, "mail");
            Directory.CreateDirectory(mail_folder);
            Directory.CreateDirectory(FilesFolder());
            string state_path = Path.Combine(data_folder, "state.json");
            if (File.Exists(state_path))
                state = JsonConvert.DeserializeObject<State>(File.ReadAllText(state_path));
            Scan();
        }

        public static void Save()
        {
            File.WriteAllText(Path.Combine(data_folder, "state.json"), JsonConvert.SerializeObject(state, Formatting.Indented));
        }

        public static string FilesFolder(string kind = null)
        {
            string folder = kind == null ? Path.Combine(data_folder, "files") : Path.Combine(data_folder, "files", kind);
            Directory.CreateDirectory(folder);
            return folder;
        }

        public static Dictionary<string, string> values { get { return state.values; } }

        public static long CurrentSequence { get { Scan(); return state.sequence; } }

        // ---- mail ----

        /// <summary>Brings the index up to the files: new files are added mail, missing ones removed, files in another folder moved.</summary>
        public static void Scan()
        {
            var found = new Dictionary<string, MailItem>();
            foreach (string account_dir in Directory.GetDirectories(mail_folder))
                foreach (string folder_dir in Directory.GetDirectories(account_dir))
                    foreach (string file in Directory.GetFiles(folder_dir, "*.eml"))
                        found[Path.GetFileNameWithoutExtension(file)] = new MailItem()
                        {
                            id = Path.GetFileNameWithoutExtension(file),
                            account = Path.GetFileName(account_dir),
                            folder = Path.GetFileName(folder_dir),
                            path = file,
                            time = File.GetLastWriteTimeUtc(file)
                        };
            bool changed = false;
            foreach (MailItem item in state.mail.ToList())
            {
                MailItem now;
                if (!found.TryGetValue(item.id, out now))
                {
                    state.mail.Remove(item);
                    AddChange(item.account, item.id, item.folder, "removed");
                    changed = true;
                }
                else if (now.folder != item.folder)
                {
                    item.folder = now.folder;
                    AddChange(item.account, item.id, item.folder, "moved");
                    changed = true;
                }
            }
            var known = new HashSet<string>(state.mail.Select(m => m.id));
            foreach (MailItem item in found.Values.Where(f => !known.Contains(f.id)).OrderBy(f => f.time).ThenBy(f => f.id))
            {
                item.sequence_added = ++state.sequence;
                state.mail.Add(item);
                state.changes.Add(new Change() { sequence = state.sequence, account = item.account, id = item.id, folder = item.folder, kind = "added" });
                changed = true;
            }
            foreach (MailItem item in state.mail)
            {
                MailItem now = found[item.id];
                item.path = now.path;
                item.time = now.time;
            }
            if (changed)
                Save();
        }

        static void AddChange(string account, string id, string folder, string kind)
        {
            state.changes.Add(new Change() { sequence = ++state.sequence, account = account, id = id, folder = folder, kind = kind });
        }

        /// <summary>The account's messages, oldest first; of one folder when folder is given.</summary>
        public static List<MailItem> Messages(string account, string folder = null)
        {
            Scan();
            return state.mail.Where(m => m.account.Equals(account, StringComparison.OrdinalIgnoreCase)
                && (folder == null || m.folder.Equals(folder, StringComparison.OrdinalIgnoreCase)))
                .OrderBy(m => m.sequence_added).ToList();
        }

        public static MailItem Find(string account, string id)
        {
            return Messages(account).FirstOrDefault(m => m.id == id);
        }

        public static List<string> Folders(string account)
        {
            string account_dir = Path.Combine(mail_folder, account);
            Directory.CreateDirectory(Path.Combine(account_dir, INBOX));
            return Directory.GetDirectories(account_dir).Select(Path.GetFileName).OrderBy(f => f).ToList();
        }

        public static void CreateFolder(string account, string folder)
        {
            Directory.CreateDirectory(Path.Combine(mail_folder, account, folder));
        }

        public static string Add(string account, string folder, byte[] eml)
        {
            CreateFolder(account, folder);
            string id = Guid.NewGuid().ToString("N");
            File.WriteAllBytes(Path.Combine(mail_folder, account, folder, id + ".eml"), eml);
            Scan();
            return id;
        }

        public static void Move(MailItem item, string folder)
        {
            CreateFolder(item.account, folder);
            File.Move(item.path, Path.Combine(mail_folder, item.account, folder, item.id + ".eml"));
            Scan();
        }

        public static void Delete(MailItem item)
        {
            File.Delete(item.path);
            Scan();
        }

        /// <summary>The account's changes after the given sequence number, oldest first.</summary>
        public static List<Change> ChangesSince(string account, long sequence)
        {
            Scan();
            return state.changes.Where(c => c.sequence > sequence && c.account.Equals(account, StringComparison.OrdinalIgnoreCase)).ToList();
        }

        // ---- sign-in ----

        public static Token IssueToken(string account)
        {
            var token = new Token()
            {
                account = account,
                access_token = "at_" + Guid.NewGuid().ToString("N"),
                refresh_token = "rt_" + Guid.NewGuid().ToString("N"),
                expires = DateTime.UtcNow.AddHours(1)
            };
            state.tokens.Add(token);
            Save();
            return token;
        }

        /// <summary>A new access token for a known refresh token, or null.</summary>
        public static Token RefreshToken(string refresh_token)
        {
            Token token = state.tokens.LastOrDefault(t => t.refresh_token == refresh_token);
            if (token == null)
                return null;
            token.access_token = "at_" + Guid.NewGuid().ToString("N");
            token.expires = DateTime.UtcNow.AddHours(1);
            Save();
            return token;
        }

        /// <summary>The account of a request's bearer token, or null when it is missing, unknown or expired.</summary>
        public static string AccountOf(System.Net.HttpListenerContext context)
        {
            string authorization = context.Request.Headers["Authorization"] ?? "";
            if (!authorization.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase))
                return null;
            string access_token = authorization.Substring(7).Trim();
            Token token = state.tokens.LastOrDefault(t => t.access_token == access_token);
            return token != null && token.expires > DateTime.UtcNow ? token.account : null;
        }
    }
}
