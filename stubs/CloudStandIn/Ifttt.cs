using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text.RegularExpressions;
using System.Web;

namespace CloudStandIn
{
    /// <summary>
    /// The IFTTT Webhooks trigger: POST /trigger/{event}/with/key/{key} records the body it received
    /// as files/ifttt/&lt;number&gt;_&lt;event&gt;.json (numbered in arrival order) and answers as IFTTT does.
    /// </summary>
    internal static class Ifttt
    {
        public static bool Handle(HttpListenerContext context)
        {
            Match m = Regex.Match(context.Request.Url.AbsolutePath, "^/trigger/([^/]+)/with/key/([^/]+)/?$");
            if (!m.Success || context.Request.HttpMethod != "POST")
                return false;
            string event_name = HttpUtility.UrlDecode(m.Groups[1].Value);
            string folder = Store.FilesFolder("ifttt");
            string file_event_name = new string(event_name.Select(c => Path.GetInvalidFileNameChars().Contains(c) ? '_' : c).ToArray());
            int number = Directory.GetFiles(folder, "*.json").Length + 1;
            File.WriteAllBytes(Path.Combine(folder, number.ToString("D4") + "_" + file_event_name + ".json"), Http.ReadBody(context));
            Http.WriteText(context, 200, "text/html; charset=utf-8", "Congratulations! You've fired the " + event_name + " event");
            return true;
        }
    }
}
