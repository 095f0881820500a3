// Data contract of the backend's EmailParserBackendApi.Model.ListType (enum), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="ListType")]
    public enum ListType : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        none = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        sources = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        filters = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        parsers = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        fields = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        actions = 5,
    }
}
