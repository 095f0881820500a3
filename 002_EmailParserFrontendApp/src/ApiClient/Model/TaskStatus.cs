// Data contract of the backend's EmailParserBackendApi.Model.TaskStatus (enum), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="TaskStatus")]
    public enum TaskStatus : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Running = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Finished = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        Errored = 2,
    }
}
