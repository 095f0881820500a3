/*
 * Data-contract pair of a group number and name; only the two marked properties serialize, each
 * wrapping its private field without checks.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace EmailParserBackendApi.Model
{
    [DataContract]
    public class ItemGroup
    {
        private int _number;
        [DataMember]
        public int number { get { return _number; } set { _number = value; } }

        private string _name;
        [DataMember]
        public string name { get { return _name; } set { _name = value; } }
    }
}
