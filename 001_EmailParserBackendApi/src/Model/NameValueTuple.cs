/*
 * A mutable pair of name and value strings; the parameterless constructor leaves both null, the
 * other sets both, and each property wraps a private field.
 */
using Newtonsoft.Json;

namespace EmailParserBackendApi.Model
{
    public class NameValueTuple
    {
        public NameValueTuple() { }

        public NameValueTuple(string name, string value)
        {
            this.name = name;
            this.value = value;
        }

        private string _name;
        public string name { get { return _name; } set { _name = value; } }

        private string _value;
        public string value { get { return _value; } set { _value = value; } }
    }
}
