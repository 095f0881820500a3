/*
 * Data-contract pair of an item id and a status string; only the two marked properties serialize,
 * each wrapping its private field without checks.
 */
using Newtonsoft.Json;
using System.Runtime.Serialization;

namespace EmailParserBackendApi.Model
{
    [DataContract]
    public class ItemIdStatusPair
    {
        private int _id;
        [DataMember]
        public int id { get { return _id; } set { _id = value; } }

        private string _status;
        [DataMember]
        public string status { get { return _status; } set { _status = value; } }
    }
}
