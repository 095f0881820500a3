using System.IO;
using System.IO.Compression;
using System.Net;
using System.Text;
using Newtonsoft.Json;

namespace CloudStandIn
{
    /// <summary>Reading requests and writing answers.</summary>
    internal static class Http
    {
        public static string base_address;

        /// <summary>The request body; gzip-compressed bodies (as Google's client sends) are unpacked.</summary>
        public static byte[] ReadBody(HttpListenerContext context)
        {
            using (MemoryStream memory = new MemoryStream())
            {
                Stream body = context.Request.InputStream;
                if ((context.Request.Headers["Content-Encoding"] ?? "").Contains("gzip"))
                    body = new GZipStream(body, CompressionMode.Decompress);
                body.CopyTo(memory);
                return memory.ToArray();
            }
        }

        public static string ReadBodyText(HttpListenerContext context)
        {
            return Encoding.UTF8.GetString(ReadBody(context));
        }

        public static void Write(HttpListenerContext context, int status, string content_type, byte[] body)
        {
            context.Response.StatusCode = status;
            context.Response.ContentType = content_type;
            context.Response.ContentLength64 = body.Length;
            context.Response.OutputStream.Write(body, 0, body.Length);
            context.Response.OutputStream.Close();
        }

        public static void WriteText(HttpListenerContext context, int status, string content_type, string body)
        {
            Write(context, status, content_type, Encoding.UTF8.GetBytes(body));
        }

        public static void WriteJson(HttpListenerContext context, int status, object value)
        {
            WriteText(context, status, "application/json; charset=utf-8", JsonConvert.SerializeObject(value));
        }

        public static void Redirect(HttpListenerContext context, string location)
        {
            context.Response.StatusCode = 302;
            context.Response.RedirectLocation = location;
            context.Response.OutputStream.Close();
        }
    }
}
