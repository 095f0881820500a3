using EmailParserFrontendApp.ApiClient;
using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Fields;
using EmailParserFrontendApp.ApiClient.Model.Filters;
using EmailParserFrontendApp.ApiClient.Model.Parsers;
using EmailParserFrontendApp.ApiClient.Model.Sources;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Threading;
using Action = EmailParserFrontendApp.ApiClient.Model.Actions.Action;

namespace EmailParserFrontendApp.InternalServices
{
    /// <summary>
    /// The frontend's copy of the backend's lists. Filled by LoadFromBackend, kept current from the
    /// backend's events, and every local change (list add/remove/replace/move, item property
    /// change, group list change) is pushed back to the backend. Used on the UI thread only.
    /// </summary>
    public static class ItemsStore
    {
        public static ObservableCollection<Source> sources = new ObservableCollection<Source>();
        public static ObservableCollection<Filter> filters = new ObservableCollection<Filter>();
        public static ObservableCollection<Parser> parsers = new ObservableCollection<Parser>();
        public static ObservableCollection<Field> fields = new ObservableCollection<Field>();
        public static ObservableCollection<Action> actions = new ObservableCollection<Action>();
        public static ObservableCollection<ItemGroup> groups = new ObservableCollection<ItemGroup>();
        public static Dictionary<int, Item> dict_item_by_id = new Dictionary<int, Item>();
        public static IEnumerable<LinkBetweenItems> graph_of_items = new List<LinkBetweenItems>();

        /// <summary>
        /// Raised after graph_of_items was rebuilt.
        /// </summary>
        public static event EventHandler ItemGraphUpdated;
        /// <summary>
        /// Raised once per batch (200 ms) with every list change (sender: the collection, args:
        /// NotifyCollectionChangedEventArgs) and item property change (sender: the item, args:
        /// PropertyChangedEventArgs) of the batch, local or from the backend.
        /// </summary>
        public static event EventHandler<List<(object source, EventArgs args)>> SourcesFiltersParsersFieldsOrActionsListHaveChanged;

        /// <summary>
        /// True while the store mirrors the backend: changes made then are not pushed back.
        /// </summary>
        private static bool applying_backend_state = false;
        private static List<(object source, EventArgs args)> accumulated_changes = new List<(object source, EventArgs args)>();
        private static List<Item> items_waiting_for_update = new List<Item>();
        /// <summary>
        /// Per item id, how many item_updated events our own UpdateItems calls still have to bring
        /// back; those are not fetched again.
        /// </summary>
        private static Dictionary<int, int> own_updates_expected = new Dictionary<int, int>();
        private static bool lists_resync_needed = false;
        private static bool full_reload_needed = false;
        private static bool groups_resync_needed = false;
        private static DispatcherTimer dispatcher_timer_batch;

        static ItemsStore()
        {
            dispatcher_timer_batch = new DispatcherTimer(DispatcherPriority.Background, Application.Current.Dispatcher);
            dispatcher_timer_batch.Interval = TimeSpan.FromMilliseconds(200);
            dispatcher_timer_batch.Tick += Dispatcher_timer_batch_Tick;

            sources.CollectionChanged += (s, e) => List_CollectionChanged(ListType.sources, sources, e);
            filters.CollectionChanged += (s, e) => List_CollectionChanged(ListType.filters, filters, e);
            parsers.CollectionChanged += (s, e) => List_CollectionChanged(ListType.parsers, parsers, e);
            fields.CollectionChanged += (s, e) => List_CollectionChanged(ListType.fields, fields, e);
            actions.CollectionChanged += (s, e) => List_CollectionChanged(ListType.actions, actions, e);
            groups.CollectionChanged += Groups_CollectionChanged;

            // Events come on the polling thread; they are handled on the UI thread.
            EventRedirector.SubscribeToEventsForAllItems(ev =>
                Application.Current.Dispatcher.InvokeAsync(() => HandleBackendEvent(ev)));
        }

        #region Loading from and following the backend

