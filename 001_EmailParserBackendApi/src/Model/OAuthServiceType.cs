namespace EmailParserBackendApi.Model
{
    public enum OAuthServiceType
    {
        GMail,
        GoogleSheets,
        MicrosoftGraph
    }
}
