// Data contract of the backend's EmailParserBackendApi.Model.OAuthState (enum), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="OAuthState")]
    public enum OAuthState : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        not_authorized = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        authorized = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        no_refresh_token = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        waiting_from_authorization_in_browser = 3,
    }
}
