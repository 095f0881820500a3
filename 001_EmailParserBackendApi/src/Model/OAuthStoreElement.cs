/*
 * One account's OAuth record: service, email address, access and refresh tokens, and the access
 * token's issue and expiry times.
 */
using System;

namespace EmailParserBackendApi.Model
{
    public class OAuthStoreElement
    {
        public OAuthServiceType service_type;
        public string email_address;
        public string access_token;
        public string refresh_token;
        public DateTime access_token_issue_time;
        public DateTime access_token_expiration_time;
    }
}
