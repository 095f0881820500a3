// Data contract of the backend's EmailParserBackendApi.Model.OAuthServiceType (enum), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="OAuthServiceType")]
    public enum OAuthServiceType : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GMail = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        GoogleSheets = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MicrosoftGraph = 2,
    }
}
