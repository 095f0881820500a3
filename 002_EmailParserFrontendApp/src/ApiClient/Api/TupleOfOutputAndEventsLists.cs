// Data contract of the backend's EmailParserBackendApi.Api.TupleOfOutputAndEventsLists (class), as the service sends and receives it.
namespace EmailParserFrontendApp.Api {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Api", Name="TupleOfOutputAndEventsLists")]
    public partial class TupleOfOutputAndEventsLists : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.ObjectModel.ObservableCollection<EmailParserFrontendApp.ApiClient.Model.EventTuple> event_listField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.Collections.ObjectModel.ObservableCollection<EmailParserFrontendApp.ApiClient.Model.OutputMessage> output_listField;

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
        public System.Collections.ObjectModel.ObservableCollection<EmailParserFrontendApp.ApiClient.Model.EventTuple> event_list {
            get {
                return this.event_listField;
            }
            set {
                if ((object.ReferenceEquals(this.event_listField, value) != true)) {
                    this.event_listField = value;
                    this.RaisePropertyChanged("event_list");
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.Collections.ObjectModel.ObservableCollection<EmailParserFrontendApp.ApiClient.Model.OutputMessage> output_list {
            get {
                return this.output_listField;
            }
            set {
                if ((object.ReferenceEquals(this.output_listField, value) != true)) {
                    this.output_listField = value;
                    this.RaisePropertyChanged("output_list");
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
