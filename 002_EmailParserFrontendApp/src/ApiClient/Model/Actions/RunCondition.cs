// Data contract of the backend's EmailParserBackendApi.Model.Actions.RunCondition (enum), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model.Actions {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions", Name="RunCondition")]
    public enum RunCondition : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        NotSet = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AfterFilterPassed = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AfterFilterNotPassed = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AfterAction = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AfterActionConditionMet = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AfterActionConditionNotMet = 5,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        AfterCalledByActionCsOrJs = 6,
    }
}
