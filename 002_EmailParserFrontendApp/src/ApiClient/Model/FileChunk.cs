// Data contract of the backend's EmailParserBackendApi.Model.FileChunk (class), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="FileChunk")]
    public partial class FileChunk : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private byte[] chunk_byte_arrayField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private long total_file_sizeField;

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
        public byte[] chunk_byte_array {
            get {
                return this.chunk_byte_arrayField;
            }
            set {
                if ((object.ReferenceEquals(this.chunk_byte_arrayField, value) != true)) {
                    this.chunk_byte_arrayField = value;
                    this.RaisePropertyChanged("chunk_byte_array");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public long total_file_size {
            get {
                return this.total_file_sizeField;
            }
            set {
                if ((this.total_file_sizeField.Equals(value) != true)) {
                    this.total_file_sizeField = value;
                    this.RaisePropertyChanged("total_file_size");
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
