// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; not served by any registry): items,
// email messages and folders with the properties and calls the backend uses, read from EWS SOAP XML.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public class Item
    {
        public Item(ExchangeService service)
        {
            Service = service;
        }

        public ExchangeService Service { get; private set; }
        public ItemId Id { get; internal set; }
        public string Subject { get; set; }
        public DateTime DateTimeSent { get; internal set; }
        public DateTime DateTimeReceived { get; internal set; }
        public MimeContent MimeContent { get; set; }

        public static Item Bind(ExchangeService service, ItemId id)
        {
            return Bind(service, id, PropertySet.FirstClassProperties);
        }

        public static Item Bind(ExchangeService service, ItemId id, PropertySet propertySet)
        {
            return service.GetItem(id, propertySet);
        }

        public void Load()
        {
            Load(PropertySet.FirstClassProperties);
        }

        /// <summary>
        /// Gets the item again with the given properties and adds them to this object.
        /// </summary>
        public void Load(PropertySet propertySet)
        {
            XElement element = Service.GetItemElement(Id, propertySet);
            LoadFromXml(element);
        }

        /// <summary>
        /// Reads the properties present in a t:Message / t:Item element; absent ones keep their value.
        /// </summary>
        internal virtual void LoadFromXml(XElement element)
        {
            XElement item_id = element.Element(Ews.T + "ItemId");
            if (item_id != null)
            {
                Id = new ItemId();
                Id.LoadFromXml(item_id);
            }
            XElement subject = element.Element(Ews.T + "Subject");
            if (subject != null) Subject = subject.Value;
            XElement date_time_sent = element.Element(Ews.T + "DateTimeSent");
            if (date_time_sent != null) DateTimeSent = ReadDateTime(date_time_sent.Value);
            XElement date_time_received = element.Element(Ews.T + "DateTimeReceived");
            if (date_time_received != null) DateTimeReceived = ReadDateTime(date_time_received.Value);
            XElement mime_content = element.Element(Ews.T + "MimeContent");
            if (mime_content != null) MimeContent = new MimeContent((string)mime_content.Attribute("CharacterSet"), Convert.FromBase64String(mime_content.Value.Trim()));
        }

        /// <summary>
        /// EWS times are UTC; like the managed API, they are given in local time.
        /// </summary>
        internal static DateTime ReadDateTime(string value)
        {
            return XmlConvert.ToDateTime(value.Trim(), XmlDateTimeSerializationMode.Local);
        }

        /// <summary>
        /// Builds an EmailMessage for message elements (meeting messages are messages too) and an
        /// Item for any other item element.
        /// </summary>
        internal static Item FromXml(ExchangeService service, XElement element)
        {
            Item item;
            switch (element.Name.LocalName)
            {
                case "Message":
                case "MeetingMessage":
                case "MeetingRequest":
                case "MeetingResponse":
                case "MeetingCancellation":
                    item = new EmailMessage(service);
                    break;
                default:
                    item = new Item(service);
                    break;
            }
            item.LoadFromXml(element);
            return item;
        }
    }

    public class EmailMessage : Item
    {
        public EmailMessage(ExchangeService service) : base(service) { }

        public string InternetMessageId { get; internal set; }
        public EmailAddress From { get; set; }

        public static new EmailMessage Bind(ExchangeService service, ItemId id)
        {
            return Item.Bind(service, id) as EmailMessage;
        }

        internal override void LoadFromXml(XElement element)
        {
            base.LoadFromXml(element);
            XElement internet_message_id = element.Element(Ews.T + "InternetMessageId");
            if (internet_message_id != null) InternetMessageId = internet_message_id.Value;
            XElement from = element.Element(Ews.T + "From");
            if (from != null)
            {
                XElement mailbox = from.Element(Ews.T + "Mailbox") ?? from;
                From = new EmailAddress((string)mailbox.Element(Ews.T + "Name"), (string)mailbox.Element(Ews.T + "EmailAddress"));
                From.RoutingType = (string)mailbox.Element(Ews.T + "RoutingType");
            }
        }
    }

    public class Folder
    {
        public Folder(ExchangeService service)
        {
            Service = service;
        }

        public ExchangeService Service { get; private set; }
        public FolderId Id { get; internal set; }
        public string DisplayName { get; set; }
        public int TotalCount { get; internal set; }
        public int ChildFolderCount { get; internal set; }

        public static Folder Bind(ExchangeService service, FolderId id)
        {
            return Bind(service, id, PropertySet.FirstClassProperties);
        }

        public static Folder Bind(ExchangeService service, FolderId id, PropertySet propertySet)
        {
            return service.GetFolder(id, propertySet);
        }

        public static Folder Bind(ExchangeService service, WellKnownFolderName name)
        {
            return Bind(service, new FolderId(name), PropertySet.FirstClassProperties);
        }

        public static Folder Bind(ExchangeService service, WellKnownFolderName name, PropertySet propertySet)
        {
            return Bind(service, new FolderId(name), propertySet);
        }

        public void Load()
        {
            Load(PropertySet.FirstClassProperties);
        }

        public void Load(PropertySet propertySet)
        {
            LoadFromXml(Service.GetFolderElement(Id, propertySet));
        }

        /// <summary>
        /// Creates this folder (CreateFolder) under the given parent and takes the new id.
        /// </summary>
        public void Save(WellKnownFolderName parentFolderName)
        {
            Save(new FolderId(parentFolderName));
        }

        public void Save(FolderId parentFolderId)
        {
            Id = Service.CreateFolder(this, parentFolderId);
        }

        public FindItemsResults<Item> FindItems(ItemView view)
        {
            return Service.FindItems(Id, null, view);
        }

        public FindItemsResults<Item> FindItems(string queryString, ItemView view)
        {
            return Service.FindItems(Id, queryString, view);
        }

        public FindFoldersResults FindFolders(FolderView view)
        {
            return Service.FindFolders(Id, null, view);
        }

        public FindFoldersResults FindFolders(SearchFilter searchFilter, FolderView view)
        {
            return Service.FindFolders(Id, searchFilter, view);
        }

        internal void LoadFromXml(XElement element)
        {
            XElement folder_id = element.Element(Ews.T + "FolderId");
            if (folder_id != null)
            {
                Id = new FolderId();
                Id.LoadFromXml(folder_id);
            }
            XElement display_name = element.Element(Ews.T + "DisplayName");
            if (display_name != null) DisplayName = display_name.Value;
            XElement total_count = element.Element(Ews.T + "TotalCount");
            if (total_count != null) TotalCount = XmlConvert.ToInt32(total_count.Value.Trim());
            XElement child_folder_count = element.Element(Ews.T + "ChildFolderCount");
            if (child_folder_count != null) ChildFolderCount = XmlConvert.ToInt32(child_folder_count.Value.Trim());
        }

        internal XElement ToCreateXml()
        {
            return new XElement(Ews.T + "Folder", new XElement(Ews.T + "DisplayName", DisplayName ?? ""));
        }
    }

    // Results and responses

    public sealed class FindItemsResults<TItem> : IEnumerable<TItem> where TItem : Item
    {
        internal FindItemsResults()
        {
            Items = new Collection<TItem>();
        }

        public Collection<TItem> Items { get; private set; }
        public int TotalCount { get; internal set; }
        public bool MoreAvailable { get; internal set; }
        public int? NextPageOffset { get; internal set; }

        public IEnumerator<TItem> GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public sealed class FindFoldersResults : IEnumerable<Folder>
    {
        internal FindFoldersResults()
        {
            Folders = new Collection<Folder>();
        }

        public Collection<Folder> Folders { get; private set; }
        public int TotalCount { get; internal set; }
        public bool MoreAvailable { get; internal set; }
        public int? NextPageOffset { get; internal set; }

        public IEnumerator<Folder> GetEnumerator()
        {
            return Folders.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public abstract class Change
    {
        public ChangeType ChangeType { get; internal set; }
    }

    public sealed class ItemChange : Change
    {
        private ItemId item_id;

        public Item Item { get; internal set; }
        public bool IsRead { get; internal set; }

        /// <summary>
        /// The changed item's id (from the item itself, or the bare id of a delete or read-flag change).
        /// </summary>
        public ItemId ItemId
        {
            get { return Item != null && Item.Id != null ? Item.Id : item_id; }
            internal set { item_id = value; }
        }
    }

    public sealed class ChangeCollection<TChange> : IEnumerable<TChange> where TChange : Change
    {
        private readonly List<TChange> changes = new List<TChange>();

        internal ChangeCollection() { }

        public int Count { get { return changes.Count; } }
        public TChange this[int index] { get { return changes[index]; } }
        public string SyncState { get; internal set; }
        public bool MoreChangesAvailable { get; internal set; }

        internal void Add(TChange change)
        {
            changes.Add(change);
        }

        public IEnumerator<TChange> GetEnumerator()
        {
            return changes.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ServiceResponse
    {
        internal ServiceResponse() { }

        public ServiceResult Result { get; internal set; }
        public string ErrorMessage { get; internal set; }

        /// <summary>
        /// The ResponseCode text (e.g. ErrorItemNotFound).
        /// </summary>
        internal string ErrorCodeName { get; set; }

        internal void LoadFromXml(XElement responseMessage)
        {
            string response_class = (string)responseMessage.Attribute("ResponseClass");
            Result = response_class == "Error" ? ServiceResult.Error : (response_class == "Warning" ? ServiceResult.Warning : ServiceResult.Success);
            ErrorCodeName = (string)responseMessage.Element(Ews.M + "ResponseCode");
            ErrorMessage = (string)responseMessage.Element(Ews.M + "MessageText");
        }
    }

    public sealed class GetItemResponse : ServiceResponse
    {
        public Item Item { get; internal set; }
    }

    public sealed class MoveCopyItemResponse : ServiceResponse
    {
        public Item Item { get; internal set; }
    }

    public sealed class ServiceResponseCollection<TResponse> : IEnumerable<TResponse> where TResponse : ServiceResponse
    {
        private readonly List<TResponse> responses = new List<TResponse>();

        internal ServiceResponseCollection() { }

        public int Count { get { return responses.Count; } }
        public TResponse this[int index] { get { return responses[index]; } }

        public ServiceResult OverallResult
        {
            get
            {
                if (responses.Any(r => r.Result == ServiceResult.Error)) return ServiceResult.Error;
                if (responses.Any(r => r.Result == ServiceResult.Warning)) return ServiceResult.Warning;
                return ServiceResult.Success;
            }
        }

        internal void Add(TResponse response)
        {
            responses.Add(response);
        }

        public IEnumerator<TResponse> GetEnumerator()
        {
            return responses.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    // Exceptions

    public class ServiceLocalException : Exception
    {
        public ServiceLocalException(string message) : base(message) { }
        public ServiceLocalException(string message, Exception innerException) : base(message, innerException) { }
    }

    public class ServiceRemoteException : Exception
    {
        public ServiceRemoteException(string message) : base(message) { }
        public ServiceRemoteException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The request did not get a usable answer: connection failures, HTTP errors such as
    /// "(401) Unauthorized", unreadable responses.
    /// </summary>
    public class ServiceRequestException : ServiceRemoteException
    {
        public ServiceRequestException(string message) : base(message) { }
        public ServiceRequestException(string message, Exception innerException) : base(message, innerException) { }
    }

    /// <summary>
    /// The server answered with an error response (or a SOAP fault); the message is its MessageText.
    /// </summary>
    public class ServiceResponseException : ServiceRemoteException
    {
        public ServiceResponseException(ServiceResponse response) : base(response.ErrorMessage ?? response.ErrorCodeName ?? "The server returned an error.")
        {
            Response = response;
        }

        public ServiceResponse Response { get; private set; }
    }
}
