// Stand-in for the EWS Managed API (Microsoft.Exchange.WebServices.Data; not served by any registry): the ids,
// enumerations, property definitions, property sets, views and search filter the backend uses, each able to
// write itself as EWS SOAP XML.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Net;
using System.Xml.Linq;

namespace Microsoft.Exchange.WebServices.Data
{
    public enum ExchangeVersion
    {
        Exchange2007_SP1,
        Exchange2010,
        Exchange2010_SP1,
        Exchange2010_SP2,
        Exchange2013,
        Exchange2013_SP1,
    }

    public enum WellKnownFolderName
    {
        Calendar,
        Contacts,
        DeletedItems,
        Drafts,
        Inbox,
        Journal,
        Notes,
        Outbox,
        SentItems,
        Tasks,
        MsgFolderRoot,
        PublicFoldersRoot,
        Root,
        JunkEmail,
        SearchFolders,
        VoiceMail,
    }

    public enum BasePropertySet
    {
        IdOnly,
        FirstClassProperties,
    }

    public enum SortDirection
    {
        Ascending,
        Descending,
    }

    public enum FolderTraversal
    {
        Shallow,
        Deep,
        SoftDeleted,
    }

    public enum ItemTraversal
    {
        Shallow,
        SoftDeleted,
        Associated,
    }

    public enum SyncFolderItemsScope
    {
        NormalItems,
        NormalAndAssociatedItems,
    }

    public enum ChangeType
    {
        Create,
        Update,
        Delete,
        ReadFlagChange,
    }

    public enum DeleteMode
    {
        HardDelete,
        SoftDelete,
        MoveToDeletedItems,
    }

    public enum SendCancellationsMode
    {
        SendToNone,
        SendOnlyToAll,
        SendToAllAndSaveCopy,
    }

    public enum AffectedTaskOccurrence
    {
        AllOccurrences,
        SpecifiedOccurrenceOnly,
    }

    public enum MapiPropertyType
    {
        ApplicationTime,
        ApplicationTimeArray,
        Binary,
        BinaryArray,
        Boolean,
        CLSID,
        CLSIDArray,
        Currency,
        CurrencyArray,
        Double,
        DoubleArray,
        Error,
        Float,
        FloatArray,
        Integer,
        IntegerArray,
        Long,
        LongArray,
        Null,
        Object,
        ObjectArray,
        Short,
        ShortArray,
        SystemTime,
        SystemTimeArray,
        String,
        StringArray,
    }

    public enum ServiceResult
    {
        Success,
        Warning,
        Error,
    }

    internal static class Ews
    {
        public static readonly XNamespace T = "http://schemas.microsoft.com/exchange/services/2006/types";
        public static readonly XNamespace M = "http://schemas.microsoft.com/exchange/services/2006/messages";
        public static readonly XNamespace Soap = "http://schemas.xmlsoap.org/soap/envelope/";
    }

    // Credentials

    public abstract class ExchangeCredentials
    {
        public static implicit operator ExchangeCredentials(NetworkCredential credentials)
        {
            return new WebCredentials(credentials);
        }
    }

    /// <summary>
    /// User name and password (and an optional domain), sent as HTTP Basic authentication.
    /// </summary>
    public sealed class WebCredentials : ExchangeCredentials
    {
        public WebCredentials() : this(CredentialCache.DefaultNetworkCredentials) { }

        public WebCredentials(string username, string password) : this(new NetworkCredential(username, password)) { }

        public WebCredentials(string username, string password, string domain) : this(new NetworkCredential(username, password, domain)) { }

        public WebCredentials(ICredentials credentials)
        {
            Credentials = credentials;
        }

        public ICredentials Credentials { get; private set; }
    }

    // Ids

    public abstract class ServiceId
    {
        protected ServiceId() { }

        protected ServiceId(string uniqueId)
        {
            UniqueId = uniqueId;
        }

        public string UniqueId { get; set; }
        public string ChangeKey { get; set; }

        public override string ToString()
        {
            return UniqueId;
        }

        internal void LoadFromXml(XElement element)
        {
            UniqueId = (string)element.Attribute("Id");
            ChangeKey = (string)element.Attribute("ChangeKey");
        }

