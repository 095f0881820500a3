using EmailParserFrontendApp.ApiClient.Model.Fields;
using EmailParserFrontendApp.ApiClient.Model.Parsers;
using EmailParserFrontendApp.InternalServices;
using EmailParserFrontendApp.Tabs.Parsers.ParserOverviewGraph;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace EmailParserFrontendApp.Tabs.Parsers.ParserOverviewDialog
{
    /// <summary>
    /// Draws a parser's fields as a graph: one Node per field and per email part the fields read
    /// (column 0), each field one column right of what it reads (get_field_from), one row per node,
    /// and a Link from every source to its field. Clicking a field opens its editor.
    /// </summary>
    public partial class DialogParserOverview : Window
    {
        private const double column_width = 220;
        private const double row_height = 20;

        public DialogParserOverview(Parser parser)
        {
            InitializeComponent();
            Title = Title + ItemsStore.GetItemName(parser);
            BuildGraph(parser);
        }

        private void BuildGraph(Parser parser)
        {
            var fields = ItemsStore.fields.Where(f => f.belongs_to_the_parser_id == parser.id).ToList();
            var field_by_name = new Dictionary<string, Field>();
            foreach (var field in fields)
            {
                if (!string.IsNullOrEmpty(field.name) && !field_by_name.ContainsKey(field.name)) { field_by_name.Add(field.name, field); }
            }

            // Email parts read by any field, e.g. "text -> {Email Body}", one node each.
            var default_nodes = new Dictionary<string, Node>();
            foreach (var field in fields)
            {
                string source_name = field.get_field_from ?? "";
                if (source_name.Length > 0 && !field_by_name.ContainsKey(source_name) && !default_nodes.ContainsKey(source_name))
                {
                    default_nodes.Add(source_name, new Node(DisplayedName(source_name)) { column = 0 });
                }
            }

            var field_nodes = fields.ToDictionary(f => f, f => new Node(f));
            foreach (var pair in field_nodes)
            {
                pair.Value.column = ColumnOf(pair.Key, field_by_name, 0, fields.Count);
            }

            // Rows follow the columns, so a field's row is below everything it can read from.
            var nodes = default_nodes.Values.Concat(field_nodes.Values.OrderBy(n => n.column)).ToList();
            for (int row = 0; row < nodes.Count; row++)
            {
                var node = nodes[row];
                node.row = row;
                node.FieldName = node.GetNodeName();
                node.TooltipText = node.node_type == NodeType.NormalField
                    ? "Field '" + node.FieldName + "', reads " + node.field.get_field_from + ". Click to edit it."
                    : "Part of the email: " + node.FieldName;
                node.field_link_clicked += Node_field_link_clicked;
                node.CalculatePoints();
            }

            // Links entering the same column get their own lanes, so their vertical runs don't overlap.
            var lanes_used_per_column = new Dictionary<int, int>();
            var links = new List<Link>();
            foreach (var pair in field_nodes)
            {
                string source_name = pair.Key.get_field_from ?? "";
                Node origin;
                if (field_by_name.ContainsKey(source_name)) { origin = field_nodes[field_by_name[source_name]]; }
                else if (!default_nodes.TryGetValue(source_name, out origin)) { continue; }

                int column = pair.Value.column;
                lanes_used_per_column.TryGetValue(column, out int lane);
                lanes_used_per_column[column] = lane + 1;

                var link = new Link() { origin = origin, destination = pair.Value, lane = lane };
                link.CalculatePoints();
                links.Add(link);
            }

            // Links first, so the nodes are drawn over them.
            foreach (var link in links) { this.canvas_graph.Children.Add(link); }
            foreach (var node in nodes) { this.canvas_graph.Children.Add(node); }

            int number_of_columns = nodes.Count == 0 ? 1 : nodes.Max(n => n.column) + 1;
            this.canvas_graph.Width = number_of_columns * column_width + 200;
            this.canvas_graph.Height = nodes.Count * row_height + 40;
        }

        /// <summary>
        /// 0 for an email part, else one more than the column of the field it reads; a cycle of
        /// fields reading each other stops at the number of fields.
        /// </summary>
        private static int ColumnOf(Field field, Dictionary<string, Field> field_by_name, int depth, int max_depth)
        {
            Field source;
            if (depth >= max_depth || !field_by_name.TryGetValue(field.get_field_from ?? "", out source))
            {
                return 1;
            }
            return 1 + ColumnOf(source, field_by_name, depth + 1, max_depth);
        }

        /// <summary>
        /// "text -> {Email Body}" is shown as "Email Body".
        /// </summary>
        private static string DisplayedName(string get_field_from)
        {
            const string prefix = "text -> {";
            if (get_field_from.StartsWith(prefix) && get_field_from.EndsWith("}"))
            {
                return get_field_from.Substring(prefix.Length, get_field_from.Length - prefix.Length - 1);
            }
            return get_field_from;
        }

        private void Node_field_link_clicked(Field clicked_field)
        {
            var main_window = Owner as MainWindow;
            if (clicked_field != null && main_window != null)
            {
                main_window.tab_manager.ShowTabEditItem(clicked_field);
                main_window.Activate();
            }
        }
    }
}
