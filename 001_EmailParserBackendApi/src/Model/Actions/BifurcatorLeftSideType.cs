namespace EmailParserBackendApi.Model.Actions
{
    public enum BifurcatorLeftSideType
    {
        FieldExpression,
        FullEmailOutput,
        LastActionOutput
    }
}
