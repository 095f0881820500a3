/*
 * Adds fixed CORS headers to each outgoing HTTP reply and turns replies to OPTIONS preflight
 * requests into 204 No Content. AfterReceiveRequest hands the HTTP method to WCF as correlation
 * state, and WCF passes it back to BeforeSendReply for the same request. Both messages are also
 * printed to the console.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Dispatcher;
using System.Net;
using System.ServiceModel.Web;

namespace EmailParserBackendApi
{
	public class MessageInspector : IDispatchMessageInspector
	{
		Dictionary<string, string> cors_headers = new Dictionary<string, string>();

		public MessageInspector() 
		{
			cors_headers.Add("Access-Control-Allow-Origin", "http://localhost:62713");
			cors_headers.Add("Access-Control-Allow-Methods", "OPTIONS, GET, POST, PUT, DELETE");
			cors_headers.Add("Access-Control-Allow-Headers", "Content-Type, Access-Control-Allow-Headers, Authorization, X-Requested-With");
		}

		public object AfterReceiveRequest(ref Message request, IClientChannel channel, InstanceContext instanceContext)
		{
			Console.WriteLine(request.ToString());
			// The returned method string becomes correlationState in BeforeSendReply.
			return (request.Properties["httpRequest"] as HttpRequestMessageProperty).Method;
		}

		public void BeforeSendReply(ref Message reply, object correlationState)
		{
			HttpResponseMessageProperty prop = reply.Properties["httpResponse"] as HttpResponseMessageProperty;
			foreach (var kv in cors_headers)
			{
				prop.Headers.Add(kv.Key, kv.Value);
			}

			if (correlationState is string)
			{
				// Other methods keep the status the operation set.
				if((correlationState as string).Equals("OPTIONS"))
					prop.StatusCode = HttpStatusCode.NoContent;
			}

			Console.WriteLine(reply.ToString());
		}
	}
}
