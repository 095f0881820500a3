/*
 * Identifies an email by its source id and its uid.
 */
using Newtonsoft.Json;

namespace EmailParserBackendApi.Model
{
    public class SourceIdEmailUidPair
    {
        public int source_id;
        public string email_uid;
    }
}
