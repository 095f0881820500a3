namespace EmailParserFrontendApp.ApiClient.Model {
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    
    
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="BriefEmail")]
    public class BriefEmail : object, IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        [NonSerializedAttribute()]
        private ExtensionDataObject extensionDataField;
        
        private int email_source_idField;
        
        private string fromField;
        
        private bool is_processedField;
        
        private Email.LabelColor label_colorField;
        
        private string label_textField;
        
        private System.DateTime sent_date_timeField;
        
        private string subjectField;
        
        private string toField;
        
        private string uidField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute(IsRequired=true)]
        public int email_source_id {
            get {
                return this.email_source_idField;
            }
            set {
                if ((this.email_source_idField.Equals(value) != true)) {
                    this.email_source_idField = value;
                    this.RaisePropertyChanged("email_source_id");
                }
            }
        }
        
        [DataMemberAttribute(IsRequired=true)]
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
        
        [DataMemberAttribute(IsRequired=true)]
        public bool is_processed {
            get {
                return this.is_processedField;
            }
            set {
                if ((this.is_processedField.Equals(value) != true)) {
                    this.is_processedField = value;
                    this.RaisePropertyChanged("is_processed");
                }
            }
        }
        
        [DataMemberAttribute(IsRequired=true)]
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
        
        [DataMemberAttribute(IsRequired=true)]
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
        
        [DataMemberAttribute(IsRequired=true)]
        public System.DateTime sent_date_time {
            get {
                return this.sent_date_timeField;
            }
            set {
                if ((this.sent_date_timeField.Equals(value) != true)) {
                    this.sent_date_timeField = value;
                    this.RaisePropertyChanged("sent_date_time");
                }
            }
        }
        
        [DataMemberAttribute(IsRequired=true)]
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
        
        [DataMemberAttribute(IsRequired=true)]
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
        
        [DataMemberAttribute(IsRequired=true)]
        public string uid {
            get {
                return this.uidField;
            }
            set {
                if ((object.ReferenceEquals(this.uidField, value) != true)) {
                    this.uidField = value;
                    this.RaisePropertyChanged("uid");
                }
            }
        }
        
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        
        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.PropertyChanged;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
