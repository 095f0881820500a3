using EmailParserFrontendApp.ApiClient.Model;
using EmailParserFrontendApp.ApiClient.Model.Fields;
using EmailParserFrontendApp.ApiClient.Model.Filters;
using EmailParserFrontendApp.ApiClient.Model.Parsers;
using EmailParserFrontendApp.ApiClient.Model.Sources;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using Action = EmailParserFrontendApp.ApiClient.Model.Actions.Action;

namespace EmailParserFrontendApp.InternalServices
{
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

        public static event EventHandler ItemGraphUpdated;
        public static event EventHandler<List<(object source, EventArgs args)>> SourcesFiltersParsersFieldsOrActionsListHaveChanged;

        public static void DeleteItemsLocal(List<Item> items) { }
        public static void CloneItemsLocal(List<Item> items, Queue<int> new_ids) { }
        public static void MoveUpOrDownItemsLocal(List<Item> items, bool up) { }
        public static void EnableOrDisableItemsLocal(List<Item> items, bool enable) { }
        public static void DeleteFieldConnection(int destination_field_id) { }
        public static void DeleteItemsConnection(int origin_id, int destination_id) { }
        public static void UpdateFieldsConnection(int destination_field_id, string source_field_name) { }
        public static void UpdateItemsConnections(int previous_start_id, int previous_end_id, int new_start_id, int new_end_id) { }
        public static void ManuallyTriggerItemUpdateInTheBackend(Item item) { }
        public static string GetItemName(Item item) { return item == null ? "" : item.name; }
    }
}