        internal XElement ToXml(string elementName)
        {
            XElement element = new XElement(Ews.T + elementName, new XAttribute("Id", UniqueId ?? ""));
            if (!string.IsNullOrEmpty(ChangeKey)) element.Add(new XAttribute("ChangeKey", ChangeKey));
            return element;
        }
    }

    public class ItemId : ServiceId
    {
        internal ItemId() { }

        public ItemId(string uniqueId) : base(uniqueId) { }

        public static implicit operator ItemId(string uniqueId)
        {
            return new ItemId(uniqueId);
        }

        internal XElement ToXml()
        {
            return ToXml("ItemId");
        }
    }

    public class Mailbox
    {
        public Mailbox() { }

        public Mailbox(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public string Address { get; set; }

        public static implicit operator Mailbox(string smtpAddress)
        {
            return new Mailbox(smtpAddress);
        }

        public override string ToString()
        {
            return Address;
        }
    }

    /// <summary>
    /// A folder by id, or a well-known (distinguished) folder, optionally in another mailbox.
    /// </summary>
    public sealed class FolderId : ServiceId
    {
        internal FolderId() { }

        public FolderId(string uniqueId) : base(uniqueId) { }

        public FolderId(WellKnownFolderName folderName)
        {
            FolderName = folderName;
        }

        public FolderId(WellKnownFolderName folderName, Mailbox mailbox) : this(folderName)
        {
            Mailbox = mailbox;
        }

        public WellKnownFolderName? FolderName { get; private set; }
        public Mailbox Mailbox { get; private set; }

        public static implicit operator FolderId(WellKnownFolderName folderName)
        {
            return new FolderId(folderName);
        }

        public static implicit operator FolderId(string uniqueId)
        {
            return new FolderId(uniqueId);
        }

        internal XElement ToXml()
        {
            if (FolderName.HasValue)
            {
                // The distinguished ids are the lower-case names (inbox, msgfolderroot, publicfoldersroot, ...).
                XElement element = new XElement(Ews.T + "DistinguishedFolderId", new XAttribute("Id", FolderName.Value.ToString().ToLowerInvariant()));
                if (Mailbox != null && !string.IsNullOrEmpty(Mailbox.Address))
                {
                    element.Add(new XElement(Ews.T + "Mailbox", new XElement(Ews.T + "EmailAddress", Mailbox.Address)));
                }
                return element;
            }
            return ToXml("FolderId");
        }

        public override string ToString()
        {
            return FolderName.HasValue ? FolderName.Value.ToString() : UniqueId;
        }
    }

    // Property definitions and sets

    public abstract class PropertyDefinitionBase
    {
        internal abstract XElement ToXml();

        /// <summary>
        /// "item", "message", "folder", ... for a field URI; null for an extended property.
        /// </summary>
        internal virtual string UriPrefix { get { return null; } }
    }

    public class PropertyDefinition : PropertyDefinitionBase
    {
        internal PropertyDefinition(string name, string uri)
        {
            Name = name;
            Uri = uri;
        }

        public string Name { get; private set; }
        internal string Uri { get; private set; }

        internal override string UriPrefix { get { return Uri.Substring(0, Uri.IndexOf(':')); } }

        internal override XElement ToXml()
        {
            return new XElement(Ews.T + "FieldURI", new XAttribute("FieldURI", Uri));
        }

        public override string ToString()
        {
            return Name;
        }
    }

    public sealed class ExtendedPropertyDefinition : PropertyDefinitionBase
    {
        public ExtendedPropertyDefinition(int tag, MapiPropertyType mapiType)
        {
            Tag = tag;
            MapiType = mapiType;
        }

        public int? Tag { get; private set; }
        public MapiPropertyType MapiType { get; private set; }

        internal override XElement ToXml()
        {
            return new XElement(Ews.T + "ExtendedFieldURI",
                new XAttribute("PropertyTag", "0x" + Tag.Value.ToString("x")),
                new XAttribute("PropertyType", MapiType.ToString()));
        }
    }

    public static class ItemSchema
    {
        public static readonly PropertyDefinition Id = new PropertyDefinition("Id", "item:ItemId");
        public static readonly PropertyDefinition Subject = new PropertyDefinition("Subject", "item:Subject");
        public static readonly PropertyDefinition DateTimeSent = new PropertyDefinition("DateTimeSent", "item:DateTimeSent");
        public static readonly PropertyDefinition DateTimeReceived = new PropertyDefinition("DateTimeReceived", "item:DateTimeReceived");
        public static readonly PropertyDefinition MimeContent = new PropertyDefinition("MimeContent", "item:MimeContent");
    }

