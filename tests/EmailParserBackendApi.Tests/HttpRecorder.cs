using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Text;
using System.Threading;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// A small HTTP server on a free port of 127.0.0.1 that records every request it receives and
    /// answers each with status and body (a path containing "/fail" gets 500).
    /// </summary>
    public sealed class HttpRecorder : IDisposable
    {
        public class Request
        {
            public string method;
            public string path_and_query;
            public NameValueCollection headers;
            public string content_type;
            public string body;
        }

        public readonly string base_uri;
        public int status = 200;
        public string body = "{\"ok\":true}";
        readonly List<Request> requests = new List<Request>();
        readonly HttpListener listener = new HttpListener();
        readonly Thread thread;

        public HttpRecorder()
        {
            base_uri = "http://127.0.0.1:" + DovecotServer.FreePort() + "/";
            listener.Prefixes.Add(base_uri);
            listener.Start();
            thread = new Thread(Serve) { IsBackground = true };
            thread.Start();
        }

        /// <summary>The requests received so far, in order.</summary>
        public List<Request> Requests
        {
            get { lock (requests) return new List<Request>(requests); }
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string request_body;
                using (StreamReader reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                    request_body = reader.ReadToEnd();
                lock (requests)
                    requests.Add(new Request
                    {
                        method = context.Request.HttpMethod,
                        path_and_query = context.Request.Url.PathAndQuery,
                        headers = new NameValueCollection(context.Request.Headers),
                        content_type = context.Request.ContentType,
                        body = request_body
                    });
                context.Response.StatusCode = context.Request.Url.AbsolutePath.Contains("/fail") ? 500 : status;
                byte[] answer = Encoding.UTF8.GetBytes(body);
                context.Response.ContentType = "application/json";
                context.Response.ContentLength64 = answer.Length;
                context.Response.OutputStream.Write(answer, 0, answer.Length);
                context.Response.Close();
            }
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
