namespace EmailParserBackendApi.Model
{
    public enum ListType
    {
        none,
        sources,
        filters,
        parsers,
        fields,
        actions
    }
}
