// Data contract of the backend's EmailParserBackendApi.Model.Actions.BifurcatorLeftSideType (enum), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model.Actions {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions", Name="BifurcatorLeftSideType")]
    public enum BifurcatorLeftSideType : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        FieldExpression = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        FullEmailOutput = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        LastActionOutput = 2,
    }
}
