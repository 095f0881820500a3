/*
 * One event record: type, list type, item id, moved item's new index, extra text.
 */
using Newtonsoft.Json;
using System.Xml.Serialization;

namespace EmailParserBackendApi.Model
{
    public class Event
    {
        public EventType event_type;
        public ListType list_type;
        public int ep_item_id;
        public int item_moved_new_index;
        public string event_extra_info;
    }
}
