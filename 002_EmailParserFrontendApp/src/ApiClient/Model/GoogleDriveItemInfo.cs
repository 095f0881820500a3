// Data contract of the backend's EmailParserBackendApi.Model.GoogleDriveItemInfo (class), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="GoogleDriveItemInfo")]
    public partial class GoogleDriveItemInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string extraField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string file_idField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string file_nameField;

        [System.ComponentModel.BrowsableAttribute(false)]
        public System.Runtime.Serialization.ExtensionDataObject ExtensionData {
            get {
                return this.extensionDataField;
            }
            set {
                this.extensionDataField = value;
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string extra {
            get {
                return this.extraField;
            }
            set {
                if ((object.ReferenceEquals(this.extraField, value) != true)) {
                    this.extraField = value;
                    this.RaisePropertyChanged("extra");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string file_id {
            get {
                return this.file_idField;
            }
            set {
                if ((object.ReferenceEquals(this.file_idField, value) != true)) {
                    this.file_idField = value;
                    this.RaisePropertyChanged("file_id");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string file_name {
            get {
                return this.file_nameField;
            }
            set {
                if ((object.ReferenceEquals(this.file_nameField, value) != true)) {
                    this.file_nameField = value;
                    this.RaisePropertyChanged("file_name");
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
