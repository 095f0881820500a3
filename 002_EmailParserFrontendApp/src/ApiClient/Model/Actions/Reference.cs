namespace EmailParserFrontendApp.ApiClient.Model.Actions {
    
    
    /// <summary>
    /// Représente une action qui envoie un email
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
        Name="ActionSendEmail")]
    [System.SerializableAttribute()]
    public class ActionSendEmail : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SMTP_passwordField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ActionSendEmail.SMTPSecurityProtocolSendEmail SMTP_securityField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SMTP_serverField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int SMTP_server_portField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool SMTP_use_default_portField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SMTP_user_nameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string attach_files_atField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string bccField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string body_htmlField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string body_plain_textField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string ccField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string fromField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string subjectField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string toField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string SMTP_password {
            get {
                return this.SMTP_passwordField;
            }
            set {
                if ((object.ReferenceEquals(this.SMTP_passwordField, value) != true)) {
                    this.SMTP_passwordField = value;
                    this.RaisePropertyChanged("SMTP_password");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public ActionSendEmail.SMTPSecurityProtocolSendEmail SMTP_security {
            get {
                return this.SMTP_securityField;
            }
            set {
                if ((this.SMTP_securityField.Equals(value) != true)) {
                    this.SMTP_securityField = value;
                    this.RaisePropertyChanged("SMTP_security");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string SMTP_server {
            get {
                return this.SMTP_serverField;
            }
            set {
                if ((object.ReferenceEquals(this.SMTP_serverField, value) != true)) {
                    this.SMTP_serverField = value;
                    this.RaisePropertyChanged("SMTP_server");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int SMTP_server_port {
            get {
                return this.SMTP_server_portField;
            }
            set {
                if ((this.SMTP_server_portField.Equals(value) != true)) {
                    this.SMTP_server_portField = value;
                    this.RaisePropertyChanged("SMTP_server_port");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool SMTP_use_default_port {
            get {
                return this.SMTP_use_default_portField;
            }
            set {
                if ((this.SMTP_use_default_portField.Equals(value) != true)) {
                    this.SMTP_use_default_portField = value;
                    this.RaisePropertyChanged("SMTP_use_default_port");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string SMTP_user_name {
            get {
                return this.SMTP_user_nameField;
            }
            set {
                if ((object.ReferenceEquals(this.SMTP_user_nameField, value) != true)) {
                    this.SMTP_user_nameField = value;
                    this.RaisePropertyChanged("SMTP_user_name");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string attach_files_at {
            get {
                return this.attach_files_atField;
            }
            set {
                if ((object.ReferenceEquals(this.attach_files_atField, value) != true)) {
                    this.attach_files_atField = value;
                    this.RaisePropertyChanged("attach_files_at");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string bcc {
            get {
                return this.bccField;
            }
            set {
                if ((object.ReferenceEquals(this.bccField, value) != true)) {
                    this.bccField = value;
                    this.RaisePropertyChanged("bcc");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string body_html {
            get {
                return this.body_htmlField;
            }
            set {
                if ((object.ReferenceEquals(this.body_htmlField, value) != true)) {
                    this.body_htmlField = value;
                    this.RaisePropertyChanged("body_html");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string body_plain_text {
            get {
                return this.body_plain_textField;
            }
            set {
                if ((object.ReferenceEquals(this.body_plain_textField, value) != true)) {
                    this.body_plain_textField = value;
                    this.RaisePropertyChanged("body_plain_text");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string cc {
            get {
                return this.ccField;
            }
            set {
                if ((object.ReferenceEquals(this.ccField, value) != true)) {
                    this.ccField = value;
                    this.RaisePropertyChanged("cc");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string from {
            get {
                return this.fromField;
            }
            set {
                if ((object.ReferenceEquals(this.fromField, value) != true)) {
                    this.fromField = value;
                    this.RaisePropertyChanged("from");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string subject {
            get {
                return this.subjectField;
            }
            set {
                if ((object.ReferenceEquals(this.subjectField, value) != true)) {
                    this.subjectField = value;
                    this.RaisePropertyChanged("subject");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string to {
            get {
                return this.toField;
            }
            set {
                if ((object.ReferenceEquals(this.toField, value) != true)) {
                    this.toField = value;
                    this.RaisePropertyChanged("to");
                }
            }
        }

        [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
            Name="ActionSendEmail.SMTPSecurityProtocolSendEmail")]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        public enum SMTPSecurityProtocolSendEmail {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            None = 0,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            SSL = 1,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            TLS = 2,
        }
    }

    /// <summary>
    /// Représente une action qui supprime un email
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
        Name="ActionEmailDeleter")]
    [System.SerializableAttribute()]
    public class ActionEmailDeleter : Action {
    }

    /// <summary>
    /// Représente une action qui transfert un email
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
        Name="ActionEmailForward")]
    [System.SerializableAttribute()]
    public class ActionEmailForward : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SMTP_passwordField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ActionEmailForward.SMTPSecurityProtocolForward SMTP_securityField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SMTP_serverField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int SMTP_server_portField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool SMTP_use_default_portField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string SMTP_user_nameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string email_BCCField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string email_CCField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string email_FromField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string email_SubjectField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string email_ToField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string SMTP_password {
            get {
                return this.SMTP_passwordField;
            }
            set {
                if ((object.ReferenceEquals(this.SMTP_passwordField, value) != true)) {
                    this.SMTP_passwordField = value;
                    this.RaisePropertyChanged("SMTP_password");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public ActionEmailForward.SMTPSecurityProtocolForward SMTP_security {
            get {
                return this.SMTP_securityField;
            }
            set {
                if ((this.SMTP_securityField.Equals(value) != true)) {
                    this.SMTP_securityField = value;
                    this.RaisePropertyChanged("SMTP_security");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string SMTP_server {
            get {
                return this.SMTP_serverField;
            }
            set {
                if ((object.ReferenceEquals(this.SMTP_serverField, value) != true)) {
                    this.SMTP_serverField = value;
                    this.RaisePropertyChanged("SMTP_server");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int SMTP_server_port {
            get {
                return this.SMTP_server_portField;
            }
            set {
                if ((this.SMTP_server_portField.Equals(value) != true)) {
                    this.SMTP_server_portField = value;
                    this.RaisePropertyChanged("SMTP_server_port");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool SMTP_use_default_port {
            get {
                return this.SMTP_use_default_portField;
            }
            set {
                if ((this.SMTP_use_default_portField.Equals(value) != true)) {
                    this.SMTP_use_default_portField = value;
                    this.RaisePropertyChanged("SMTP_use_default_port");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string SMTP_user_name {
            get {
                return this.SMTP_user_nameField;
            }
            set {
                if ((object.ReferenceEquals(this.SMTP_user_nameField, value) != true)) {
                    this.SMTP_user_nameField = value;
                    this.RaisePropertyChanged("SMTP_user_name");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string email_BCC {
            get {
                return this.email_BCCField;
            }
            set {
                if ((object.ReferenceEquals(this.email_BCCField, value) != true)) {
                    this.email_BCCField = value;
                    this.RaisePropertyChanged("email_BCC");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string email_CC {
            get {
                return this.email_CCField;
            }
            set {
                if ((object.ReferenceEquals(this.email_CCField, value) != true)) {
                    this.email_CCField = value;
                    this.RaisePropertyChanged("email_CC");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string email_From {
            get {
                return this.email_FromField;
            }
            set {
                if ((object.ReferenceEquals(this.email_FromField, value) != true)) {
                    this.email_FromField = value;
                    this.RaisePropertyChanged("email_From");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string email_Subject {
            get {
                return this.email_SubjectField;
            }
            set {
                if ((object.ReferenceEquals(this.email_SubjectField, value) != true)) {
                    this.email_SubjectField = value;
                    this.RaisePropertyChanged("email_Subject");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string email_To {
            get {
                return this.email_ToField;
            }
            set {
                if ((object.ReferenceEquals(this.email_ToField, value) != true)) {
                    this.email_ToField = value;
                    this.RaisePropertyChanged("email_To");
                }
            }
        }

        [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
            Name="ActionEmailForward.SMTPSecurityProtocolForward")]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        public enum SMTPSecurityProtocolForward {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            None = 0,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            SSL = 1,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            TLS = 2,
        }
    }

    /// <summary>
    /// Represents an action that moves the email to a specific folder
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
        Name="ActionMoveEmail")]
    [System.SerializableAttribute()]
    public class ActionMoveEmail : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string destination_folderField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string destination_folder {
            get {
                return this.destination_folderField;
            }
            set {
                if ((object.ReferenceEquals(this.destination_folderField, value) != true)) {
                    this.destination_folderField = value;
                    this.RaisePropertyChanged("destination_folder");
                }
            }
        }
    }

    /// <summary>
    /// Represents an action that saves the attachment files from the email
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
        Name="ActionAttachmentSaver")]
    [System.SerializableAttribute()]
    public class ActionAttachmentSaver : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string attachment_filterField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ActionAttachmentSaver.IfAlreadyExists if_already_existsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ActionAttachmentSaver.SaveAttachmentAs save_attachment_asField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string save_attachment_as_textField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string save_email_attachments_toField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string attachment_filter {
            get {
                return this.attachment_filterField;
            }
            set {
                if ((object.ReferenceEquals(this.attachment_filterField, value) != true)) {
                    this.attachment_filterField = value;
                    this.RaisePropertyChanged("attachment_filter");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public ActionAttachmentSaver.IfAlreadyExists if_already_exists {
            get {
                return this.if_already_existsField;
            }
            set {
                if ((this.if_already_existsField.Equals(value) != true)) {
                    this.if_already_existsField = value;
                    this.RaisePropertyChanged("if_already_exists");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public ActionAttachmentSaver.SaveAttachmentAs save_attachment_as {
            get {
                return this.save_attachment_asField;
            }
            set {
                if ((this.save_attachment_asField.Equals(value) != true)) {
                    this.save_attachment_asField = value;
                    this.RaisePropertyChanged("save_attachment_as");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string save_attachment_as_text {
            get {
                return this.save_attachment_as_textField;
            }
            set {
                if ((object.ReferenceEquals(this.save_attachment_as_textField, value) != true)) {
                    this.save_attachment_as_textField = value;
                    this.RaisePropertyChanged("save_attachment_as_text");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string save_email_attachments_to {
            get {
                return this.save_email_attachments_toField;
            }
            set {
                if ((object.ReferenceEquals(this.save_email_attachments_toField, value) != true)) {
                    this.save_email_attachments_toField = value;
                    this.RaisePropertyChanged("save_email_attachments_to");
                }
            }
        }

        [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
            Name="ActionAttachmentSaver.IfAlreadyExists")]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        public enum IfAlreadyExists {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            overwrite = 0,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            add_consecutive_number = 1,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            keep_existing_file = 2,
        }
        
        [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
            Name="ActionAttachmentSaver.SaveAttachmentAs")]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        public enum SaveAttachmentAs {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            the_original_file_name = 0,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            the_following_file_name = 1,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            the_original_file_name_apppending_this_text = 2,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            the_original_file_name_appending_email_date_and_time = 3,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            the_original_file_name_prepending_this_text = 4,
        }
    }

    /// <summary>
    /// Represents an action that saves the email as a file
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
        Name="ActionEmailSaver")]
    [System.SerializableAttribute()]
    public class ActionEmailSaver : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private ActionEmailSaver.EmailFormat save_as_formatField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string save_emails_toField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public ActionEmailSaver.EmailFormat save_as_format {
            get {
                return this.save_as_formatField;
            }
            set {
                if ((this.save_as_formatField.Equals(value) != true)) {
                    this.save_as_formatField = value;
                    this.RaisePropertyChanged("save_as_format");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string save_emails_to {
            get {
                return this.save_emails_toField;
            }
            set {
                if ((object.ReferenceEquals(this.save_emails_toField, value) != true)) {
                    this.save_emails_toField = value;
                    this.RaisePropertyChanged("save_emails_to");
                }
            }
        }

        [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
            Name="ActionEmailSaver.EmailFormat")]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        public enum EmailFormat {
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            EML = 0,
            
            [System.Runtime.Serialization.EnumMemberAttribute()]
            MSG = 1,
        }
    }

    /// <summary>
    /// Represents an action that labels an email with a text and color
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
        Name="ActionEmailLabel")]
    [System.SerializableAttribute()]
    public class ActionEmailLabel : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool add_labelField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private Email.LabelColor label_colorField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string label_textField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool add_label {
            get {
                return this.add_labelField;
            }
            set {
                if ((this.add_labelField.Equals(value) != true)) {
                    this.add_labelField = value;
                    this.RaisePropertyChanged("add_label");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public Email.LabelColor label_color {
            get {
                return this.label_colorField;
            }
            set {
                if ((this.label_colorField.Equals(value) != true)) {
                    this.label_colorField = value;
                    this.RaisePropertyChanged("label_color");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string label_text {
            get {
                return this.label_textField;
            }
            set {
                if ((object.ReferenceEquals(this.label_textField, value) != true)) {
                    this.label_textField = value;
                    this.RaisePropertyChanged("label_text");
                }
            }
        }
    }

    /// <summary>
    /// Represents an action that splits the path in multiple after a condition is met
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
        Name="ActionBifurcator")]
    [System.SerializableAttribute()]
    public class ActionBifurcator : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private BifurcatorCondition conditionField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string left_sideField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private BifurcatorLeftSideType left_side_typeField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string right_sideField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public BifurcatorCondition condition {
            get {
                return this.conditionField;
            }
            set {
                if ((this.conditionField.Equals(value) != true)) {
                    this.conditionField = value;
                    this.RaisePropertyChanged("condition");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string left_side {
            get {
                return this.left_sideField;
            }
            set {
                if ((object.ReferenceEquals(this.left_sideField, value) != true)) {
                    this.left_sideField = value;
                    this.RaisePropertyChanged("left_side");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public BifurcatorLeftSideType left_side_type {
            get {
                return this.left_side_typeField;
            }
            set {
                if ((this.left_side_typeField.Equals(value) != true)) {
                    this.left_side_typeField = value;
                    this.RaisePropertyChanged("left_side_type");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string right_side {
            get {
                return this.right_sideField;
            }
            set {
                if ((object.ReferenceEquals(this.right_sideField, value) != true)) {
                    this.right_sideField = value;
                    this.RaisePropertyChanged("right_side");
                }
            }
        }
    }

    /// <summary>
    /// Represents an action that iterates an action on a list
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
        Name="ActionRepeat")]
    [System.SerializableAttribute()]
    public class ActionRepeat : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.ObjectModel.ObservableCollection<string> iterate_on_these_fieldsField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<string> iterate_on_these_fields {
            get {
                return this.iterate_on_these_fieldsField;
            }
            set {
                if ((object.ReferenceEquals(this.iterate_on_these_fieldsField, value) != true)) {
                    this.iterate_on_these_fieldsField = value;
                    this.RaisePropertyChanged("iterate_on_these_fields");
                }
            }
        }
    }

    /// <summary>
    /// Action qui sert de point d'arriver à une liste d'action
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
        Name="ActionHub")]
    [System.SerializableAttribute()]
    public class ActionHub : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.ObjectModel.ObservableCollection<int> run_after_these_itemsField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<int> run_after_these_items {
            get {
                return this.run_after_these_itemsField;
            }
            set {
                if ((object.ReferenceEquals(this.run_after_these_itemsField, value) != true)) {
                    this.run_after_these_itemsField = value;
                    this.RaisePropertyChanged("run_after_these_items");
                }
            }
        }
    }

    /// <summary>
    /// Action qui rajoute des champs statiques (non extrait de l'email) a la liste des parametres champs
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
        Name="ActionStaticFields")]
    [System.SerializableAttribute()]
    public class ActionStaticFields : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.ObjectModel.ObservableCollection<EmailParserFrontendApp.ApiClient.Model.NameValueTuple> fieldsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool replace_existing_fieldsField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<EmailParserFrontendApp.ApiClient.Model.NameValueTuple> fields {
            get {
                return this.fieldsField;
            }
            set {
                if ((object.ReferenceEquals(this.fieldsField, value) != true)) {
                    this.fieldsField = value;
                    this.RaisePropertyChanged("fields");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool replace_existing_fields {
            get {
                return this.replace_existing_fieldsField;
            }
            set {
                if ((this.replace_existing_fieldsField.Equals(value) != true)) {
                    this.replace_existing_fieldsField = value;
                    this.RaisePropertyChanged("replace_existing_fields");
                }
            }
        }
    }

    /// <summary>
    /// Action qui parse l'email et rajoute la valeur au champ donné
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
        Name="ActionParseField")]
    [System.SerializableAttribute()]
    public class ActionParseField : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private EmailParserFrontendApp.ApiClient.Model.Fields.Field fieldField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public EmailParserFrontendApp.ApiClient.Model.Fields.Field field {
            get {
                return this.fieldField;
            }
            set {
                if ((object.ReferenceEquals(this.fieldField, value) != true)) {
                    this.fieldField = value;
                    this.RaisePropertyChanged("field");
                }
            }
        }
    }

    /// <summary>
    /// Action to save the text of the email to a .txt file
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
        Name="ActionTXT")]
    [System.SerializableAttribute()]
    public class ActionTXT : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string TXT_file_pathField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool insert_line_breakField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int text_file_encoding_indexField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string text_templateField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string TXT_file_path {
            get {
                return this.TXT_file_pathField;
            }
            set {
                if ((object.ReferenceEquals(this.TXT_file_pathField, value) != true)) {
                    this.TXT_file_pathField = value;
                    this.RaisePropertyChanged("TXT_file_path");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public bool insert_line_break {
            get {
                return this.insert_line_breakField;
            }
            set {
                if ((this.insert_line_breakField.Equals(value) != true)) {
                    this.insert_line_breakField = value;
                    this.RaisePropertyChanged("insert_line_break");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public int text_file_encoding_index {
            get {
                return this.text_file_encoding_indexField;
            }
            set {
                if ((this.text_file_encoding_indexField.Equals(value) != true)) {
                    this.text_file_encoding_indexField = value;
                    this.RaisePropertyChanged("text_file_encoding_index");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string text_template {
            get {
                return this.text_templateField;
            }
            set {
                if ((object.ReferenceEquals(this.text_templateField, value) != true)) {
                    this.text_templateField = value;
                    this.RaisePropertyChanged("text_template");
                }
            }
        }
    }

    /// <summary>
    /// Action to write a line in a google sheet
    /// </summary>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions",
        Name="ActionInsertToGoogleSheet")]
    [System.SerializableAttribute()]
    public class ActionInsertToGoogleSheet : Action {
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.ObjectModel.ObservableCollection<string> columnsField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string email_addressField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string google_drive_file_idField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string google_drive_file_nameField;
        
        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string sheet_nameField;
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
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
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string email_address {
            get {
                return this.email_addressField;
            }
            set {
                if ((object.ReferenceEquals(this.email_addressField, value) != true)) {
                    this.email_addressField = value;
                    this.RaisePropertyChanged("email_address");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string google_drive_file_id {
            get {
                return this.google_drive_file_idField;
            }
            set {
                if ((object.ReferenceEquals(this.google_drive_file_idField, value) != true)) {
                    this.google_drive_file_idField = value;
                    this.RaisePropertyChanged("google_drive_file_id");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string google_drive_file_name {
            get {
                return this.google_drive_file_nameField;
            }
            set {
                if ((object.ReferenceEquals(this.google_drive_file_nameField, value) != true)) {
                    this.google_drive_file_nameField = value;
                    this.RaisePropertyChanged("google_drive_file_name");
                }
            }
        }
        
        [global::System.Runtime.Serialization.DataMemberAttribute()]
        public string sheet_name {
            get {
                return this.sheet_nameField;
            }
            set {
                if ((object.ReferenceEquals(this.sheet_nameField, value) != true)) {
                    this.sheet_nameField = value;
                    this.RaisePropertyChanged("sheet_name");
                }
            }
        }
    }
}
