// Stand-in server for the cloud services the backend and its client libraries call (Google and
// Microsoft sign-in, Gmail, Drive, Sheets, Microsoft Graph, Exchange Web Services, AWS Lambda and
// IAM, the IFTTT webhook). It cannot be the real services: it is a small local replacement that
// listens on 127.0.0.1 and keeps its state in files under the data folder given at its start.
//
// Usage: CloudStandIn.exe <port> <data folder>
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;

namespace CloudStandIn
{
    internal static class Program
    {
        /// <summary>Each service answers the requests whose path it knows and returns false for the others.</summary>
        private static readonly List<Func<HttpListenerContext, bool>> handlers = new List<Func<HttpListenerContext, bool>>();

        private static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: CloudStandIn.exe <port> <data folder>");
                return 1;
            }
            Store.Open(args[1]);
            Http.base_address = "http://127.0.0.1:" + args[0];
            handlers.Add(SignIn.Handle);
            handlers.Add(Google.Handle);
            handlers.Add(Microsoft.Handle);
            handlers.Add(Aws.Handle);
            handlers.Add(Ifttt.Handle);

            HttpListener listener = new HttpListener();
            listener.Prefixes.Add(Http.base_address + "/");
            listener.Start();
            Console.WriteLine("listening on " + Http.base_address);
            while (listener.IsListening)
            {
                HttpListenerContext context = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Serve(context));
            }
            return 0;
        }

        private static void Serve(HttpListenerContext context)
        {
            try
            {
                lock (Store.mutex)
                {
                    foreach (var handler in handlers)
                    {
                        if (handler(context))
                            return;
                    }
                }
                Http.WriteJson(context, 404, new { error = new { code = 404, message = "Not found: " + context.Request.Url.AbsolutePath } });
            }
            catch (Exception e)
            {
                Console.Error.WriteLine(e.ToString());
                try { Http.WriteJson(context, 500, new { error = new { code = 500, message = e.Message } }); } catch { }
            }
        }
    }
}
