namespace EmailParserFrontendApp.ApiClient.Model {


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="LicenseInfo")]
    public class LicenseInfo : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime license_expires_onField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private System.DateTime license_issued_onField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private EmailParserFrontendApp.ApiClient.Model.LicenseStatus license_statusField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string licensed_toField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private int trial_days_leftField;

        private System.ComponentModel.PropertyChangedEventHandler propertyChangedField;

        public LicenseInfo() {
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
        public System.DateTime license_expires_on {
            get {
                return this.license_expires_onField;
            }
            set {
                if ((this.license_expires_onField.Equals(value) != true)) {
                    this.license_expires_onField = value;
                    this.RaisePropertyChanged(A.R.jr(154031));
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public System.DateTime license_issued_on {
            get {
                return this.license_issued_onField;
            }
            set {
                if ((this.license_issued_onField.Equals(value) != true)) {
                    this.license_issued_onField = value;
                    this.RaisePropertyChanged(A.R.jr(154068));
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public EmailParserFrontendApp.ApiClient.Model.LicenseStatus license_status {
            get {
                return this.license_statusField;
            }
            set {
                if ((this.license_statusField.Equals(value) != true)) {
                    this.license_statusField = value;
                    this.RaisePropertyChanged(A.R.jr(154103));
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string licensed_to {
            get {
                return this.licensed_toField;
            }
            set {
                if ((object.ReferenceEquals(this.licensed_toField, value) != true)) {
                    this.licensed_toField = value;
                    this.RaisePropertyChanged(A.R.jr(154132));
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public int trial_days_left {
            get {
                return this.trial_days_leftField;
            }
            set {
                if ((this.trial_days_leftField.Equals(value) != true)) {
                    this.trial_days_leftField = value;
                    this.RaisePropertyChanged(A.R.jr(154155));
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
