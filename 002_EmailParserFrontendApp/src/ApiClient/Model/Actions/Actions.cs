namespace EmailParserFrontendApp.ApiClient.Model.Actions {
    using System.Runtime.Serialization;

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionExcel", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
    [System.SerializableAttribute()]
    public class ActionExcel : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.ObjectModel.ObservableCollection<string> columnsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string excel_file_pathField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string excel_sheet_nameField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<string> columns {
            get {
                return this.columnsField;
            }
            set {
                if ((object.ReferenceEquals(this.columnsField, value) != true)) {
                    this.columnsField = value;
                    this.RaisePropertyChanged("columns");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string excel_file_path {
            get {
                return this.excel_file_pathField;
            }
            set {
                if ((object.ReferenceEquals(this.excel_file_pathField, value) != true)) {
                    this.excel_file_pathField = value;
                    this.RaisePropertyChanged("excel_file_path");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string excel_sheet_name {
            get {
                return this.excel_sheet_nameField;
            }
            set {
                if ((object.ReferenceEquals(this.excel_sheet_nameField, value) != true)) {
                    this.excel_sheet_nameField = value;
                    this.RaisePropertyChanged("excel_sheet_name");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionCSV", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
    [System.SerializableAttribute()]
    public class ActionCSV : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.ObjectModel.ObservableCollection<string> columnsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string csv_file_pathField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private char separatorField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<string> columns {
            get {
                return this.columnsField;
            }
            set {
                if ((object.ReferenceEquals(this.columnsField, value) != true)) {
                    this.columnsField = value;
                    this.RaisePropertyChanged("columns");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string csv_file_path {
            get {
                return this.csv_file_pathField;
            }
            set {
                if ((object.ReferenceEquals(this.csv_file_pathField, value) != true)) {
                    this.csv_file_pathField = value;
                    this.RaisePropertyChanged("csv_file_path");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public char separator {
            get {
                return this.separatorField;
            }
            set {
                if ((this.separatorField.Equals(value) != true)) {
                    this.separatorField = value;
                    this.RaisePropertyChanged("separator");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionMsSQL", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
    [System.SerializableAttribute()]
    public class ActionMsSQL : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string connection_stringField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string sql_sentenceField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string connection_string {
            get {
                return this.connection_stringField;
            }
            set {
                if ((object.ReferenceEquals(this.connection_stringField, value) != true)) {
                    this.connection_stringField = value;
                    this.RaisePropertyChanged("connection_string");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string sql_sentence {
            get {
                return this.sql_sentenceField;
            }
            set {
                if ((object.ReferenceEquals(this.sql_sentenceField, value) != true)) {
                    this.sql_sentenceField = value;
                    this.RaisePropertyChanged("sql_sentence");
                }
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionMySQL", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
    [System.SerializableAttribute()]
    public class ActionMySQL : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string database_nameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string passwordField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string server_addressField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int server_portField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string sql_sentenceField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool use_default_portField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string user_nameField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string database_name {
            get {
                return this.database_nameField;
            }
            set {
                if ((object.ReferenceEquals(this.database_nameField, value) != true)) {
                    this.database_nameField = value;
                    this.RaisePropertyChanged("database_name");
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
        public string sql_sentence {
            get {
                return this.sql_sentenceField;
            }
            set {
                if ((object.ReferenceEquals(this.sql_sentenceField, value) != true)) {
                    this.sql_sentenceField = value;
                    this.RaisePropertyChanged("sql_sentence");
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

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionODBC", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
    [System.SerializableAttribute()]
    public class ActionODBC : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string odbc_dsnField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string sql_statementField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string odbc_dsn {
            get {
                return this.odbc_dsnField;
            }
            set {
                if ((object.ReferenceEquals(this.odbc_dsnField, value) != true)) {
                    this.odbc_dsnField = value;
                    this.RaisePropertyChanged("odbc_dsn");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string sql_statement {
            get {
                return this.sql_statementField;
            }
            set {
                if ((object.ReferenceEquals(this.sql_statementField, value) != true)) {
                    this.sql_statementField = value;
                    this.RaisePropertyChanged("sql_statement");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionHttpRequest", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
    [System.SerializableAttribute()]
    public class ActionHttpRequest : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string OAuth2_access_tokenField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ActionHttpRequest.AuthorizationType authorization_typeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string basic_auth_passwordField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string basic_auth_userField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string bearer_token_auth_tokenField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string bodyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.ObjectModel.ObservableCollection<NameValueTuple> body_formField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ActionHttpRequest.BodyType body_typeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.ObjectModel.ObservableCollection<NameValueTuple> headersField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string urlField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ActionHttpRequest.HttpVerb verbField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string OAuth2_access_token {
            get {
                return this.OAuth2_access_tokenField;
            }
            set {
                if ((object.ReferenceEquals(this.OAuth2_access_tokenField, value) != true)) {
                    this.OAuth2_access_tokenField = value;
                    this.RaisePropertyChanged("OAuth2_access_token");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public ActionHttpRequest.AuthorizationType authorization_type {
            get {
                return this.authorization_typeField;
            }
            set {
                if ((this.authorization_typeField.Equals(value) != true)) {
                    this.authorization_typeField = value;
                    this.RaisePropertyChanged("authorization_type");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string basic_auth_password {
            get {
                return this.basic_auth_passwordField;
            }
            set {
                if ((object.ReferenceEquals(this.basic_auth_passwordField, value) != true)) {
                    this.basic_auth_passwordField = value;
                    this.RaisePropertyChanged("basic_auth_password");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string basic_auth_user {
            get {
                return this.basic_auth_userField;
            }
            set {
                if ((object.ReferenceEquals(this.basic_auth_userField, value) != true)) {
                    this.basic_auth_userField = value;
                    this.RaisePropertyChanged("basic_auth_user");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string bearer_token_auth_token {
            get {
                return this.bearer_token_auth_tokenField;
            }
            set {
                if ((object.ReferenceEquals(this.bearer_token_auth_tokenField, value) != true)) {
                    this.bearer_token_auth_tokenField = value;
                    this.RaisePropertyChanged("bearer_token_auth_token");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string body {
            get {
                return this.bodyField;
            }
            set {
                if ((object.ReferenceEquals(this.bodyField, value) != true)) {
                    this.bodyField = value;
                    this.RaisePropertyChanged("body");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<NameValueTuple> body_form {
            get {
                return this.body_formField;
            }
            set {
                if ((object.ReferenceEquals(this.body_formField, value) != true)) {
                    this.body_formField = value;
                    this.RaisePropertyChanged("body_form");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ActionHttpRequest.BodyType body_type {
            get {
                return this.body_typeField;
            }
            set {
                if ((this.body_typeField.Equals(value) != true)) {
                    this.body_typeField = value;
                    this.RaisePropertyChanged("body_type");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<NameValueTuple> headers {
            get {
                return this.headersField;
            }
            set {
                if ((object.ReferenceEquals(this.headersField, value) != true)) {
                    this.headersField = value;
                    this.RaisePropertyChanged("headers");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string url {
            get {
                return this.urlField;
            }
            set {
                if ((object.ReferenceEquals(this.urlField, value) != true)) {
                    this.urlField = value;
                    this.RaisePropertyChanged("url");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public ActionHttpRequest.HttpVerb verb {
            get {
                return this.verbField;
            }
            set {
                if ((this.verbField.Equals(value) != true)) {
                    this.verbField = value;
                    this.RaisePropertyChanged("verb");
                }
            }
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.Runtime.Serialization.DataContractAttribute(Name="ActionHttpRequest.AuthorizationType", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
        public enum AuthorizationType {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            NoAuth = 0,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            BasicAuth = 1,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            BearerToken = 2,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            OAuth1 = 3,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            OAuth2 = 4,
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.Runtime.Serialization.DataContractAttribute(Name="ActionHttpRequest.BodyType", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
        public enum BodyType {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            Raw = 0,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            FormData = 1,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            XWWWFormUrlEncoded = 2,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            None = 3,
        }
        
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.Runtime.Serialization.DataContractAttribute(Name="ActionHttpRequest.HttpVerb", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
        public enum HttpVerb {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            GET = 0,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            POST = 1,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            PUT = 2,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            PATCH = 3,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            DELETE = 4,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            COPY = 5,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            HEAD = 6,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            OPTIONS = 7,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            LINK = 8,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            UNLINK = 9,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            PURGE = 10,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            LOCK = 11,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            UNLOCK = 12,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            PROPFIND = 13,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            VIEW = 14,
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionZapier", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
    [System.SerializableAttribute()]
    public class ActionZapier : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.ObjectModel.ObservableCollection<string> fields_to_sendField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string zapier_webhook_urlField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<string> fields_to_send {
            get {
                return this.fields_to_sendField;
            }
            set {
                if ((object.ReferenceEquals(this.fields_to_sendField, value) != true)) {
                    this.fields_to_sendField = value;
                    this.RaisePropertyChanged("fields_to_send");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string zapier_webhook_url {
            get {
                return this.zapier_webhook_urlField;
            }
            set {
                if ((object.ReferenceEquals(this.zapier_webhook_urlField, value) != true)) {
                    this.zapier_webhook_urlField = value;
                    this.RaisePropertyChanged("zapier_webhook_url");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionIFTTT", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
    [System.SerializableAttribute()]
    public class ActionIFTTT : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.ObjectModel.ObservableCollection<string> fields_to_sendField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ifttt_event_nameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ifttt_webhook_keyField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<string> fields_to_send {
            get {
                return this.fields_to_sendField;
            }
            set {
                if ((object.ReferenceEquals(this.fields_to_sendField, value) != true)) {
                    this.fields_to_sendField = value;
                    this.RaisePropertyChanged("fields_to_send");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ifttt_event_name {
            get {
                return this.ifttt_event_nameField;
            }
            set {
                if ((object.ReferenceEquals(this.ifttt_event_nameField, value) != true)) {
                    this.ifttt_event_nameField = value;
                    this.RaisePropertyChanged("ifttt_event_name");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string ifttt_webhook_key {
            get {
                return this.ifttt_webhook_keyField;
            }
            set {
                if ((object.ReferenceEquals(this.ifttt_webhook_keyField, value) != true)) {
                    this.ifttt_webhook_keyField = value;
                    this.RaisePropertyChanged("ifttt_webhook_key");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionRunExternalProgram", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
    [System.SerializableAttribute()]
    public class ActionRunExternalProgram : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string parametersField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string program_pathField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string parameters {
            get {
                return this.parametersField;
            }
            set {
                if ((object.ReferenceEquals(this.parametersField, value) != true)) {
                    this.parametersField = value;
                    this.RaisePropertyChanged("parameters");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string program_path {
            get {
                return this.program_pathField;
            }
            set {
                if ((object.ReferenceEquals(this.program_pathField, value) != true)) {
                    this.program_pathField = value;
                    this.RaisePropertyChanged("program_path");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionRunShellCommand", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
    [System.SerializableAttribute()]
    public class ActionRunShellCommand : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string shell_commandField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string shell_command {
            get {
                return this.shell_commandField;
            }
            set {
                if ((object.ReferenceEquals(this.shell_commandField, value) != true)) {
                    this.shell_commandField = value;
                    this.RaisePropertyChanged("shell_command");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionScriptCS", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
    [System.SerializableAttribute()]
    public class ActionScriptCS : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.ObjectModel.ObservableCollection<string> referenced_assembliesField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string scriptField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<string> referenced_assemblies {
            get {
                return this.referenced_assembliesField;
            }
            set {
                if ((object.ReferenceEquals(this.referenced_assembliesField, value) != true)) {
                    this.referenced_assembliesField = value;
                    this.RaisePropertyChanged("referenced_assemblies");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string script {
            get {
                return this.scriptField;
            }
            set {
                if ((object.ReferenceEquals(this.scriptField, value) != true)) {
                    this.scriptField = value;
                    this.RaisePropertyChanged("script");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionPowerShell", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
    [System.SerializableAttribute()]
    public class ActionPowerShell : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string script_contentField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string script_content {
            get {
                return this.script_contentField;
            }
            set {
                if ((object.ReferenceEquals(this.script_contentField, value) != true)) {
                    this.script_contentField = value;
                    this.RaisePropertyChanged("script_content");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionScriptJS", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
    [System.SerializableAttribute()]
    public class ActionScriptJS : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string scriptField;
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string script {
            get {
                return this.scriptField;
            }
            set {
                if ((object.ReferenceEquals(this.scriptField, value) != true)) {
                    this.scriptField = value;
                    this.RaisePropertyChanged("script");
                }
            }
        }
    }
    
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionAwsLambda", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
    [System.SerializableAttribute()]
    public class ActionAwsLambda : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string aws_account_access_keyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string aws_account_secret_keyField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string aws_regionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string function_nameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string js_scriptField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool run_js_scriptField;

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string aws_account_access_key {
            get {
                return this.aws_account_access_keyField;
            }
            set {
                if ((object.ReferenceEquals(this.aws_account_access_keyField, value) != true)) {
                    this.aws_account_access_keyField = value;
                    this.RaisePropertyChanged("aws_account_access_key");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string aws_account_secret_key {
            get {
                return this.aws_account_secret_keyField;
            }
            set {
                if ((object.ReferenceEquals(this.aws_account_secret_keyField, value) != true)) {
                    this.aws_account_secret_keyField = value;
                    this.RaisePropertyChanged("aws_account_secret_key");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string aws_region {
            get {
                return this.aws_regionField;
            }
            set {
                if ((object.ReferenceEquals(this.aws_regionField, value) != true)) {
                    this.aws_regionField = value;
                    this.RaisePropertyChanged("aws_region");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string function_name {
            get {
                return this.function_nameField;
            }
            set {
                if ((object.ReferenceEquals(this.function_nameField, value) != true)) {
                    this.function_nameField = value;
                    this.RaisePropertyChanged("function_name");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public string js_script {
            get {
                return this.js_scriptField;
            }
            set {
                if ((object.ReferenceEquals(this.js_scriptField, value) != true)) {
                    this.js_scriptField = value;
                    this.RaisePropertyChanged("js_script");
                }
            }
        }
        
        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool run_js_script {
            get {
                return this.run_js_scriptField;
            }
            set {
                if ((this.run_js_scriptField.Equals(value) != true)) {
                    this.run_js_scriptField = value;
                    this.RaisePropertyChanged("run_js_script");
                }
            }
        }
    }

    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Name="ActionAzureFunction", Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions")]
    [System.SerializableAttribute()]
    public class ActionAzureFunction : Action {
    }
}
#pragma warning restore
