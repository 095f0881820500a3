// Data contract of the backend's EmailParserBackendApi.Model.SourceFeatureSet (class), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="SourceFeatureSet")]
    public partial class SourceFeatureSet : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool deletingField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool listingField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool searchingField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool sortingField;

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
        public bool deleting {
            get {
                return this.deletingField;
            }
            set {
                if ((this.deletingField.Equals(value) != true)) {
                    this.deletingField = value;
                    this.RaisePropertyChanged("deleting");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool listing {
            get {
                return this.listingField;
            }
            set {
                if ((this.listingField.Equals(value) != true)) {
                    this.listingField = value;
                    this.RaisePropertyChanged("listing");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool searching {
            get {
                return this.searchingField;
            }
            set {
                if ((this.searchingField.Equals(value) != true)) {
                    this.searchingField = value;
                    this.RaisePropertyChanged("searching");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public bool sorting {
            get {
                return this.sortingField;
            }
            set {
                if ((this.sortingField.Equals(value) != true)) {
                    this.sortingField = value;
                    this.RaisePropertyChanged("sorting");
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
