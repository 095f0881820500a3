namespace EmailParserBackendApi.Model.Actions
{
    public enum RunCondition
    {
        NotSet,
        AfterFilterPassed,
        AfterFilterNotPassed,
        AfterAction,
        AfterActionConditionMet,
        AfterActionConditionNotMet,
        AfterCalledByActionCsOrJs
    }
}
