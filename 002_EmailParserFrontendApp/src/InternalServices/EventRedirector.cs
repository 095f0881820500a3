/*
 * Routes each backend event to its registered handlers, which are kept in one static list of (item
 * id, optional event type, handler) tuples. Each subscribe method adds a tuple unless an equal one
 * is already there. UnsubscribeFromEPEvents drops every tuple for a handler. FeedWithEvent walks
 * the list in three passes: handlers for the event's item, then handlers for all items, then
 * handlers for the event's type.
 */
using EmailParserFrontendApp.ApiClient.Model;
using System;
using System.Collections.Generic;
using System.Linq;

namespace EmailParserFrontendApp.InternalServices
{
    public static class EventRedirector
    {
        // int - item_id of EP
        // is nullable: if all = null, if for specific event = not null
        static List<Tuple<int, EventType?, BackendEventReceivedHandler>> list_of_handlers = new List<Tuple<int, EventType?, BackendEventReceivedHandler>>();

        public delegate void BackendEventReceivedHandler(Event e);

        //subscribe
        public static void SubscribeToEventForThisEPItem(BackendEventReceivedHandler event_handler, int item_id)
        {
            // The duplicate check ignores the type slot, so a handler already registered for this
            // item id is not added again.
            var exists = list_of_handlers.Exists(e => e.Item1 == item_id && e.Item3 == event_handler);
            if(!exists)
                list_of_handlers.Add(new Tuple<int, EventType?, BackendEventReceivedHandler>(item_id, null, event_handler));
        }

        public static void SubscribeToEventsForAllItems(BackendEventReceivedHandler event_handler)
        {
            // Item id -1 with no type marks a handler that receives the events of every item.
            var exists = list_of_handlers.Exists(e => e.Item1 == -1 && e.Item2 == null && e.Item3 == event_handler);
            if (!exists)
                list_of_handlers.Add(new Tuple<int, EventType?, BackendEventReceivedHandler>(-1, null, event_handler)); //-1 = dispated for all
        }

        public static void SubscribeToEventsOfType(BackendEventReceivedHandler event_handler, EventType event_type)
        {
            // Type-based entries also use -1 as their item id; a non-null type is what sets them
            // apart from all-items entries.
            var exists = list_of_handlers.Exists(e => e.Item2 == event_type && e.Item3 == event_handler);
            if (!exists)
                list_of_handlers.Add(new Tuple<int, EventType?, BackendEventReceivedHandler>(-1, event_type, event_handler)); //-1 = dispated for all
        }


        public static void UnsubscribeFromEPEvents(BackendEventReceivedHandler event_handler)
        {
            // Removes the handler from every kind of subscription at once.
            list_of_handlers.RemoveAll(e => e.Item3 == event_handler);
        }  

        //feed
        public static void FeedWithEvent(Event new_event)
        {
            //*order matters here - first check for specific handler, and then just for all items, then by event type

            var specific_handlers = list_of_handlers.Where(item   => item.Item1 == new_event.ep_item_id && 
                                                                     item.Item2 == null)
                                                    .Select(e => e.Item3).ToList();

            // Each pass walks a ToList copy, so a handler that subscribes or unsubscribes during
            // its call does not change the collection being walked. Each call is wrapped so that
            // an exception from one handler is swallowed and the rest still run.
            foreach (var handler in specific_handlers)
            {
                try { handler?.Invoke(new_event); } catch { }
            }


            var for_all_handlers = list_of_handlers.Where(item => item.Item1 == -1 && //dispatch for all items
                                                                  item.Item2 == null) //and type
                                                    .Select(e => e.Item3).ToList();

            foreach (var handler in for_all_handlers)
            {
                try { handler?.Invoke(new_event); } catch { }
            }


            // A handler listed in more than one pass is called once per matching entry. For
            // example, a handler subscribed both for item 5 and for all items gets an item-5 event
            // twice.
            var generic_handlers = list_of_handlers.Where( item => item.Item2 == new_event.event_type )
                                                   .Select(e => e.Item3).ToList();
            
            foreach (var handler in generic_handlers)
            {
                try { handler?.Invoke(new_event); } catch { }
            }
        }
    }
}
