using System.Collections.Generic;
using EmailParserBackendApi.Model;

namespace EmailParserBackendApi.Api
{
    /// <summary>
    /// Answer of GetOutputAndEvents: the output messages and the events since the given history ids.
    /// </summary>
    public class TupleOfOutputAndEventsLists
    {
        public List<OutputMessage> output_list = new List<OutputMessage>();
        public List<EventTuple> event_list = new List<EventTuple>();
    }
}
