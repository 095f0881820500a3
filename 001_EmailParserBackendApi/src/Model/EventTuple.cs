/*
 * Pairs an Event with an unsigned 64-bit history id.
 */
namespace EmailParserBackendApi.Model
{
    public class EventTuple
    {
        public ulong history_id;
        public Event ev;
    }
}
