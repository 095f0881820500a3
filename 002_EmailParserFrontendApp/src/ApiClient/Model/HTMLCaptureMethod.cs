// Data contract of the backend's EmailParserBackendApi.Model.HTMLCaptureMethod (enum), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="HTMLCaptureMethod")]
    public enum HTMLCaptureMethod : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        XPath = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        CssSelector = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        TagFilters = 2,
    }
}
