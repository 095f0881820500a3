namespace EmailParserFrontendApp.ApiClient.Model {


    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="Email")]
    public class Email : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged {

        [System.NonSerializedAttribute()]
        private System.Runtime.Serialization.ExtensionDataObject extensionDataField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private EmailParserFrontendApp.ApiClient.Model.FieldValueList fieldsField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private EmailParserFrontendApp.ApiClient.Model.Email.LabelColor label_colorField;

        [System.Runtime.Serialization.OptionalFieldAttribute()]
        private string label_textField;

        private System.ComponentModel.PropertyChangedEventHandler propertyChangedField;

        public Email() {
        }

        public Email(string serialized_email) {
            try {
                System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(EmailParserFrontendApp.ApiClient.Model.Email));
                EmailParserFrontendApp.ApiClient.Model.Email tmp;
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream()) {
                    System.IO.StreamWriter writer = new System.IO.StreamWriter(stream);
                    try {
                        writer.Write(serialized_email);
                        writer.Flush();
                        stream.Position = 0;
                        tmp = ((EmailParserFrontendApp.ApiClient.Model.Email)(serializer.ReadObject(stream)));
                    }
                    finally {
                        if ((writer != null)) {
                            ((System.IDisposable)(writer)).Dispose();
                        }
                    }
                }
                fields = tmp.fields;
                label_color = tmp.label_color;
                label_text = tmp.label_text;
            }
            catch {
            }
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
        public EmailParserFrontendApp.ApiClient.Model.FieldValueList fields {
            get {
                return this.fieldsField;
            }
            set {
                if ((object.ReferenceEquals(this.fieldsField, value) != true)) {
                    this.fieldsField = value;
                    this.RaisePropertyChanged(A.R.jr(153961));
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public EmailParserFrontendApp.ApiClient.Model.Email.LabelColor label_color {
            get {
                return this.label_colorField;
            }
            set {
                if ((this.label_colorField.Equals(value) != true)) {
                    this.label_colorField = value;
                    this.RaisePropertyChanged(A.R.jr(153974));
                }
            }
        }

        [System.Runtime.Serialization.DataMemberAttribute()]
        public string label_text {
            get {
                return this.label_textField;
            }
            set {
                if ((object.ReferenceEquals(this.label_textField, value) != true)) {
                    this.label_textField = value;
                    this.RaisePropertyChanged(A.R.jr(153997));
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

        public override string ToString() {
            try {
                System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(EmailParserFrontendApp.ApiClient.Model.Email));
                string tmp;
                using (System.IO.MemoryStream stream = new System.IO.MemoryStream()) {
                    serializer.WriteObject(stream, this);
                    tmp = System.Text.Encoding.UTF8.GetString(stream.ToArray());
                }
                return tmp;
            }
            catch {
                return "";
            }
        }

        [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
        [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="Email.LabelColor")]
        public enum LabelColor {

            [System.Runtime.Serialization.EnumMemberAttribute()]
            Default = 0,

            [System.Runtime.Serialization.EnumMemberAttribute()]
            Green = 1,

            [System.Runtime.Serialization.EnumMemberAttribute()]
            Yellow = 2,

            [System.Runtime.Serialization.EnumMemberAttribute()]
            Blue = 3,

            [System.Runtime.Serialization.EnumMemberAttribute()]
            Red = 4,

            [System.Runtime.Serialization.EnumMemberAttribute()]
            Orange = 5,

            [System.Runtime.Serialization.EnumMemberAttribute()]
            Black = 6,
        }
    }
}
