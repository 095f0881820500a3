// Data contract of the backend's EmailParserBackendApi.Model.MovePair (class), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="MovePair")]
    public partial class MovePair : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int new_indexField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int old_indexField;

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
        public int new_index {
            get {
                return this.new_indexField;
            }
            set {
                if ((this.new_indexField.Equals(value) != true)) {
                    this.new_indexField = value;
                    this.RaisePropertyChanged("new_index");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int old_index {
            get {
                return this.old_indexField;
            }
            set {
                if ((this.old_indexField.Equals(value) != true)) {
                    this.old_indexField = value;
                    this.RaisePropertyChanged("old_index");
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
