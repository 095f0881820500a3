namespace EmailParserFrontendApp.ApiClient.Model {


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="Item")]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.Source))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Fields.FieldHTMLTag))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Filters.Filter))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Fields.FieldEmpty))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Fields.FieldFilteringAndReplacing))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Fields.Field))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Parsers.Parser))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.SourceFileSystemFolder))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.SourceGmail))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.SourcePOP))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.SourceIMAP))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.SourceEmpty))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Fields.FieldStartsWithContinuesUntil))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Fields.FieldRegExp))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.SourceWebAppMailbox))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.SourceOffice365))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Sources.SourceExchange))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionStaticFields))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionParseField))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionAzureFunction))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionHub))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionInsertToGoogleSheet))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionScriptJS))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionAwsLambda))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionTXT))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionEmailForward))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionEmailDeleter))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionEmailSaver))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionMoveEmail))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionBifurcator))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionRepeat))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionSendEmail))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionEmailLabel))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionCSV))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionExcel))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionMySQL))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionMsSQL))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Fields.FieldAttachmentReader))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Fields.FieldScriptCS))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionEmpty))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.Action))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionRunShellCommand))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionRunExternalProgram))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionPowerShell))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionScriptCS))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionHttpRequest))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionODBC))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionIFTTT))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionZapier))]
    [System.Runtime.Serialization.KnownTypeAttribute(typeof(EmailParserFrontendApp.ApiClient.Model.Actions.ActionAttachmentSaver))]
    public class Item : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private bool enabledField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int group_numberField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int idField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string nameField;

        private System.ComponentModel.PropertyChangedEventHandler propertyChangedField;

        public Item() {
        }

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
        public bool enabled {
            get {
                return this.enabledField;
            }
            set {
                if ((this.enabledField.Equals(value) != true)) {
                    this.enabledField = value;
                    this.RaisePropertyChanged(A.R.jr(153916));
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int group_number {
            get {
                return this.group_numberField;
            }
            set {
                if ((this.group_numberField.Equals(value) != true)) {
                    this.group_numberField = value;
                    this.RaisePropertyChanged(A.R.jr(153931));
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int id {
            get {
                return this.idField;
            }
            set {
                if ((this.idField.Equals(value) != true)) {
                    this.idField = value;
                    this.RaisePropertyChanged(A.R.jr(153956));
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
                    this.RaisePropertyChanged(A.R.jr(123634));
                }
            }
        }

        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged {
            add {
                System.ComponentModel.PropertyChangedEventHandler current;
                current = this.propertyChangedField;
                System.ComponentModel.PropertyChangedEventHandler previous;
                do {
                    previous = current;
                    System.ComponentModel.PropertyChangedEventHandler combined = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(previous, value)));
                    current = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, combined, previous);
                }
                while ((object.ReferenceEquals(current, previous) != true));
            }
            remove {
                System.ComponentModel.PropertyChangedEventHandler current;
                current = this.propertyChangedField;
                System.ComponentModel.PropertyChangedEventHandler previous;
                do {
                    previous = current;
                    System.ComponentModel.PropertyChangedEventHandler reduced = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(previous, value)));
                    current = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, reduced, previous);
                }
                while ((object.ReferenceEquals(current, previous) != true));
            }
        }

        protected void RaisePropertyChanged(string propertyName) {
            System.ComponentModel.PropertyChangedEventHandler propertyChanged;
            propertyChanged = this.propertyChangedField;
            if ((propertyChanged != null)) {
                propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
