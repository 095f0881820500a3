namespace EmailParserFrontendApp.ApiClient.Model.Sources
{
    /// <summary>
    /// A "Source" entity type is an instance of mailbox (source of data to be parsed) and connection details
    /// </summary>
    [
    System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Sources", Name="Source"),
    System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.SourcePOP)),
    System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.SourceIMAP)),
    System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.SourceOffice365)),
    System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.SourceExchange)),
    System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.SourceGmail)),
    System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.SourceFileSystemFolder)),
    System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.SourceWebAppMailbox)),
    System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.SourceEmpty)),
    System.SerializableAttribute(),
    System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0"),
    System.Diagnostics.DebuggerStepThroughAttribute()
    ]
    public class Source : EmailParserFrontendApp.ApiClient.Model.Item
    {
    }
    
    /// <summary>
    /// An empty source. Use this if you want to define additional filters only
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Sources", Name="SourceEmpty")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SourceEmpty : EmailParserFrontendApp.ApiClient.Model.Sources.Source
    {
    }
    
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Sources", Name="SourceIMAP")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SourceIMAP : EmailParserFrontendApp.ApiClient.Model.Sources.Source
    {
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string inbox_imap_folderField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string passwordField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool secure_connectionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string server_addressField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int server_portField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool use_default_portField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string user_nameField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string inbox_imap_folder {
            get {
                return this.inbox_imap_folderField;
            }
            set {
                if ((object.ReferenceEquals(this.inbox_imap_folderField, value) != true)) {
                    this.inbox_imap_folderField = value;
                    this.RaisePropertyChanged("inbox_imap_folder");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string password {
            get {
                return this.passwordField;
            }
            set {
                if ((object.ReferenceEquals(this.passwordField, value) != true)) {
                    this.passwordField = value;
                    this.RaisePropertyChanged("password");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool secure_connection {
            get {
                return this.secure_connectionField;
            }
            set {
                if ((this.secure_connectionField.Equals(value) != true)) {
                    this.secure_connectionField = value;
                    this.RaisePropertyChanged("secure_connection");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string server_address {
            get {
                return this.server_addressField;
            }
            set {
                if ((object.ReferenceEquals(this.server_addressField, value) != true)) {
                    this.server_addressField = value;
                    this.RaisePropertyChanged("server_address");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int server_port {
            get {
                return this.server_portField;
            }
            set {
                if ((this.server_portField.Equals(value) != true)) {
                    this.server_portField = value;
                    this.RaisePropertyChanged("server_port");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool use_default_port {
            get {
                return this.use_default_portField;
            }
            set {
                if ((this.use_default_portField.Equals(value) != true)) {
                    this.use_default_portField = value;
                    this.RaisePropertyChanged("use_default_port");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string user_name {
            get {
                return this.user_nameField;
            }
            set {
                if ((object.ReferenceEquals(this.user_nameField, value) != true)) {
                    this.user_nameField = value;
                    this.RaisePropertyChanged("user_name");
                }
            }
        }
    }
    
    /// <summary>
    /// POP e-mail source, customisable
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Sources", Name="SourcePOP")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SourcePOP : EmailParserFrontendApp.ApiClient.Model.Sources.Source
    {
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string passwordField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool secure_connectionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string server_addressField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int server_portField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool use_default_portField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string user_nameField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string password {
            get {
                return this.passwordField;
            }
            set {
                if ((object.ReferenceEquals(this.passwordField, value) != true)) {
                    this.passwordField = value;
                    this.RaisePropertyChanged("password");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool secure_connection {
            get {
                return this.secure_connectionField;
            }
            set {
                if ((this.secure_connectionField.Equals(value) != true)) {
                    this.secure_connectionField = value;
                    this.RaisePropertyChanged("secure_connection");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string server_address {
            get {
                return this.server_addressField;
            }
            set {
                if ((object.ReferenceEquals(this.server_addressField, value) != true)) {
                    this.server_addressField = value;
                    this.RaisePropertyChanged("server_address");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int server_port {
            get {
                return this.server_portField;
            }
            set {
                if ((this.server_portField.Equals(value) != true)) {
                    this.server_portField = value;
                    this.RaisePropertyChanged("server_port");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool use_default_port {
            get {
                return this.use_default_portField;
            }
            set {
                if ((this.use_default_portField.Equals(value) != true)) {
                    this.use_default_portField = value;
                    this.RaisePropertyChanged("use_default_port");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string user_name {
            get {
                return this.user_nameField;
            }
            set {
                if ((object.ReferenceEquals(this.user_nameField, value) != true)) {
                    this.user_nameField = value;
                    this.RaisePropertyChanged("user_name");
                }
            }
        }
    }
    
    /// <summary>
    /// Connects to filesystem folder and parses e-mail files, extendable
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Sources", Name="SourceFileSystemFolder")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SourceFileSystemFolder : EmailParserFrontendApp.ApiClient.Model.Sources.Source
    {
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string folder_pathField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string folder_path {
            get {
                return this.folder_pathField;
            }
            set {
                if ((object.ReferenceEquals(this.folder_pathField, value) != true)) {
                    this.folder_pathField = value;
                    this.RaisePropertyChanged("folder_path");
                }
            }
        }
    }
    
    /// <summary>
    /// Connects to Gmail. Gmail configuration required
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Sources", Name="SourceGmail")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SourceGmail : EmailParserFrontendApp.ApiClient.Model.Sources.Source
    {
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string labelField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string label {
            get {
                return this.labelField;
            }
            set {
                if ((object.ReferenceEquals(this.labelField, value) != true)) {
                    this.labelField = value;
                    this.RaisePropertyChanged("label");
                }
            }
        }
    }
    
    /// <summary>
    /// Connects to Office365. Office365 configuration required
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Sources", Name="SourceOffice365")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SourceOffice365 : EmailParserFrontendApp.ApiClient.Model.Sources.Source
    {
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool access_a_shared_mailboxField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string inbox_folder_display_nameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string inbox_folder_entity_idField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string shared_mailbox_email_addressField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool access_a_shared_mailbox {
            get {
                return this.access_a_shared_mailboxField;
            }
            set {
                if ((this.access_a_shared_mailboxField.Equals(value) != true)) {
                    this.access_a_shared_mailboxField = value;
                    this.RaisePropertyChanged("access_a_shared_mailbox");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string inbox_folder_display_name {
            get {
                return this.inbox_folder_display_nameField;
            }
            set {
                if ((object.ReferenceEquals(this.inbox_folder_display_nameField, value) != true)) {
                    this.inbox_folder_display_nameField = value;
                    this.RaisePropertyChanged("inbox_folder_display_name");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string inbox_folder_entity_id {
            get {
                return this.inbox_folder_entity_idField;
            }
            set {
                if ((object.ReferenceEquals(this.inbox_folder_entity_idField, value) != true)) {
                    this.inbox_folder_entity_idField = value;
                    this.RaisePropertyChanged("inbox_folder_entity_id");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string shared_mailbox_email_address {
            get {
                return this.shared_mailbox_email_addressField;
            }
            set {
                if ((object.ReferenceEquals(this.shared_mailbox_email_addressField, value) != true)) {
                    this.shared_mailbox_email_addressField = value;
                    this.RaisePropertyChanged("shared_mailbox_email_address");
                }
            }
        }
    }
    
    /// <summary>
    /// Use Exchange API to fetch emails from server
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Sources", Name="SourceExchange")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SourceExchange : EmailParserFrontendApp.ApiClient.Model.Sources.Source
    {
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool access_a_shared_mailboxField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string exchange_web_service_urlField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string inbox_folderField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string passwordField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string shared_mailbox_email_addressField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool use_default_credentialsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string user_nameField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool access_a_shared_mailbox {
            get {
                return this.access_a_shared_mailboxField;
            }
            set {
                if ((this.access_a_shared_mailboxField.Equals(value) != true)) {
                    this.access_a_shared_mailboxField = value;
                    this.RaisePropertyChanged("access_a_shared_mailbox");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string exchange_web_service_url {
            get {
                return this.exchange_web_service_urlField;
            }
            set {
                if ((object.ReferenceEquals(this.exchange_web_service_urlField, value) != true)) {
                    this.exchange_web_service_urlField = value;
                    this.RaisePropertyChanged("exchange_web_service_url");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string inbox_folder {
            get {
                return this.inbox_folderField;
            }
            set {
                if ((object.ReferenceEquals(this.inbox_folderField, value) != true)) {
                    this.inbox_folderField = value;
                    this.RaisePropertyChanged("inbox_folder");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string password {
            get {
                return this.passwordField;
            }
            set {
                if ((object.ReferenceEquals(this.passwordField, value) != true)) {
                    this.passwordField = value;
                    this.RaisePropertyChanged("password");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string shared_mailbox_email_address {
            get {
                return this.shared_mailbox_email_addressField;
            }
            set {
                if ((object.ReferenceEquals(this.shared_mailbox_email_addressField, value) != true)) {
                    this.shared_mailbox_email_addressField = value;
                    this.RaisePropertyChanged("shared_mailbox_email_address");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool use_default_credentials {
            get {
                return this.use_default_credentialsField;
            }
            set {
                if ((this.use_default_credentialsField.Equals(value) != true)) {
                    this.use_default_credentialsField = value;
                    this.RaisePropertyChanged("use_default_credentials");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string user_name {
            get {
                return this.user_nameField;
            }
            set {
                if ((object.ReferenceEquals(this.user_nameField, value) != true)) {
                    this.user_nameField = value;
                    this.RaisePropertyChanged("user_name");
                }
            }
        }
    }
    
    /// <summary>
    /// Connects to EmailParser Web application mailbox, no configuration required
    /// </summary>
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Sources", Name="SourceWebAppMailbox")]
    [System.SerializableAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    public class SourceWebAppMailbox : EmailParserFrontendApp.ApiClient.Model.Sources.Source
    {
    }
}
