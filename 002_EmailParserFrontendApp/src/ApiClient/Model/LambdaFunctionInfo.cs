// Data contract of the backend's EmailParserBackendApi.Model.LambdaFunctionInfo (class), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="LambdaFunctionInfo")]
    public partial class LambdaFunctionInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string arnField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string code_sha_256Field;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string descriptionField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string nameField;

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
        public string arn {
            get {
                return this.arnField;
            }
            set {
                if ((object.ReferenceEquals(this.arnField, value) != true)) {
                    this.arnField = value;
                    this.RaisePropertyChanged("arn");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string code_sha_256 {
            get {
                return this.code_sha_256Field;
            }
            set {
                if ((object.ReferenceEquals(this.code_sha_256Field, value) != true)) {
                    this.code_sha_256Field = value;
                    this.RaisePropertyChanged("code_sha_256");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string description {
            get {
                return this.descriptionField;
            }
            set {
                if ((object.ReferenceEquals(this.descriptionField, value) != true)) {
                    this.descriptionField = value;
                    this.RaisePropertyChanged("description");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string name {
            get {
                return this.nameField;
            }
            set {
                if ((object.ReferenceEquals(this.nameField, value) != true)) {
                    this.nameField = value;
                    this.RaisePropertyChanged("name");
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
