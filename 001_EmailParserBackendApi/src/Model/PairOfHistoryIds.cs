/*
 * Holds two history ids: one for output, one for events.
 */
namespace EmailParserBackendApi.Model
{
    public class PairOfHistoryIds
    {
        public ulong output_history_id;
        public ulong events_history_id;
    }
}
