namespace EmailParserBackendApi.Model.Actions
{
    public enum BifurcatorCondition
    {
        IsEqual,
        IsDifferent,
        IsGreaterThan,
        IsLessThan,
        IsGreaterOrEqualThan,
        IsLessOrEquealThan,
        ContainsCaseSensitive,
        ContainsCaseInsensitive,
        ContainsAnything,
        MatchesRegExp
    }
}
