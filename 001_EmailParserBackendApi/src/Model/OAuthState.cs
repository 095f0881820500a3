namespace EmailParserBackendApi.Model
{
    public enum OAuthState
    {
        not_authorized,
        authorized,
        no_refresh_token,
        waiting_from_authorization_in_browser
    }
}