        /// <summary>
        /// Replaces every list with the backend's (on each (re)connection and after lists_reset).
        /// </summary>
        public static void LoadFromBackend()
        {
            FlushPendingUpdates();
            applying_backend_state = true;
            try
            {
                // all lists are read before any is replaced, so a failed read changes nothing
                var new_sources = Proxy.client.GetList(ListType.sources).OfType<Source>().ToList();
                var new_filters = Proxy.client.GetList(ListType.filters).OfType<Filter>().ToList();
                var new_parsers = Proxy.client.GetList(ListType.parsers).OfType<Parser>().ToList();
                var new_fields = Proxy.client.GetList(ListType.fields).OfType<Field>().ToList();
                var new_actions = Proxy.client.GetList(ListType.actions).OfType<Action>().ToList();
                var new_groups = Proxy.client.GetGroupsList().ToList();
                ReplaceList(sources, new_sources);
                ReplaceList(filters, new_filters);
                ReplaceList(parsers, new_parsers);
                ReplaceList(fields, new_fields);
                ReplaceList(actions, new_actions);
                ReplaceList(groups, new_groups);
                own_updates_expected.Clear();
                full_reload_needed = lists_resync_needed = groups_resync_needed = false;
            }
            catch (Exception ex)
            {
                DebugModeHelper.ShowDebugMessage("ItemsStore: could not load the lists: " + ex.Message);
            }
            finally
            {
                applying_backend_state = false;
            }
            OnStoreChanged();
        }

        private static void ReplaceList<T>(ObservableCollection<T> list, IEnumerable<T> new_items)
        {
            var items = new_items.ToList();
            // Clear reports no old items, so their handlers are removed here
            foreach (var old in list)
            {
                if (old is Item old_item) old_item.PropertyChanged -= Item_PropertyChanged;
                if (old is ItemGroup old_group) old_group.PropertyChanged -= Group_PropertyChanged;
            }
            list.Clear();
            foreach (var item in items)
            {
                list.Add(item);
            }
        }

        private static void HandleBackendEvent(Event ev)
        {
            try
            {
                switch (ev.event_type)
                {
                    case EventType.item_updated:
                        int expected;
                        if (own_updates_expected.TryGetValue(ev.ep_item_id, out expected) && expected > 0)
                        {
                            own_updates_expected[ev.ep_item_id] = expected - 1;
                            return;
                        }
                        // a local edit of the same item not sent yet wins
                        if (items_waiting_for_update.Any(i => i.id == ev.ep_item_id))
                        {
                            return;
                        }
                        ReplaceItemFromBackend(Proxy.client.GetItem(ev.ep_item_id));
                        break;

                    case EventType.item_added:
                    case EventType.item_removed:
                    case EventType.item_moved:
                        lists_resync_needed = true;
                        dispatcher_timer_batch.Start();
                        break;

                    case EventType.lists_reset:
                        full_reload_needed = true;
                        dispatcher_timer_batch.Start();
                        break;

                    case EventType.panel_list_changed:
                        groups_resync_needed = true;
                        dispatcher_timer_batch.Start();
                        break;
                }
            }
            catch (Exception ex)
            {
                DebugModeHelper.ShowDebugMessage("ItemsStore: backend event " + ev.event_type + " not applied: " + ex.Message);
            }
        }

        private static void ReplaceItemFromBackend(Item item)
        {
            if (item == null)
            {
                return;
            }
            applying_backend_state = true;
            try
            {
                var list = GetListOf(item);
                for (int i = 0; i < list.Count; i++)
                {
                    if ((list[i] as Item).id == item.id)
                    {
                        list[i] = item;
                        break;
                    }
                }
            }
            finally
            {
                applying_backend_state = false;
            }
        }

        /// <summary>
        /// Brings the order and membership of the lists in line with the backend, keeping the
        /// local objects of items that are on both sides. Our own adds, deletes and moves find
        /// nothing to change.
        /// </summary>
        private static void ResyncLists()
        {
            applying_backend_state = true;
            try
            {
                ResyncList(sources, Proxy.client.GetList(ListType.sources).OfType<Source>().ToList());
                ResyncList(filters, Proxy.client.GetList(ListType.filters).OfType<Filter>().ToList());
                ResyncList(parsers, Proxy.client.GetList(ListType.parsers).OfType<Parser>().ToList());
                ResyncList(fields, Proxy.client.GetList(ListType.fields).OfType<Field>().ToList());
                ResyncList(actions, Proxy.client.GetList(ListType.actions).OfType<Action>().ToList());
            }
            finally
            {
                applying_backend_state = false;
            }
        }

        private static void ResyncList<T>(ObservableCollection<T> list, List<T> remote) where T : Item
        {
            if (list.Select(i => i.id).SequenceEqual(remote.Select(i => i.id)))
            {
                return;
            }
            var local_by_id = list.ToDictionary(i => i.id);
            ReplaceList(list, remote.Select(r => local_by_id.ContainsKey(r.id) ? local_by_id[r.id] : r));
        }

