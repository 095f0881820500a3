/*
 * Pairs a message's content with its unsigned history id.
 */
namespace EmailParserBackendApi.Model
{
    public class OutputMessage
    {
        public ulong history_id;
        public string content;
    }
}
