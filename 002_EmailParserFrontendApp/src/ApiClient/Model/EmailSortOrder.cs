// Data contract of the backend's EmailParserBackendApi.Model.EmailSortOrder (enum), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="EmailSortOrder")]
    public enum EmailSortOrder : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        none = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        by_date_ascending = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        by_date_descending = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        by_sender_address_ascending = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        by_sender_address_descending = 4,
    }
}