        private static void ResyncGroups()
        {
            var remote = Proxy.client.GetGroupsList().ToList();
            if (groups.Select(g => g.number + ":" + g.name).SequenceEqual(remote.Select(g => g.number + ":" + g.name)))
            {
                return;
            }
            applying_backend_state = true;
            try
            {
                ReplaceList(groups, remote);
            }
            finally
            {
                applying_backend_state = false;
            }
        }

        #endregion

        #region Pushing local changes to the backend

        private static void List_CollectionChanged(ListType list_type, IList list, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (Item item in e.OldItems)
                {
                    item.PropertyChanged -= Item_PropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (Item item in e.NewItems)
                {
                    item.PropertyChanged -= Item_PropertyChanged;
                    item.PropertyChanged += Item_PropertyChanged;
                }
            }
            RebuildDictionary();
            accumulated_changes.Add((list, e));
            dispatcher_timer_batch.Start();

            if (applying_backend_state)
            {
                return;
            }

            try
            {
                switch (e.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        var position = e.NewStartingIndex + e.NewItems.Count >= list.Count ? -1 : e.NewStartingIndex;
                        Proxy.client.AddItems(list_type, new ObservableCollection<Item>(e.NewItems.Cast<Item>()), position);
                        break;

                    case NotifyCollectionChangedAction.Remove:
                        Proxy.client.DeleteItems(new ObservableCollection<int>(e.OldItems.Cast<Item>().Select(i => i.id)));
                        break;

                    case NotifyCollectionChangedAction.Replace:
                        PushUpdates(e.NewItems.Cast<Item>().ToList());
                        break;

                    case NotifyCollectionChangedAction.Move:
                        PushMove(list_type, list.Count, e.OldStartingIndex, e.NewStartingIndex);
                        break;

                    case NotifyCollectionChangedAction.Reset:
                        // a local Clear: the backend's list is emptied too
                        Proxy.client.SetList(list_type, new ObservableCollection<Item>());
                        break;
                }
            }
            catch (Exception ex)
            {
                DebugModeHelper.ShowDebugMessage("ItemsStore: could not send the change of " + list_type + " to the backend: " + ex.Message);
                lists_resync_needed = true;
            }
        }

        /// <summary>
        /// A Move(old, new) of an ObservableCollection: a swap of neighbours, else the backend's
        /// MoveItems2 (put in front of the item that follows the new place) or, when moving to the
        /// end, adjacent swaps.
        /// </summary>
        private static void PushMove(ListType list_type, int count, int old_index, int new_index)
        {
            if (Math.Abs(new_index - old_index) == 1)
            {
                Proxy.client.SwapItems(list_type, new ObservableCollection<SwapPair> { new SwapPair() { index_a = old_index, index_b = new_index } });
            }
            else if (new_index < old_index)
            {
                Proxy.client.MoveItems2(list_type, new ObservableCollection<int> { old_index }, new_index);
            }
            else if (new_index + 1 < count)
            {
                Proxy.client.MoveItems2(list_type, new ObservableCollection<int> { old_index }, new_index + 1);
            }
            else
            {
                var swaps = new ObservableCollection<SwapPair>();
                for (int i = old_index; i < new_index; i++)
                {
                    swaps.Add(new SwapPair() { index_a = i, index_b = i + 1 });
                }
                Proxy.client.SwapItems(list_type, swaps);
            }
        }