    public static class EmailMessageSchema
    {
        public static readonly PropertyDefinition From = new PropertyDefinition("From", "message:From");
        public static readonly PropertyDefinition InternetMessageId = new PropertyDefinition("InternetMessageId", "message:InternetMessageId");
    }

    public static class FolderSchema
    {
        public static readonly PropertyDefinition Id = new PropertyDefinition("Id", "folder:FolderId");
        public static readonly PropertyDefinition DisplayName = new PropertyDefinition("DisplayName", "folder:DisplayName");
        public static readonly PropertyDefinition TotalCount = new PropertyDefinition("TotalCount", "folder:TotalCount");
    }

    public sealed class PropertySet : IEnumerable<PropertyDefinitionBase>
    {
        private readonly List<PropertyDefinitionBase> additional_properties = new List<PropertyDefinitionBase>();

        public static readonly PropertySet IdOnly = new PropertySet(BasePropertySet.IdOnly);
        public static readonly PropertySet FirstClassProperties = new PropertySet(BasePropertySet.FirstClassProperties);

        public PropertySet() : this(BasePropertySet.IdOnly) { }

        public PropertySet(params PropertyDefinitionBase[] additionalProperties) : this(BasePropertySet.IdOnly, additionalProperties) { }

        public PropertySet(BasePropertySet basePropertySet, params PropertyDefinitionBase[] additionalProperties)
        {
            BasePropertySet = basePropertySet;
            if (additionalProperties != null) additional_properties.AddRange(additionalProperties);
        }

        public PropertySet(BasePropertySet basePropertySet, IEnumerable<PropertyDefinitionBase> additionalProperties) : this(basePropertySet, additionalProperties == null ? null : additionalProperties.ToArray()) { }

        public BasePropertySet BasePropertySet { get; set; }

        public int Count { get { return additional_properties.Count; } }

        public void Add(PropertyDefinitionBase property)
        {
            if (!additional_properties.Contains(property)) additional_properties.Add(property);
        }

        public void AddRange(IEnumerable<PropertyDefinitionBase> properties)
        {
            foreach (PropertyDefinitionBase property in properties) Add(property);
        }

        public bool Contains(PropertyDefinitionBase property)
        {
            return additional_properties.Contains(property);
        }

        public IEnumerator<PropertyDefinitionBase> GetEnumerator()
        {
            return additional_properties.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        /// <summary>
        /// Writes ItemShape or FolderShape. Field URIs that belong to the other kind of object
        /// (e.g. item:ItemId in a folder shape) are left out; the id is always returned.
        /// </summary>
        internal XElement ToShapeXml(string shapeElementName, bool forFolder)
        {
            XElement shape = new XElement(Ews.M + shapeElementName,
                new XElement(Ews.T + "BaseShape", BasePropertySet == BasePropertySet.IdOnly ? "IdOnly" : "AllProperties"));
            List<XElement> properties = new List<XElement>();
            foreach (PropertyDefinitionBase property in additional_properties)
            {
                string prefix = property.UriPrefix;
                if (prefix != null && (forFolder != (prefix == "folder"))) continue;
                if (property == ItemSchema.Id || property == FolderSchema.Id) continue;
                properties.Add(property.ToXml());
            }
            if (properties.Count > 0) shape.Add(new XElement(Ews.T + "AdditionalProperties", properties));
            return shape;
        }
    }

    // Views

    public sealed class OrderByCollection : IEnumerable<KeyValuePair<PropertyDefinitionBase, SortDirection>>
    {
        private readonly List<KeyValuePair<PropertyDefinitionBase, SortDirection>> properties = new List<KeyValuePair<PropertyDefinitionBase, SortDirection>>();

        internal OrderByCollection() { }

        public int Count { get { return properties.Count; } }

        public void Add(PropertyDefinitionBase propertyDefinition, SortDirection sortDirection)
        {
            properties.Add(new KeyValuePair<PropertyDefinitionBase, SortDirection>(propertyDefinition, sortDirection));
        }

