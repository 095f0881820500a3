using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Web;
using MimeKit;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudStandIn
{
    /// <summary>
    /// The Google part of the stand-in server: the Gmail v1 calls (profile, history, messages, labels
    /// and the batch address), Drive v3 files and Sheets v4 spreadsheets, each for the account of the
    /// request's bearer token.
    /// - Gmail: a label is a mail folder of the account (its id is its name; "INBOX" is the inbox), a
    ///   message id is the Store id, a historyId is the Store's change sequence.
    /// - Drive and Sheets: every file is a spreadsheet, kept as a JSON file under files/sheets.
    /// </summary>
    internal static class Google
    {
        const string spreadsheet_mime_type = "application/vnd.google-apps.spreadsheet";

        /// <summary>An answer to one call: a status and a JSON value (null for an empty body).</summary>
        class Answer
        {
            public int status;
            public object json;
            public Answer(int status, object json) { this.status = status; this.json = json; }
        }

        public static bool Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (path == "/batch/gmail/v1" && context.Request.HttpMethod == "POST")
            {
                Batch(context);
                return true;
            }
            if (!path.StartsWith("/gmail/v1/") && !path.StartsWith("/drive/v3/") && !path.StartsWith("/v4/spreadsheets"))
                return false;
            Answer answer = Call(Store.AccountOf(context), context.Request.HttpMethod, context.Request.RawUrl, Http.ReadBody(context));
            if (answer.json == null)
            {
                context.Response.StatusCode = answer.status;
                context.Response.OutputStream.Close();
            }
            else
                Http.WriteJson(context, answer.status, answer.json);
            return true;
        }

        static Answer Error(int code, string message, string status)
        {
            return new Answer(code, new { error = new { code = code, message = message, status = status } });
        }

        /// <summary>One call; raw_url is the path and query as sent (path segments still escaped).</summary>
        static Answer Call(string account, string method, string raw_url, byte[] body)
        {
            if (account == null)
                return Error(401, "Request had invalid authentication credentials.", "UNAUTHENTICATED");
            int query_start = raw_url.IndexOf('?');
            string raw_path = query_start < 0 ? raw_url : raw_url.Substring(0, query_start);
            NameValueCollection query = HttpUtility.ParseQueryString(query_start < 0 ? "" : raw_url.Substring(query_start + 1));
            string[] segments = raw_path.Trim('/').Split('/').Select(Uri.UnescapeDataString).ToArray();
            JObject json = body.Length > 0 ? JObject.Parse(Encoding.UTF8.GetString(body)) : new JObject();
            try
            {
                if (segments[0] == "gmail")
                    return Gmail(account, method, segments, query, json);
                if (segments[0] == "drive")
                    return Drive(account, method, segments, query, json);
                return Sheets(account, method, segments, json);
            }
            catch (IndexOutOfRangeException)
            {
                return Error(404, "Not found: " + raw_path, "NOT_FOUND");
            }
        }

        // ---- Gmail ----

        static Answer Gmail(string account, string method, string[] s, NameValueCollection query, JObject body)
        {
            // gmail/v1/users/{userId}/...
            if (s[1] != "v1" || s[2] != "users")
                return Error(404, "Not found", "NOT_FOUND");
            if (s[3] != "me" && !s[3].Equals(account, StringComparison.OrdinalIgnoreCase))
                return Error(403, "Delegation denied for " + account, "PERMISSION_DENIED");
            string what = s[4];
            if (what == "profile" && method == "GET")
                return new Answer(200, new { emailAddress = account, messagesTotal = Store.Messages(account).Count, historyId = Store.CurrentSequence.ToString() });
            if (what == "history" && method == "GET")
                return History(account, query);
            if (what == "labels")
                return Labels(account, method, s, body);
            if (what == "messages")
                return Messages(account, method, s, query, body);
            return Error(404, "Not found", "NOT_FOUND");
        }

        static Answer History(string account, NameValueCollection query)
        {
            long start;
            if (!long.TryParse(query["startHistoryId"], out start))
                return Error(400, "Invalid startHistoryId", "INVALID_ARGUMENT");
            string label = query["labelId"];
            var history = new List<object>();
            foreach (Store.Change change in Store.ChangesSince(account, start))
            {
                if (label != null && !change.folder.Equals(label, StringComparison.OrdinalIgnoreCase))
                    continue;
                var message = new { id = change.id, threadId = change.id, labelIds = new[] { change.folder } };
                if (change.kind == "added")
                    history.Add(new { id = change.sequence.ToString(), messages = new[] { message }, messagesAdded = new[] { new { message = message } } });
                else if (change.kind == "moved")
                    history.Add(new { id = change.sequence.ToString(), messages = new[] { message }, labelsAdded = new[] { new { message = message, labelIds = new[] { change.folder } } } });
            }
            var answer = new JObject { ["historyId"] = Store.CurrentSequence.ToString() };
            if (history.Count > 0)
                answer["history"] = JArray.FromObject(history);
            return new Answer(200, answer);
        }

        static object LabelJson(string account, string folder)
        {
            var messages = Store.Messages(account, folder);
            return new
            {
                id = folder,
                name = folder,
                type = folder == Store.INBOX ? "system" : "user",
                messagesTotal = messages.Count,
                threadsTotal = messages.Count
            };
        }

        static Answer Labels(string account, string method, string[] s, JObject body)
        {
            List<string> folders = Store.Folders(account);
            if (s.Length == 5 && method == "GET")
                return new Answer(200, new { labels = folders.Select(f => LabelJson(account, f)).ToList() });
            if (s.Length == 5 && method == "POST")
            {
                string name = (string)body["name"];
                if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                    return Error(400, "Invalid label name", "INVALID_ARGUMENT");
                if (folders.Any(f => f.Equals(name, StringComparison.OrdinalIgnoreCase)))
                    return Error(409, "Label name exists or conflicts", "ALREADY_EXISTS");
                Store.CreateFolder(account, name);
                return new Answer(200, LabelJson(account, name));
            }
            if (s.Length == 6 && method == "GET")
            {
                string folder = folders.FirstOrDefault(f => f == s[5]);
                return folder == null ? Error(404, "Requested entity was not found.", "NOT_FOUND") : new Answer(200, LabelJson(account, folder));
            }
            return Error(404, "Not found", "NOT_FOUND");
        }

        static Answer Messages(string account, string method, string[] s, NameValueCollection query, JObject body)
        {
            if (s.Length == 5 && method == "GET")
                return ListMessages(account, query);
            if (s.Length == 6 && s[5] == "batchDelete" && method == "POST")
            {
                foreach (string id in body["ids"] ?? new JArray())
                {
                    Store.MailItem item = Store.Find(account, id);
                    if (item != null)
                        Store.Delete(item);
                }
                return new Answer(204, null);
            }
            Store.MailItem message = Store.Find(account, s[5]);
            if (message == null)
                return Error(404, "Requested entity was not found.", "NOT_FOUND");
            if (s.Length == 6 && method == "GET")
                return new Answer(200, MessageJson(message, query["format"] ?? "full"));
            if (s.Length == 7 && s[6] == "modify" && method == "POST")
            {
                // A message is in one folder: adding a label moves it there; removing its own label
                // without adding another leaves it where it is.
                string target = (body["addLabelIds"] ?? new JArray()).Select(l => (string)l).FirstOrDefault(l => l != "UNREAD" && l != message.folder);
                if (target != null)
                {
                    if (!Store.Folders(account).Contains(target))
                        return Error(400, "Invalid label: " + target, "INVALID_ARGUMENT");
                    Store.Move(message, target);
                    message = Store.Find(account, message.id);
                }
                return new Answer(200, MessageJson(message, "minimal"));
            }
            return Error(404, "Not found", "NOT_FOUND");
        }

        static Answer ListMessages(string account, NameValueCollection query)
        {
            string[] label_ids = query.GetValues("labelIds") ?? new string[0];
            // Newest first, as Gmail lists them.
            IEnumerable<Store.MailItem> found = Store.Messages(account).Where(m => label_ids.All(l => m.folder.Equals(l, StringComparison.OrdinalIgnoreCase))).Reverse();
            if (!string.IsNullOrWhiteSpace(query["q"]))
                found = found.Where(m => Matches(m, query["q"]));
            List<Store.MailItem> list = found.ToList();
            int start = 0, max = 100;
            int.TryParse(query["pageToken"], out start);
            int.TryParse(query["maxResults"] ?? "100", out max);
            var page = list.Skip(start).Take(max).Select(m => new { id = m.id, threadId = m.id }).ToList();
            var answer = new JObject { ["resultSizeEstimate"] = list.Count };
            if (page.Count > 0)
                answer["messages"] = JArray.FromObject(page);
            if (start + max < list.Count)
                answer["nextPageToken"] = (start + max).ToString();
            return new Answer(200, answer);
        }

        /// <summary>A small part of Gmail's search: every word must match; from:, to: and subject: look in that header, other words in the whole message.</summary>
        static bool Matches(Store.MailItem item, string q)
        {
            MimeMessage message = MimeMessage.Load(item.path);
            foreach (string term in q.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int colon = term.IndexOf(':');
                string key = colon > 0 ? term.Substring(0, colon).ToLowerInvariant() : "";
                string value = (colon > 0 ? term.Substring(colon + 1) : term).Trim('"');
                string text;
                if (key == "from") text = message.From.ToString();
                else if (key == "to") text = message.To.ToString();
                else if (key == "subject") text = message.Subject ?? "";
                else text = message.Subject + " " + message.From + " " + message.To + " " + message.TextBody + " " + message.HtmlBody;
                if (text.IndexOf(value, StringComparison.OrdinalIgnoreCase) < 0)
                    return false;
            }
            return true;
        }

        static JObject MessageJson(Store.MailItem item, string format)
        {
            byte[] eml = File.ReadAllBytes(item.path);
            MimeMessage message;
            using (var stream = new MemoryStream(eml))
                message = MimeMessage.Load(stream);
            DateTimeOffset date = message.Date != DateTimeOffset.MinValue ? message.Date : new DateTimeOffset(item.time);
            var answer = new JObject
            {
                ["id"] = item.id,
                ["threadId"] = item.id,
                ["labelIds"] = new JArray(item.folder),
                ["internalDate"] = date.ToUnixTimeMilliseconds().ToString(),
                ["historyId"] = item.sequence_added.ToString(),
                ["sizeEstimate"] = eml.Length
            };
            if (format == "raw")
                answer["raw"] = Convert.ToBase64String(eml).Replace('+', '-').Replace('/', '_');
            else if (format != "minimal")
                answer["payload"] = new JObject
                {
                    ["mimeType"] = message.Body != null ? message.Body.ContentType.MimeType : "text/plain",
                    ["headers"] = new JArray(message.Headers.Select(h => new JObject { ["name"] = h.Field, ["value"] = h.Value }))
                };
            return answer;
        }

        /// <summary>
        /// The batch address: a multipart/mixed body of HTTP requests (request line with an absolute
        /// address, headers, body); the answer is a multipart/mixed of HTTP answers in the same order.
        /// </summary>
        static void Batch(HttpListenerContext context)
        {
            string content_type = context.Request.ContentType ?? "";
            int b = content_type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (b < 0)
            {
                Http.WriteJson(context, 400, new { error = new { code = 400, message = "A multipart/mixed body is needed", status = "INVALID_ARGUMENT" } });
                return;
            }
            string boundary = content_type.Substring(b + 9).Trim('"', ' ');
            string outer_account = Store.AccountOf(context);
            string text = Http.ReadBodyText(context);
            var answer = new StringBuilder();
            string answer_boundary = "batch_" + Guid.NewGuid().ToString("N");
            int n = 0;
            foreach (string part in text.Split(new[] { "--" + boundary }, StringSplitOptions.None))
            {
                string p = part.Replace("\r\n", "\n").TrimStart('\n');
                if (p.Trim().Length == 0 || p.StartsWith("--"))
                    continue;
                // The part's own headers, then the HTTP request: request line, headers, body. The
                // outer request's token stands for every part.
                string[] lines = p.Substring(p.IndexOf("\n\n") + 2).Split('\n');
                string[] request_line = lines[0].Trim().Split(' ');
                int i = 1;
                while (i < lines.Length && lines[i].Trim().Length > 0)
                    i++;
                string part_body = string.Join("\n", lines.Skip(i + 1)).Trim();
                Uri url = new Uri(new Uri(Http.base_address), request_line[1]);
                Answer a = Call(outer_account, request_line[0], url.PathAndQuery, Encoding.UTF8.GetBytes(part_body));
                answer.Append("--" + answer_boundary + "\r\n");
                answer.Append("Content-Type: application/http\r\nContent-ID: <response-" + (++n) + ">\r\n\r\n");
                answer.Append("HTTP/1.1 " + a.status + " " + (HttpStatusCode)a.status + "\r\n");
                answer.Append("Content-Type: application/json; charset=UTF-8\r\n\r\n");
                answer.Append(a.json == null ? "" : JsonConvert.SerializeObject(a.json));
                answer.Append("\r\n");
            }
            answer.Append("--" + answer_boundary + "--\r\n");
            Http.WriteText(context, 200, "multipart/mixed; boundary=" + answer_boundary, answer.ToString());
        }

        // ---- Drive and Sheets: spreadsheets as JSON files ----

        class SheetData
        {
            public int sheetId;
            public string title;
            public List<List<object>> rows = new List<List<object>>();
        }

        class SpreadsheetFile
        {
            public string id;
            public string name;
            public string account;
            public List<SheetData> sheets = new List<SheetData>();
        }

        static string SpreadsheetPath(string id)
        {
            return Path.Combine(Store.FilesFolder("sheets"), id + ".json");
        }

        static SpreadsheetFile LoadSpreadsheet(string account, string id)
        {
            if (id.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || !File.Exists(SpreadsheetPath(id)))
                return null;
            var file = JsonConvert.DeserializeObject<SpreadsheetFile>(File.ReadAllText(SpreadsheetPath(id)));
            return file.account.Equals(account, StringComparison.OrdinalIgnoreCase) ? file : null;
        }

        static void SaveSpreadsheet(SpreadsheetFile file)
        {
            File.WriteAllText(SpreadsheetPath(file.id), JsonConvert.SerializeObject(file, Formatting.Indented));
        }

        static SpreadsheetFile NewSpreadsheet(string account, string name)
        {
            var file = new SpreadsheetFile() { id = Guid.NewGuid().ToString("N"), name = name ?? "Untitled spreadsheet", account = account };
            file.sheets.Add(new SheetData() { sheetId = 0, title = "Sheet1" });
            SaveSpreadsheet(file);
            return file;
        }

        static object DriveFileJson(SpreadsheetFile file)
        {
            return new { kind = "drive#file", id = file.id, name = file.name, mimeType = spreadsheet_mime_type };
        }

        static Answer NotFound(string id)
        {
            return Error(404, "File not found: " + id + ".", "NOT_FOUND");
        }

        static Answer Drive(string account, string method, string[] s, NameValueCollection query, JObject body)
        {
            // drive/v3/files[/{fileId}]
            if (s[1] != "v3" || s[2] != "files")
                return Error(404, "Not found", "NOT_FOUND");
            if (s.Length == 3 && method == "GET")
            {
                var files = Directory.GetFiles(Store.FilesFolder("sheets"), "*.json")
                    .Select(f => JsonConvert.DeserializeObject<SpreadsheetFile>(File.ReadAllText(f)))
                    .Where(f => f.account.Equals(account, StringComparison.OrdinalIgnoreCase))
                    .OrderBy(f => f.name).ThenBy(f => f.id).ToList();
                int start = 0, max = 100;
                int.TryParse(query["pageToken"], out start);
                int.TryParse(query["pageSize"] ?? "100", out max);
                var answer = new JObject { ["kind"] = "drive#fileList", ["files"] = JArray.FromObject(files.Skip(start).Take(max).Select(DriveFileJson)) };
                if (start + max < files.Count)
                    answer["nextPageToken"] = (start + max).ToString();
                return new Answer(200, answer);
            }
            if (s.Length == 3 && method == "POST")
            {
                string mime_type = (string)body["mimeType"];
                if (mime_type != spreadsheet_mime_type)
                    return Error(400, "Only spreadsheets can be created here, not " + mime_type, "INVALID_ARGUMENT");
                return new Answer(200, DriveFileJson(NewSpreadsheet(account, (string)body["name"])));
            }
            SpreadsheetFile file = LoadSpreadsheet(account, s[3]);
            if (file == null)
                return NotFound(s[3]);
            if (s.Length == 4 && method == "GET")
                return new Answer(200, DriveFileJson(file));
            if (s.Length == 4 && method == "PATCH")
            {
                if (body["name"] != null)
                    file.name = (string)body["name"];
                SaveSpreadsheet(file);
                return new Answer(200, DriveFileJson(file));
            }
            if (s.Length == 4 && method == "DELETE")
            {
                File.Delete(SpreadsheetPath(file.id));
                return new Answer(204, null);
            }
            return Error(404, "Not found", "NOT_FOUND");
        }

        static object SpreadsheetJson(SpreadsheetFile file)
        {
            return new
            {
                spreadsheetId = file.id,
                properties = new { title = file.name },
                sheets = file.sheets.Select(sheet => new { properties = new { sheetId = sheet.sheetId, title = sheet.title } }).ToList(),
                spreadsheetUrl = Http.base_address + "/spreadsheets/d/" + file.id
            };
        }

        /// <summary>The sheet of an A1 range ('Sheet name'!A1, Sheet!A:C or a sheet name alone).</summary>
        static SheetData SheetOfRange(SpreadsheetFile file, string range)
        {
            int bang = range.LastIndexOf('!');
            string title = bang < 0 ? range : range.Substring(0, bang);
            if (title.Length > 1 && title.StartsWith("'") && title.EndsWith("'"))
                title = title.Substring(1, title.Length - 2).Replace("''", "'");
            return file.sheets.FirstOrDefault(sheet => sheet.title == title);
        }

        static string ColumnName(int count)
        {
            string name = "";
            for (; count > 0; count = (count - 1) / 26)
                name = (char)('A' + (count - 1) % 26) + name;
            return name;
        }

        static string A1(SheetData sheet, int first_row, int last_row, int columns)
        {
            return "'" + sheet.title.Replace("'", "''") + "'!A" + first_row + ":" + ColumnName(Math.Max(columns, 1)) + last_row;
        }

        static Answer Sheets(string account, string method, string[] s, JObject body)
        {
            // v4/spreadsheets/{id}[:batchUpdate][/values/{range}[:append]]
            bool batch_update = s[2].EndsWith(":batchUpdate");
            string id = batch_update ? s[2].Substring(0, s[2].Length - ":batchUpdate".Length) : s[2];
            SpreadsheetFile file = LoadSpreadsheet(account, id);
            if (file == null)
                return Error(404, "Requested entity was not found.", "NOT_FOUND");
            if (s.Length == 3 && !batch_update && method == "GET")
                return new Answer(200, SpreadsheetJson(file));
            if (s.Length == 3 && batch_update && method == "POST")
            {
                var replies = new List<object>();
                foreach (JToken request in body["requests"] ?? new JArray())
                {
                    string title = (string)request["addSheet"]?["properties"]?["title"];
                    if (title == null)
                        return Error(400, "Only addSheet requests are served here", "INVALID_ARGUMENT");
                    if (file.sheets.Any(sheet => sheet.title.Equals(title, StringComparison.OrdinalIgnoreCase)))
                        return Error(400, "A sheet with the name \"" + title + "\" already exists.", "INVALID_ARGUMENT");
                    var added = new SheetData() { sheetId = file.sheets.Max(sheet => sheet.sheetId) + 1, title = title };
                    file.sheets.Add(added);
                    replies.Add(new { addSheet = new { properties = new { sheetId = added.sheetId, title = added.title } } });
                }
                SaveSpreadsheet(file);
                return new Answer(200, new { spreadsheetId = file.id, replies = replies });
            }
            if (s.Length == 5 && s[3] == "values")
            {
                bool append = s[4].EndsWith(":append");
                string range = append ? s[4].Substring(0, s[4].Length - ":append".Length) : s[4];
                SheetData sheet = SheetOfRange(file, range);
                if (sheet == null)
                    return Error(400, "Unable to parse range: " + range, "INVALID_ARGUMENT");
                if (!append && method == "GET")
                {
                    var answer = new JObject { ["range"] = A1(sheet, 1, Math.Max(sheet.rows.Count, 1), sheet.rows.Select(r => r.Count).DefaultIfEmpty(0).Max()), ["majorDimension"] = "ROWS" };
                    if (sheet.rows.Count > 0)
                        answer["values"] = JArray.FromObject(sheet.rows);
                    return new Answer(200, answer);
                }
                if (append && method == "POST")
                {
                    var rows = (body["values"] ?? new JArray()).Select(row => row.Select(cell => ((JValue)cell).Value).ToList()).ToList();
                    int first = sheet.rows.Count + 1;
                    sheet.rows.AddRange(rows);
                    SaveSpreadsheet(file);
                    int columns = rows.Select(r => r.Count).DefaultIfEmpty(0).Max();
                    return new Answer(200, new
                    {
                        spreadsheetId = file.id,
                        tableRange = first > 1 ? A1(sheet, 1, first - 1, columns) : null,
                        updates = new
                        {
                            spreadsheetId = file.id,
                            updatedRange = A1(sheet, first, sheet.rows.Count, columns),
                            updatedRows = rows.Count,
                            updatedColumns = columns,
                            updatedCells = rows.Sum(r => r.Count)
                        }
                    });
                }
            }
            return Error(404, "Not found", "NOT_FOUND");
        }
    }
}
