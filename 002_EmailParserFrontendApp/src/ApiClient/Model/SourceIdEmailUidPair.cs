namespace EmailParserFrontendApp.ApiClient.Model {
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// Пара из Email uid и Source id.
    /// </summary>
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="SourceIdEmailUidPair")]
    public class SourceIdEmailUidPair : object, IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {
        [NonSerializedAttribute()]
        private ExtensionDataObject extensionDataField;
        
        [OptionalFieldAttribute()]
        private string email_uidField;
        
        [OptionalFieldAttribute()]
        private int source_idField;
        
        [global::System.ComponentModel.BrowsableAttribute(false)]
        public ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }
        
        [DataMemberAttribute()]
        public string email_uid {
            get {
                return this.email_uidField;
            }
            set {
                if ((object.ReferenceEquals(this.email_uidField, value) != true)) {
                    this.email_uidField = value;
                    this.RaisePropertyChanged("email_uid");
                }
            }
        }
        
        [DataMemberAttribute()]
        public int source_id {
            get {
                return this.source_idField;
            }
            set {
                if ((this.source_idField.Equals(value) != true)) {
                    this.source_idField = value;
                    this.RaisePropertyChanged("source_id");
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
