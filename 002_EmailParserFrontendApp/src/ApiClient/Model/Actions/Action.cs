namespace EmailParserFrontendApp.ApiClient.Model.Actions {
    using System;
    using System.CodeDom.Compiler;
    using System.Diagnostics;
    using System.Runtime.Serialization;
    
    
    /// <summary>
    /// Базовый класс для действия.
    /// </summary>
    [GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [SerializableAttribute()]
    [DebuggerStepThroughAttribute()]
    [KnownTypeAttribute(typeof(ActionBifurcator))]
    [KnownTypeAttribute(typeof(ActionRepeat))]
    [KnownTypeAttribute(typeof(ActionHub))]
    [KnownTypeAttribute(typeof(ActionAttachmentSaver))]
    [KnownTypeAttribute(typeof(ActionEmailSaver))]
    [KnownTypeAttribute(typeof(ActionEmailLabel))]
    [KnownTypeAttribute(typeof(ActionStaticFields))]
    [KnownTypeAttribute(typeof(ActionScriptJS))]
    [KnownTypeAttribute(typeof(ActionParseField))]
    [KnownTypeAttribute(typeof(ActionTXT))]
    [KnownTypeAttribute(typeof(ActionInsertToGoogleSheet))]
    [KnownTypeAttribute(typeof(ActionHttpRequest))]
    [KnownTypeAttribute(typeof(ActionODBC))]
    [KnownTypeAttribute(typeof(ActionZapier))]
    [KnownTypeAttribute(typeof(ActionRunExternalProgram))]
    [KnownTypeAttribute(typeof(ActionIFTTT))]
    [KnownTypeAttribute(typeof(ActionCSV))]
    [KnownTypeAttribute(typeof(ActionExcel))]
    [KnownTypeAttribute(typeof(ActionMsSQL))]
    [KnownTypeAttribute(typeof(ActionMySQL))]
    [KnownTypeAttribute(typeof(ActionEmpty))]
    [KnownTypeAttribute(typeof(ActionEmailDeleter))]
    [KnownTypeAttribute(typeof(ActionMoveEmail))]
    [KnownTypeAttribute(typeof(ActionEmailForward))]
    [KnownTypeAttribute(typeof(ActionSendEmail))]
    [KnownTypeAttribute(typeof(ActionAzureFunction))]
    [KnownTypeAttribute(typeof(ActionScriptCS))]
    [KnownTypeAttribute(typeof(ActionRunShellCommand))]
    [KnownTypeAttribute(typeof(ActionPowerShell))]
    [KnownTypeAttribute(typeof(ActionAwsLambda))]
    [DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions", Name="Action")]
    public class Action : Item {
        
        [OptionalFieldAttribute()]
        private int apply_to_output_from_idField;
        
        [OptionalFieldAttribute()]
        private RunCondition run_conditionField;
        
        [DataMemberAttribute()]
        public int apply_to_output_from_id {
            get {
                return this.apply_to_output_from_idField;
            }
            set {
                if ((this.apply_to_output_from_idField.Equals(value) != true)) {
                    this.apply_to_output_from_idField = value;
                    this.RaisePropertyChanged("apply_to_output_from_id");
                }
            }
        }
        
        [DataMemberAttribute()]
        public RunCondition run_condition {
            get {
                return this.run_conditionField;
            }
            set {
                if ((this.run_conditionField.Equals(value) != true)) {
                    this.run_conditionField = value;
                    this.RaisePropertyChanged("run_condition");
                }
            }
        }
    }
}
