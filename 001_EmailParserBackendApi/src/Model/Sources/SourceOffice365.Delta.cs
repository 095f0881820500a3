using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Web;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Support;
using Microsoft.Graph;
using Exception = System.Exception;

namespace EmailParserBackendApi.Model.Sources
{
    public partial class SourceOffice365
    {
        /// <summary>
        /// The ids of the messages added to the folder since the given delta token. Any failure
        /// returns an empty list instead of throwing, and the new token is discarded.
        /// </summary>
        public override List<string> GetEmailUidsSince(string sync_state)
        {
            try
            {
                if (mutex_using_cached_graph_client == null) mutex_using_cached_graph_client = new object();
                lock (mutex_using_cached_graph_client)
                {
                    return query_delta_and_return_list_of_ids_of_new_emails(sync_state).Item1;
                }
            }
            catch
            {
                return new List<string>();
            }
        }

        /// <summary>
        /// Walks the delta pages of the chosen folder from the given token. Item1 holds the ids of
        /// the messages that are new since then (those that come with their subject: removed ones
        /// come only with "@removed"), Item2 the $deltaToken of the final delta link.
        /// </summary>
        private Tuple<List<string>, string> query_delta_and_return_list_of_ids_of_new_emails(string delta_token)
        {
            GraphServiceClient cached_client = GetOffice365ApiGraphServiceClient();

            IMailFolderRequestBuilder messages_collection_request_builder_to_use = cached_client.Me.MailFolders.Inbox;
            if (!string.IsNullOrEmpty(this.inbox_folder_display_name) && !string.IsNullOrEmpty(this.inbox_folder_entity_id))
            {
                messages_collection_request_builder_to_use = cached_client.Me.MailFolders[inbox_folder_entity_id];
            }

            List<Option> options = new List<Option>();
            options.Add(new QueryOption("$deltaToken", delta_token));
            options.Add(new HeaderOption("Prefer", "odata.track-changes"));
            Task<IMessageDeltaCollectionPage> task = messages_collection_request_builder_to_use.Messages.Delta().Request(options).GetAsync();
            task.Wait();
            IMessageDeltaCollectionPage page = task.Result;

            List<string> new_email_ids = new List<string>();
            while (true)
            {
                foreach (Message message in page)
                {
                    if (message.AdditionalData == null || !message.AdditionalData.ContainsKey("@removed"))
                        new_email_ids.Add(message.Id);
                }
                if (page.NextPageRequest == null)
                    break;
                page.NextPageRequest.Headers.Add(new HeaderOption("Prefer", "odata.track-changes"));
                Task<IMessageDeltaCollectionPage> page_next_task = page.NextPageRequest.GetAsync();
                page_next_task.Wait();
                page = page_next_task.Result;
            }

            object delta_link;
            if (!page.AdditionalData.TryGetValue("@odata.deltaLink", out delta_link))
            {
                throw new Exception(L.Get("C_-1"));
            }
            string next_delta_token = HttpUtility.ParseQueryString(new Uri(delta_link.ToString()).Query).Get("$deltaToken");
            if (next_delta_token == null) throw new Exception(L.Get("C_18"));
            OutputHandler.SendMessage("[delta] " + new_email_ids.Count.ToString() + " new emails", OutputHandler.MessageType.debug);
            return new Tuple<List<string>, string>(new_email_ids, next_delta_token);
        }
    }
}