        public void Clear()
        {
            properties.Clear();
        }

        public IEnumerator<KeyValuePair<PropertyDefinitionBase, SortDirection>> GetEnumerator()
        {
            return properties.GetEnumerator();
        }

        System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }

        internal XElement ToXml()
        {
            if (properties.Count == 0) return null;
            return new XElement(Ews.M + "SortOrder",
                properties.Select(p => new XElement(Ews.T + "FieldOrder", new XAttribute("Order", p.Value.ToString()), p.Key.ToXml())));
        }
    }

    public abstract class PagedView
    {
        protected PagedView(int pageSize, int offset)
        {
            if (pageSize <= 0) throw new ArgumentException("The page size must be greater than 0.", "pageSize");
            PageSize = pageSize;
            Offset = offset;
        }

        public int PageSize { get; set; }
        public int Offset { get; set; }
        public PropertySet PropertySet { get; set; }

        internal XElement ToPagingXml(string elementName)
        {
            return new XElement(Ews.M + elementName,
                new XAttribute("MaxEntriesReturned", PageSize),
                new XAttribute("Offset", Offset),
                new XAttribute("BasePoint", "Beginning"));
        }
    }

    public sealed class ItemView : PagedView
    {
        public ItemView(int pageSize) : this(pageSize, 0) { }

        public ItemView(int pageSize, int offset) : base(pageSize, offset)
        {
            OrderBy = new OrderByCollection();
            Traversal = ItemTraversal.Shallow;
        }

        public OrderByCollection OrderBy { get; private set; }
        public ItemTraversal Traversal { get; set; }
    }

    public sealed class FolderView : PagedView
    {
        public FolderView(int pageSize) : this(pageSize, 0) { }

        public FolderView(int pageSize, int offset) : base(pageSize, offset)
        {
            Traversal = FolderTraversal.Shallow;
        }

        public FolderTraversal Traversal { get; set; }
    }

    public abstract class SearchFilter
    {
        internal abstract XElement ToXml();

        public sealed class IsEqualTo : SearchFilter
        {
            public IsEqualTo() { }

            public IsEqualTo(PropertyDefinitionBase propertyDefinition, object value)
            {
                PropertyDefinition = propertyDefinition;
                Value = value;
            }

            public PropertyDefinitionBase PropertyDefinition { get; set; }
            public object Value { get; set; }

            internal override XElement ToXml()
            {
                string constant;
                if (Value is bool) constant = ((bool)Value) ? "true" : "false";
                else if (Value is DateTime) constant = System.Xml.XmlConvert.ToString((DateTime)Value, System.Xml.XmlDateTimeSerializationMode.Utc);
                else constant = Convert.ToString(Value, System.Globalization.CultureInfo.InvariantCulture);
                return new XElement(Ews.T + "IsEqualTo",
                    PropertyDefinition.ToXml(),
                    new XElement(Ews.T + "FieldURIOrConstant", new XElement(Ews.T + "Constant", new XAttribute("Value", constant ?? ""))));
            }
        }
    }

    // Server information

    public sealed class ExchangeServerInfo
    {
        public int MajorVersion { get; internal set; }
        public int MinorVersion { get; internal set; }
        public int MajorBuildNumber { get; internal set; }
        public int MinorBuildNumber { get; internal set; }
        public string VersionString { get; internal set; }

        public override string ToString()
        {
            return MajorVersion + "." + MinorVersion + "." + MajorBuildNumber + "." + MinorBuildNumber;
        }
    }

    // Small value types of items

    public sealed class EmailAddress
    {
        public EmailAddress() { }

        public EmailAddress(string smtpAddress)
        {
            Address = smtpAddress;
        }

        public EmailAddress(string name, string smtpAddress)
        {
            Name = name;
            Address = smtpAddress;
        }

        public string Name { get; set; }
        public string Address { get; set; }
        public string RoutingType { get; set; }

        public override string ToString()
        {
            return string.IsNullOrEmpty(Name) ? Address : Name + " <" + Address + ">";
        }
    }

    public sealed class MimeContent
    {
        public MimeContent() { }

        public MimeContent(string characterSet, byte[] content)
        {
            CharacterSet = characterSet;
            Content = content;
        }

        public string CharacterSet { get; set; }
        public byte[] Content { get; set; }
    }
}
