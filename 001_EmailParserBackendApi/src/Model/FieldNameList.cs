/*
 * Names one item by id and name and lists its field names.
 */
using System.Collections.Generic;

namespace EmailParserBackendApi.Model
{
    public class FieldNameList
    {
        public int item_id;
        public string item_name = "";
        public List<string> field_list = new List<string>();
    }
}
