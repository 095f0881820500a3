// Data contract of the backend's EmailParserBackendApi.Model.LicenseStatus (enum), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="LicenseStatus")]
    public enum LicenseStatus : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        evaluation = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        evaluation_expired = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        licensed = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        license_expired = 3,
    }
}
