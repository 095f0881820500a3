// Data contract of the backend's EmailParserBackendApi.Model.SwapPair (class), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="SwapPair")]
    public partial class SwapPair : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int index_aField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int index_bField;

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
        public int index_a {
            get {
                return this.index_aField;
            }
            set {
                if ((this.index_aField.Equals(value) != true)) {
                    this.index_aField = value;
                    this.RaisePropertyChanged("index_a");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int index_b {
            get {
                return this.index_bField;
            }
            set {
                if ((this.index_bField.Equals(value) != true)) {
                    this.index_bField = value;
                    this.RaisePropertyChanged("index_b");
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
