// Data contract of the backend's EmailParserBackendApi.Model.Actions.BifurcatorCondition (enum), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model.Actions {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model.Actions", Name="BifurcatorCondition")]
    public enum BifurcatorCondition : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        IsEqual = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        IsDifferent = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        IsGreaterThan = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        IsLessThan = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        IsGreaterOrEqualThan = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        IsLessOrEquealThan = 5,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ContainsCaseSensitive = 6,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ContainsCaseInsensitive = 7,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        ContainsAnything = 8,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        MatchesRegExp = 9,
    }
}
