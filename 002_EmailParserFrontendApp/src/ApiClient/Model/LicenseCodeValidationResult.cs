// Data contract of the backend's EmailParserBackendApi.Model.LicenseCodeValidationResult (enum), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="LicenseCodeValidationResult")]
    public enum LicenseCodeValidationResult : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        valid = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        valid_but_expired = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        invalid = 2,
    }
}