        private static void Groups_CollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.OldItems != null)
            {
                foreach (ItemGroup group in e.OldItems)
                {
                    group.PropertyChanged -= Group_PropertyChanged;
                }
            }
            if (e.NewItems != null)
            {
                foreach (ItemGroup group in e.NewItems)
                {
                    group.PropertyChanged -= Group_PropertyChanged;
                    group.PropertyChanged += Group_PropertyChanged;
                }
            }
            accumulated_changes.Add((groups, e));
            dispatcher_timer_batch.Start();
            if (!applying_backend_state)
            {
                PushGroups();
            }
        }

        private static void Group_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // a renamed group
            if (!applying_backend_state)
            {
                PushGroups();
            }
        }

        private static void PushGroups()
        {
            try
            {
                Proxy.client.SetGroupList(new ObservableCollection<ItemGroup>(groups));
            }
            catch (Exception ex)
            {
                DebugModeHelper.ShowDebugMessage("ItemsStore: could not send the groups to the backend: " + ex.Message);
                groups_resync_needed = true;
            }
        }

        private static void Item_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            accumulated_changes.Add((sender, e));
            if (!applying_backend_state && !items_waiting_for_update.Contains(sender as Item))
            {
                items_waiting_for_update.Add(sender as Item);
            }
            dispatcher_timer_batch.Start();
        }

        private static void PushUpdates(List<Item> items)
        {
            foreach (var item in items)
            {
                int expected;
                own_updates_expected.TryGetValue(item.id, out expected);
                own_updates_expected[item.id] = expected + 1;
            }
            try
            {
                Proxy.client.UpdateItems(new ObservableCollection<Item>(items));
            }
            catch
            {
                // no event comes back for a failed update
                foreach (var item in items)
                {
                    own_updates_expected[item.id]--;
                }
                throw;
            }
        }

        private static void FlushPendingUpdates()
        {
            // only items still in the store are sent
            var items = items_waiting_for_update.Where(i => dict_item_by_id.ContainsKey(i.id) && dict_item_by_id[i.id] == i).ToList();
            items_waiting_for_update.Clear();
            if (items.Count == 0)
            {
                return;
            }
            try
            {
                PushUpdates(items);
            }
            catch (Exception ex)
            {
                DebugModeHelper.ShowDebugMessage("ItemsStore: could not send item changes to the backend: " + ex.Message);
            }
        }

        /// <summary>
        /// For changes the item does not notify (its inner collections): sends it now.
        /// </summary>
        public static void ManuallyTriggerItemUpdateInTheBackend(Item item)
        {
            if (item == null)
            {
                return;
            }
            if (!items_waiting_for_update.Contains(item))
            {
                items_waiting_for_update.Add(item);
            }
            accumulated_changes.Add((item, new PropertyChangedEventArgs(null)));
            FlushPendingUpdates();
            dispatcher_timer_batch.Start();
        }

        private static void Dispatcher_timer_batch_Tick(object sender, EventArgs e)
        {
            dispatcher_timer_batch.Stop();
            FlushPendingUpdates();
            try
            {
                if (full_reload_needed)
                {
                    LoadFromBackend();
                    return;
                }
                if (lists_resync_needed)
                {
                    lists_resync_needed = false;
                    ResyncLists();
                }
                if (groups_resync_needed)
                {
                    groups_resync_needed = false;
                    ResyncGroups();
                }
            }
            catch (Exception ex)
            {
                DebugModeHelper.ShowDebugMessage("ItemsStore: could not read the lists from the backend: " + ex.Message);
            }
            OnStoreChanged();
        }

        private static void OnStoreChanged()
        {
            RebuildDictionary();
            RebuildGraph();
            var changes = accumulated_changes;
            accumulated_changes = new List<(object source, EventArgs args)>();
            if (changes.Count > 0)
            {
                SourcesFiltersParsersFieldsOrActionsListHaveChanged?.Invoke(null, changes);
            }
            ItemGraphUpdated?.Invoke(null, EventArgs.Empty);
        }

        #endregion

        #region Local operations (left panel, arrows panel)

        public static void DeleteItemsLocal(List<Item> items)
        {
            foreach (var item in items.ToList())
            {
                // a parser's fields and a source's filters go with it
                foreach (var field in fields.Where(f => item is Parser && f.belongs_to_the_parser_id == item.id).ToList())
                {
                    fields.Remove(field);
                }
                foreach (var filter in filters.Where(f => item is Source && f.filters_email_from_the_email_source_id == item.id).ToList())
                {
                    filters.Remove(filter);
                }
                GetListOf(item).Remove(item);
                if (CollapsedFiltersAndFieldsLists.IsCollapsedItem(item.id))
                {
                    CollapsedFiltersAndFieldsLists.SetCollapsedItem(item.id, false);
                }
            }
        }

        /// <summary>
        /// Each clone goes right below its original. new_ids holds one id per item (in order), then
        /// one per field of each cloned parser (parsers in order, fields in store order).
        /// </summary>
        public static void CloneItemsLocal(List<Item> items, Queue<int> new_ids)
        {
            var fields_of_parsers = items.OfType<Parser>().Select(p => fields.Where(f => f.belongs_to_the_parser_id == p.id).ToList()).ToList();
            var new_parser_ids = new List<int>();

            foreach (var item in items)
            {
                var clone = ObjectCloner.CloneItem(item);
                clone.id = new_ids.Dequeue();
                clone.name = GetItemName(item) + " (copy)";
                var list = GetListOf(item);
                list.Insert(list.IndexOf(item) + 1, clone);
                if (item is Parser)
                {
                    new_parser_ids.Add(clone.id);
                }
                // a clone's filters or fields list starts as collapsed as its original's
                if (CollapsedFiltersAndFieldsLists.IsCollapsedItem(item.id))
                {
                    CollapsedFiltersAndFieldsLists.SetCollapsedItem(clone.id, true);
                }
            }

            for (int p = 0; p < fields_of_parsers.Count; p++)
            {
                foreach (var field in fields_of_parsers[p])
                {
                    var clone = ObjectCloner.CloneItem(field) as Field;
                    clone.id = new_ids.Dequeue();
                    clone.belongs_to_the_parser_id = new_parser_ids[p];
                    fields.Add(clone);
                }
            }
        }

        /// <summary>
        /// Moves each item past its neighbour in the same list view (same type, group and parent).
        /// </summary>
        public static void MoveUpOrDownItemsLocal(List<Item> items, bool up)
        {
            var ordered = items.OrderBy(i => GetListOf(i).IndexOf(i)).ToList();
            if (!up)
            {
                ordered.Reverse();
            }
            var blocked = new List<Item>();
            foreach (var item in ordered)
            {
                var list = GetListOf(item);
                var siblings = list.Cast<Item>().Where(i => AreSiblings(i, item)).ToList();
                var position = siblings.IndexOf(item);
                var neighbour_position = up ? position - 1 : position + 1;
                if (neighbour_position < 0 || neighbour_position >= siblings.Count || blocked.Contains(siblings[neighbour_position]))
                {
                    blocked.Add(item);
                    continue;
                }
                var move = list.GetType().GetMethod("Move");
                move.Invoke(list, new object[] { list.IndexOf(item), list.IndexOf(siblings[neighbour_position]) });
            }
        }

        private static bool AreSiblings(Item a, Item b)
        {
            if (a.group_number != b.group_number || GetListOf(a) != GetListOf(b))
            {
                return false;
            }
            if (a is Filter fa && b is Filter fb)
            {
                return fa.filters_email_from_the_email_source_id == fb.filters_email_from_the_email_source_id;
            }
            if (a is Field da && b is Field db)
            {
                return da.belongs_to_the_parser_id == db.belongs_to_the_parser_id;
            }
            return true;
        }

        public static void EnableOrDisableItemsLocal(List<Item> items, bool enable)
        {
            foreach (var item in items)
            {
                item.enabled = enable;
            }
        }

        public static void DeleteFieldConnection(int destination_field_id)
        {
            if (dict_item_by_id.TryGetValue(destination_field_id, out Item item) && item is Field field)
            {
                field.get_field_from = "";
            }
        }

        public static void DeleteItemsConnection(int origin_id, int destination_id)
        {
            if (!dict_item_by_id.TryGetValue(destination_id, out Item destination))
            {
                return;
            }
            if (destination is Filter filter && filter.ids_of_additional_filters != null && filter.ids_of_additional_filters.Contains(origin_id))
            {
                filter.ids_of_additional_filters.Remove(origin_id);
                ManuallyTriggerItemUpdateInTheBackend(filter);
            }
            else
            {
                ConnectInput(destination, null);
            }
        }

        public static void UpdateFieldsConnection(int destination_field_id, string source_field_name)
        {
            if (dict_item_by_id.TryGetValue(destination_field_id, out Item item) && item is Field field)
            {
                field.get_field_from = source_field_name;
            }
        }

        /// <summary>
        /// Moves the link previous_start -> previous_end to new_start -> new_end. An unused link
        /// point has the same item at both ends of its previous link.
        /// </summary>
        public static void UpdateItemsConnections(int previous_start_id, int previous_end_id, int new_start_id, int new_end_id)
        {
            if (!dict_item_by_id.ContainsKey(new_start_id) || !dict_item_by_id.ContainsKey(new_end_id))
            {
                return;
            }
            if (previous_start_id != previous_end_id && previous_end_id != new_end_id && dict_item_by_id.ContainsKey(previous_end_id))
            {
                ConnectInput(dict_item_by_id[previous_end_id], null);
            }
            ConnectInput(dict_item_by_id[new_end_id], dict_item_by_id[new_start_id]);
        }

        /// <summary>
        /// Sets (or with null clears) where an item takes its input from.
        /// </summary>
        private static void ConnectInput(Item destination, Item origin)
        {
            var origin_id = origin == null ? 0 : origin.id;
            if (destination is Parser parser)
            {
                parser.applied_to_emails_from_emailsource_or_filter_id = origin_id;
            }
            else if (destination is Action action)
            {
                action.apply_to_output_from_id = origin_id;
            }
            else if (destination is Field field)
            {
                field.get_field_from = origin == null ? "" : origin.name;
            }
        }

        public static string GetItemName(Item item)
        {
            if (item == null)
            {
                return "";
            }
            return string.IsNullOrEmpty(item.name) ? "(unnamed " + item.GetType().Name + ")" : item.name;
        }

        #endregion

        #region Dictionary and link graph

        private static IList GetListOf(Item item)
        {
            if (item is Source) return sources;
            if (item is Filter) return filters;
            if (item is Parser) return parsers;
            if (item is Field) return fields;
            return actions;
        }

        private static void RebuildDictionary()
        {
            var dict = new Dictionary<int, Item>();
            foreach (var item in sources.Cast<Item>().Concat(filters).Concat(parsers).Concat(fields).Concat(actions))
            {
                dict[item.id] = item;
            }
            dict_item_by_id = dict;
        }

        private static void RebuildGraph()
        {
            var graph = new List<LinkBetweenItems>();
            Func<Item, Item, LinkType, LinkBetweenItems> link = (origin, destination, type) => new LinkBetweenItems()
            {
                link_type = type,
                origin_id = origin == null ? -1 : origin.id,
                origin_item_group = origin == null ? destination.group_number : origin.group_number,
                destination_id = destination == null ? -1 : destination.id,
                destination_item_group = destination == null ? origin.group_number : destination.group_number
            };

            // parsers and actions take their input from one item (negative: the filter's "not passed" branch)
            var inputs = parsers.Select(p => new { item = (Item)p, from = Math.Abs(p.applied_to_emails_from_emailsource_or_filter_id) })
                .Concat(actions.Select(a => new { item = (Item)a, from = Math.Abs(a.apply_to_output_from_id) }));
            foreach (var input in inputs)
            {
                Item origin;
                if (input.from != 0 && dict_item_by_id.TryGetValue(input.from, out origin))
                {
                    graph.Add(link(origin, input.item, LinkType.BetweenItems));
                }
                else
                {
                    graph.Add(link(null, input.item, LinkType.UnusedLinkPointIncomingArrow));
                }
            }

            foreach (var filter in filters.Where(f => f.ids_of_additional_filters != null))
            {
                foreach (var id in filter.ids_of_additional_filters.Where(i => dict_item_by_id.ContainsKey(i)))
                {
                    graph.Add(link(dict_item_by_id[id], filter, LinkType.BetweenFilters));
                }
            }

            foreach (var field in fields)
            {
                var from_field = fields.FirstOrDefault(f => f != field && f.belongs_to_the_parser_id == field.belongs_to_the_parser_id &&
                    !string.IsNullOrEmpty(f.name) && f.name == field.get_field_from);
                if (from_field != null)
                {
                    graph.Add(link(from_field, field, LinkType.BetweenNormalFields));
                }
                else if (!string.IsNullOrEmpty(field.get_field_from))
                {
                    var default_link = link(null, field, LinkType.BetweenDefaultFieldAndNormalField);
                    default_link.origin_default_field = new DefaultField() { belongs_to_parser_id = field.belongs_to_the_parser_id, name = field.get_field_from };
                    graph.Add(default_link);
                }
                else
                {
                    graph.Add(link(null, field, LinkType.UnusedLinkPointIncomingArrow));
                }
            }

            // items whose output nothing takes
            var used = new HashSet<int>(graph.Where(l => l.link_type == LinkType.BetweenItems).Select(l => l.origin_id));
            foreach (var item in sources.Cast<Item>().Concat(filters).Concat(parsers).Concat(actions).Where(i => !used.Contains(i.id)))
            {
                graph.Add(link(item, null, LinkType.UnusedLinkPointOutgoingArrow));
            }

            graph_of_items = graph;
        }

        #endregion
    }
}
