// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; not served by any registry): the
// ExchangeService calls the backend uses, as a SOAP 1.1 client over HttpClient and XDocument for the EWS
// operations FindItem, FindFolder, GetFolder, CreateFolder, SyncFolderItems, GetItem, DeleteItem and MoveItem.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public sealed class ExchangeService
    {
        private ExchangeCredentials credentials;
        private bool use_default_credentials;
        private HttpClient http_client;

        public ExchangeService() : this(ExchangeVersion.Exchange2013_SP1) { }

        public ExchangeService(ExchangeVersion requestedServerVersion)
        {
            RequestedServerVersion = requestedServerVersion;
            Timeout = 100000;
        }

        public ExchangeVersion RequestedServerVersion { get; private set; }
        public Uri Url { get; set; }
        public int Timeout { get; set; }

        /// <summary>
        /// Filled from the ServerVersionInfo header of the last response; null before any response.
        /// </summary>
        public ExchangeServerInfo ServerInfo { get; private set; }

        public ExchangeCredentials Credentials
        {
            get { return credentials; }
            set
            {
                credentials = value;
                use_default_credentials = false;
                http_client = null;
            }
        }

        public bool UseDefaultCredentials
        {
            get { return use_default_credentials; }
            set
            {
                use_default_credentials = value;
                if (value) credentials = null;
                http_client = null;
            }
        }

        // Operations called through the public API

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, ItemView view)
        {
            return FindItems(parentFolderId, null, view);
        }

        public FindItemsResults<Item> FindItems(FolderId parentFolderId, string queryString, ItemView view)
        {
            PropertySet property_set = view.PropertySet ?? PropertySet.FirstClassProperties;
            XElement request = new XElement(Ews.M + "FindItem", new XAttribute("Traversal", view.Traversal.ToString()),
                property_set.ToShapeXml("ItemShape", false),
                view.ToPagingXml("IndexedPageItemView"),
                view.OrderBy.ToXml(),
                new XElement(Ews.M + "ParentFolderIds", parentFolderId.ToXml()));
            if (!string.IsNullOrEmpty(queryString)) request.Add(new XElement(Ews.M + "QueryString", queryString));

            XElement response_message = ExecuteSingle("FindItem", request);
            FindItemsResults<Item> results = new FindItemsResults<Item>();
            XElement root_folder = response_message.Element(Ews.M + "RootFolder");
            if (root_folder != null)
            {
                results.TotalCount = (int?)root_folder.Attribute("TotalItemsInView") ?? 0;
                results.MoreAvailable = !((bool?)root_folder.Attribute("IncludesLastItemInRange") ?? true);
                results.NextPageOffset = results.MoreAvailable ? (int?)root_folder.Attribute("IndexedPagingOffset") : null;
                XElement items = root_folder.Element(Ews.T + "Items");
                if (items != null)
                {
                    foreach (XElement element in items.Elements()) results.Items.Add(Item.FromXml(this, element));
                }
            }
            return results;
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, FolderView view)
        {
            return FindFolders(parentFolderId, null, view);
        }

        public FindFoldersResults FindFolders(FolderId parentFolderId, SearchFilter searchFilter, FolderView view)
        {
            PropertySet property_set = view.PropertySet ?? PropertySet.FirstClassProperties;
            XElement request = new XElement(Ews.M + "FindFolder", new XAttribute("Traversal", view.Traversal.ToString()),
                property_set.ToShapeXml("FolderShape", true),
                view.ToPagingXml("IndexedPageFolderView"));
            if (searchFilter != null) request.Add(new XElement(Ews.M + "Restriction", searchFilter.ToXml()));
            request.Add(new XElement(Ews.M + "ParentFolderIds", parentFolderId.ToXml()));

            XElement response_message = ExecuteSingle("FindFolder", request);
            FindFoldersResults results = new FindFoldersResults();
            XElement root_folder = response_message.Element(Ews.M + "RootFolder");
            if (root_folder != null)
            {
                results.TotalCount = (int?)root_folder.Attribute("TotalItemsInView") ?? 0;
                results.MoreAvailable = !((bool?)root_folder.Attribute("IncludesLastItemInRange") ?? true);
                results.NextPageOffset = results.MoreAvailable ? (int?)root_folder.Attribute("IndexedPagingOffset") : null;
                XElement folders = root_folder.Element(Ews.T + "Folders");
                if (folders != null)
                {
                    foreach (XElement element in folders.Elements())
                    {
                        Folder folder = new Folder(this);
                        folder.LoadFromXml(element);
                        results.Folders.Add(folder);
                    }
                }
            }
            return results;
        }

        public ChangeCollection<ItemChange> SyncFolderItems(FolderId syncFolderId, PropertySet propertySet, IEnumerable<ItemId> ignoredItemIds, int maxChangesReturned, SyncFolderItemsScope syncScope, string syncState)
        {
            XElement request = new XElement(Ews.M + "SyncFolderItems",
                (propertySet ?? PropertySet.FirstClassProperties).ToShapeXml("ItemShape", false),
                new XElement(Ews.M + "SyncFolderId", syncFolderId.ToXml()));
            if (!string.IsNullOrEmpty(syncState)) request.Add(new XElement(Ews.M + "SyncState", syncState));
            if (ignoredItemIds != null && ignoredItemIds.Any()) request.Add(new XElement(Ews.M + "Ignore", ignoredItemIds.Select(id => id.ToXml())));
            request.Add(new XElement(Ews.M + "MaxChangesReturned", maxChangesReturned));
            // SyncScope is part of the schema from Exchange 2010 on.
            if (RequestedServerVersion >= ExchangeVersion.Exchange2010) request.Add(new XElement(Ews.M + "SyncScope", syncScope.ToString()));

            XElement response_message = ExecuteSingle("SyncFolderItems", request);
            ChangeCollection<ItemChange> changes = new ChangeCollection<ItemChange>();
            changes.SyncState = (string)response_message.Element(Ews.M + "SyncState");
            changes.MoreChangesAvailable = !((bool?)response_message.Element(Ews.M + "IncludesLastItemInRange") ?? true);
            XElement changes_element = response_message.Element(Ews.M + "Changes");
            if (changes_element != null)
            {
                foreach (XElement change_element in changes_element.Elements())
                {
                    ItemChange change = new ItemChange();
                    switch (change_element.Name.LocalName)
                    {
                        case "Create": change.ChangeType = ChangeType.Create; break;
                        case "Update": change.ChangeType = ChangeType.Update; break;
                        case "Delete": change.ChangeType = ChangeType.Delete; break;
                        case "ReadFlagChange": change.ChangeType = ChangeType.ReadFlagChange; break;
                        default: continue;
                    }
                    XElement item_id = change_element.Element(Ews.T + "ItemId");
                    if (item_id != null)
                    {
                        change.ItemId = new ItemId();
                        change.ItemId.LoadFromXml(item_id);
                    }
                    XElement is_read = change_element.Element(Ews.T + "IsRead");
                    if (is_read != null) change.IsRead = (bool)is_read;
                    XElement item_element = change_element.Elements().FirstOrDefault(e => e.Name != Ews.T + "ItemId" && e.Name != Ews.T + "IsRead");
                    if (item_element != null) change.Item = Item.FromXml(this, item_element);
                    changes.Add(change);
                }
            }
            return changes;
        }

        public ServiceResponseCollection<GetItemResponse> BindToItems(IEnumerable<ItemId> itemIds, PropertySet propertySet)
        {
            XElement request = new XElement(Ews.M + "GetItem",
                (propertySet ?? PropertySet.FirstClassProperties).ToShapeXml("ItemShape", false),
                new XElement(Ews.M + "ItemIds", itemIds.Select(id => id.ToXml())));
            ServiceResponseCollection<GetItemResponse> responses = new ServiceResponseCollection<GetItemResponse>();
            foreach (XElement response_message in Execute("GetItem", request))
            {
                GetItemResponse response = new GetItemResponse();
                response.LoadFromXml(response_message);
                XElement items = response_message.Element(Ews.M + "Items");
                XElement item_element = items == null ? null : items.Elements().FirstOrDefault();
                if (item_element != null) response.Item = Item.FromXml(this, item_element);
                responses.Add(response);
            }
            return responses;
        }

        public ServiceResponseCollection<ServiceResponse> DeleteItems(IEnumerable<ItemId> itemIds, DeleteMode deleteMode, SendCancellationsMode? sendCancellationsMode, AffectedTaskOccurrence? affectedTaskOccurrences)
        {
            XElement request = new XElement(Ews.M + "DeleteItem", new XAttribute("DeleteType", deleteMode.ToString()));
            if (sendCancellationsMode.HasValue) request.Add(new XAttribute("SendMeetingCancellations", sendCancellationsMode.Value.ToString()));
            if (affectedTaskOccurrences.HasValue) request.Add(new XAttribute("AffectedTaskOccurrences", affectedTaskOccurrences.Value.ToString()));
            request.Add(new XElement(Ews.M + "ItemIds", itemIds.Select(id => id.ToXml())));
            ServiceResponseCollection<ServiceResponse> responses = new ServiceResponseCollection<ServiceResponse>();
            foreach (XElement response_message in Execute("DeleteItem", request))
            {
                ServiceResponse response = new ServiceResponse();
                response.LoadFromXml(response_message);
                responses.Add(response);
            }
            return responses;
        }

        public ServiceResponseCollection<MoveCopyItemResponse> MoveItems(IEnumerable<ItemId> itemIds, FolderId destinationFolderId)
        {
            XElement request = new XElement(Ews.M + "MoveItem",
                new XElement(Ews.M + "ToFolderId", destinationFolderId.ToXml()),
                new XElement(Ews.M + "ItemIds", itemIds.Select(id => id.ToXml())));
            ServiceResponseCollection<MoveCopyItemResponse> responses = new ServiceResponseCollection<MoveCopyItemResponse>();
            foreach (XElement response_message in Execute("MoveItem", request))
            {
                MoveCopyItemResponse response = new MoveCopyItemResponse();
                response.LoadFromXml(response_message);
                XElement items = response_message.Element(Ews.M + "Items");
                XElement item_element = items == null ? null : items.Elements().FirstOrDefault();
                if (item_element != null) response.Item = Item.FromXml(this, item_element);
                responses.Add(response);
            }
            return responses;
        }

        // Operations behind Item and Folder

        internal XElement GetItemElement(ItemId itemId, PropertySet propertySet)
        {
            XElement request = new XElement(Ews.M + "GetItem",
                (propertySet ?? PropertySet.FirstClassProperties).ToShapeXml("ItemShape", false),
                new XElement(Ews.M + "ItemIds", itemId.ToXml()));
            XElement items = ExecuteSingle("GetItem", request).Element(Ews.M + "Items");
            XElement item_element = items == null ? null : items.Elements().FirstOrDefault();
            if (item_element == null) throw new ServiceLocalException("The response to GetItem holds no item.");
            return item_element;
        }

        internal Item GetItem(ItemId itemId, PropertySet propertySet)
        {
            return Item.FromXml(this, GetItemElement(itemId, propertySet));
        }

        internal XElement GetFolderElement(FolderId folderId, PropertySet propertySet)
        {
            XElement request = new XElement(Ews.M + "GetFolder",
                (propertySet ?? PropertySet.FirstClassProperties).ToShapeXml("FolderShape", true),
                new XElement(Ews.M + "FolderIds", folderId.ToXml()));
            XElement folders = ExecuteSingle("GetFolder", request).Element(Ews.M + "Folders");
            XElement folder_element = folders == null ? null : folders.Elements().FirstOrDefault();
            if (folder_element == null) throw new ServiceLocalException("The response to GetFolder holds no folder.");
            return folder_element;
        }

        internal Folder GetFolder(FolderId folderId, PropertySet propertySet)
        {
            Folder folder = new Folder(this);
            folder.LoadFromXml(GetFolderElement(folderId, propertySet));
            return folder;
        }

        internal FolderId CreateFolder(Folder folder, FolderId parentFolderId)
        {
            XElement request = new XElement(Ews.M + "CreateFolder",
                new XElement(Ews.M + "ParentFolderId", parentFolderId.ToXml()),
                new XElement(Ews.M + "Folders", folder.ToCreateXml()));
            XElement folders = ExecuteSingle("CreateFolder", request).Element(Ews.M + "Folders");
            XElement folder_id = folders == null ? null : folders.Descendants(Ews.T + "FolderId").FirstOrDefault();
            if (folder_id == null) throw new ServiceLocalException("The response to CreateFolder holds no folder id.");
            FolderId id = new FolderId();
            id.LoadFromXml(folder_id);
            return id;
        }

        // SOAP

        /// <summary>
        /// Runs an operation that answers with one response message, throwing ServiceResponseException
        /// when that message is an error.
        /// </summary>
        private XElement ExecuteSingle(string operation, XElement request)
        {
            XElement response_message = Execute(operation, request).FirstOrDefault();
            if (response_message == null) throw new ServiceRequestException("The response to " + operation + " holds no response message.");
            ServiceResponse response = new ServiceResponse();
            response.LoadFromXml(response_message);
            if (response.Result == ServiceResult.Error) throw new ServiceResponseException(response);
            return response_message;
        }

        /// <summary>
        /// Posts the request in a SOAP envelope and returns the response messages
        /// (m:ResponseMessages children). HTTP and connection failures throw ServiceRequestException,
        /// SOAP faults ServiceResponseException.
        /// </summary>
        private List<XElement> Execute(string operation, XElement request)
        {
            if (Url == null) throw new ServiceLocalException("The Url property on the ExchangeService object must be set.");

            XDocument envelope = new XDocument(new XDeclaration("1.0", "utf-8", null),
                new XElement(Ews.Soap + "Envelope",
                    new XAttribute(XNamespace.Xmlns + "soap", Ews.Soap.NamespaceName),
                    new XAttribute(XNamespace.Xmlns + "t", Ews.T.NamespaceName),
                    new XAttribute(XNamespace.Xmlns + "m", Ews.M.NamespaceName),
                    new XElement(Ews.Soap + "Header",
                        new XElement(Ews.T + "RequestServerVersion", new XAttribute("Version", RequestedServerVersion.ToString()))),
                    new XElement(Ews.Soap + "Body", request)));

            HttpRequestMessage http_request = new HttpRequestMessage(HttpMethod.Post, Url);
            http_request.Content = new StringContent(envelope.Declaration.ToString() + envelope.ToString(SaveOptions.DisableFormatting), Encoding.UTF8, "text/xml");
            http_request.Headers.TryAddWithoutValidation("SOAPAction", "\"" + Ews.M.NamespaceName + "/" + operation + "\"");
            http_request.Headers.Accept.Add(new MediaTypeWithQualityHeaderValue("text/xml"));

            // User name and password go out as HTTP Basic with the first request.
            NetworkCredential network_credential = credentials is WebCredentials ? (credentials as WebCredentials).Credentials as NetworkCredential : null;
            if (network_credential != null && !string.IsNullOrEmpty(network_credential.UserName))
            {
                string user = string.IsNullOrEmpty(network_credential.Domain) ? network_credential.UserName : network_credential.Domain + "\\" + network_credential.UserName;
                http_request.Headers.Authorization = new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user + ":" + network_credential.Password)));
            }

            HttpResponseMessage http_response;
            string body;
            try
            {
                http_response = GetHttpClient().SendAsync(http_request).GetAwaiter().GetResult();
                body = http_response.Content == null ? "" : http_response.Content.ReadAsStringAsync().GetAwaiter().GetResult();
            }
            catch (Exception exc)
            {
                Exception inner = exc;
                while (inner.InnerException != null) inner = inner.InnerException;
                throw new ServiceRequestException("The request failed. " + inner.Message, exc);
            }

            XDocument document = null;
            try
            {
                if (!string.IsNullOrWhiteSpace(body)) document = XDocument.Parse(body);
            }
            catch
            {
                document = null;
            }

            if (document != null)
            {
                XElement server_version_info = document.Descendants().FirstOrDefault(e => e.Name.LocalName == "ServerVersionInfo");
                if (server_version_info != null)
                {
                    ServerInfo = new ExchangeServerInfo()
                    {
                        MajorVersion = (int?)server_version_info.Attribute("MajorVersion") ?? 0,
                        MinorVersion = (int?)server_version_info.Attribute("MinorVersion") ?? 0,
                        MajorBuildNumber = (int?)server_version_info.Attribute("MajorBuildNumber") ?? 0,
                        MinorBuildNumber = (int?)server_version_info.Attribute("MinorBuildNumber") ?? 0,
                        VersionString = (string)server_version_info.Attribute("Version"),
                    };
                }

                XElement fault = document.Descendants(Ews.Soap + "Fault").FirstOrDefault();
                if (fault != null)
                {
                    ServiceResponse fault_response = new ServiceResponse();
                    fault_response.Result = ServiceResult.Error;
                    XElement response_code = fault.Descendants().FirstOrDefault(e => e.Name.LocalName == "ResponseCode");
                    XElement message = fault.Descendants().FirstOrDefault(e => e.Name.LocalName == "Message");
                    fault_response.ErrorCodeName = response_code == null ? null : response_code.Value;
                    fault_response.ErrorMessage = message != null ? message.Value : (string)fault.Element("faultstring");
                    throw new ServiceResponseException(fault_response);
                }
            }

            if (!http_response.IsSuccessStatusCode)
            {
                throw new ServiceRequestException("The request failed. The remote server returned an error: (" + (int)http_response.StatusCode + ") " + http_response.ReasonPhrase + ".");
            }

            XElement response_messages = document == null ? null : document.Descendants(Ews.M + "ResponseMessages").FirstOrDefault();
            if (response_messages == null) throw new ServiceRequestException("The request failed. The response to " + operation + " is not an EWS response.");
            return response_messages.Elements().ToList();
        }

        private HttpClient GetHttpClient()
        {
            if (http_client == null)
            {
                HttpClientHandler handler = new HttpClientHandler();
                if (use_default_credentials)
                {
                    handler.UseDefaultCredentials = true;
                }
                else if (credentials is WebCredentials)
                {
                    // Kept for servers that challenge for another scheme (NTLM) after the Basic attempt.
                    handler.Credentials = (credentials as WebCredentials).Credentials;
                }
                http_client = new HttpClient(handler);
                http_client.Timeout = TimeSpan.FromMilliseconds(Timeout);
            }
            return http_client;
        }
    }
}
