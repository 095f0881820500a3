/*
 * Stores email field values as a map from field name to a list of strings, with every public
 * method taking a lock on one private object so calls from several threads do not interleave.
 * Values come in from a NameValueCollection, another FieldValueList or the Set/Add methods, and go
 * out as single strings, lists, JSON, a NameValueCollection or a byte-size estimate. GetValue and
 * GetValues match names case-insensitively, while most other lookups use the dictionary's exact,
 * case-sensitive key. The lock object is rebuilt after deserialization, because the constructors
 * do not run then.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Xml.Serialization;
using Newtonsoft.Json;

namespace EmailParserBackendApi.Model
{
    [DataContract]
    [Serializable]
    public class FieldValueList
    {
        /// <summary>
        /// Default subject of a forwarded email.
        /// </summary>
        public const string EMAIL_SUBJECT_PLACEHOLDER = "Fwd: [[#subject]]";

        /// <summary>
        /// DataMember on a private field makes the DataContract serializer write and read the
        /// dictionary directly, under the name internal_dict.
        /// </summary>
        [DataMember]
        Dictionary<string, List<string>> internal_dict;

        /// <summary>
        /// Excluded from serialization, so after DataContract deserialization the constructors do
        /// not run and this is recreated in OnDeserializedRestoreMutex.
        /// </summary>
        [XmlIgnore]
        [IgnoreDataMember]
        object internal_dict_mutex;

        /// <summary>
        /// Must run before any method is called on a deserialized instance, since lock on a null
        /// object throws ArgumentNullException.
        /// </summary>
        [OnDeserialized]
        private void OnDeserializedRestoreMutex(StreamingContext context)
        {
            internal_dict_mutex = new object();
        }

        public FieldValueList()
        {
            internal_dict = new Dictionary<string, List<string>>();
            internal_dict_mutex = new object();
        }


        public FieldValueList(NameValueCollection original_field_value_list)
        {
            internal_dict = new Dictionary<string, List<string>>();
            internal_dict_mutex = new object();

            // Each name gets a fresh list built by ToList, so later changes to the collection do
            // not reach this object.
            foreach (string field_name in original_field_value_list)
                SetValues(field_name, original_field_value_list.GetValues(field_name).ToList());
        }



        public List<string> GetFieldNames()
        {
            lock (internal_dict_mutex)
                return internal_dict.Keys.ToList();
        }



        public string GetAsJsonString()
        {
            lock (internal_dict_mutex)
                return JsonConvert.SerializeObject(internal_dict);
        }
        



        /// <summary>
        /// Each field's values are appended after any existing ones. The lock is taken again inside
        /// AddValues(string, List), which works because Monitor locks are reentrant.
        /// </summary>
        public void AddValues(FieldValueList fv)
        {
            lock (internal_dict_mutex)
                foreach (string field_name in fv.GetFieldNames())
                    AddValues(field_name, fv.GetValues(field_name));
        }



        /// <summary>
        /// Trims the requested name and matches it ignoring case, so " subject" finds "Subject"; if
        /// several keys differ only in case, the first one enumerated wins.
        /// </summary>
        public string GetValue(string field_name)
        {
            lock (internal_dict_mutex)
            {
                string internal_dict_key = null;

                foreach (string key in internal_dict.Keys)
                    if (key.Equals(field_name.Trim(), StringComparison.InvariantCultureIgnoreCase))
                    {
                        internal_dict_key = key;
                        break;
                    }

                if (internal_dict_key == null)
                    return "";

                // Returns "" for an unknown field or an empty list, and otherwise joins the values
                // with ';'.
                if (internal_dict[internal_dict_key].Count == 0)
                    return "";
                else if (internal_dict[internal_dict_key].Count == 1)
                    return internal_dict[internal_dict_key][0];
                else
                {
                    // Values ["a","b"] build "a;b;", then the last ';' is cut to give "a;b".
                    string ret_string = "";
                    foreach (string this_field_value in internal_dict[internal_dict_key])
                        ret_string += this_field_value + ";";
                    if (ret_string.LastIndexOf(';') > -1)
                        ret_string = ret_string.Substring(0, ret_string.LastIndexOf(';'));
                    return ret_string;
                }
            }
        }



        /// <summary>
        /// Returns the stored list itself, not a copy, so a caller who changes it changes this
        /// object; an unknown name yields a new empty list.
        /// </summary>
        public List<string> GetValues(string field_name)
        {
            lock (internal_dict_mutex)
            {
                foreach (string key in internal_dict.Keys)
                    if (key.Equals(field_name, StringComparison.InvariantCultureIgnoreCase))
                        return internal_dict[key];

                return new List<string>();
            }
        }



        /// <summary>
        /// Uses the exact key, unlike GetValues. A missing key, a null name or a null list all
        /// raise an exception, which the catch turns into 0.
        /// </summary>
        public int GetAvailableNumberOfValues(string field_name)
        {
            lock (internal_dict_mutex)
            {
                try
                {
                    return internal_dict[field_name].Count;
                }
                catch
                {
                    return 0;
                }
            }
        }



        /// <summary>
        /// Replaces the values with exactly one, reusing the existing list when there is one, so a
        /// list reference obtained earlier sees the change.
        /// </summary>
        public void SetValue(string field_name, string field_value)
        {
            lock (internal_dict_mutex)
            {
                if (!internal_dict.ContainsKey(field_name))
                    internal_dict.Add(field_name, new List<string> { field_value });
                else if (internal_dict[field_name] == null)
                    internal_dict[field_name] = new List<string> { field_value };
                else if (internal_dict[field_name] != null)
                {
                    internal_dict[field_name].Clear();
                    internal_dict[field_name].Add(field_value);
                }
            }
        }



        /// <summary>
        /// Appends one value, creating the list when the field is missing or its list is null.
        /// </summary>
        public void AddValue(string field_name, string field_value)
        {
            lock (internal_dict_mutex)
            {
                if (!internal_dict.ContainsKey(field_name))
                    internal_dict.Add(field_name, new List<string> { field_value });
                else if (internal_dict[field_name] == null)
                    internal_dict[field_name] = new List<string> { field_value };
                else if (internal_dict[field_name] != null)
                    internal_dict[field_name].Add(field_value);
            }
        }



        /// <summary>
        /// Copies the incoming values into a new list when the field is new, so the caller's list
        /// is not shared.
        /// </summary>
        public void AddValues(string field_name, List<string> field_values)
        {
            lock (internal_dict_mutex)
            {
                if (!internal_dict.ContainsKey(field_name))
                    internal_dict.Add(field_name, new List<string>(field_values));
                else if (internal_dict[field_name] == null)
                    internal_dict[field_name] = new List<string>(field_values);
                else if (internal_dict[field_name] != null)
                    internal_dict[field_name].AddRange(field_values);
            }
        }



        /// <summary>
        /// Unlike AddValues, stores the given list reference as-is, so later changes to it by the
        /// caller show up here.
        /// </summary>
        public void SetValues(string field_name, List<string> field_values)
        {
            lock (internal_dict_mutex)
            {
                if (!internal_dict.ContainsKey(field_name))
                    internal_dict.Add(field_name, field_values);
                else
                    internal_dict[field_name] = field_values;
            }
        }



        public bool ContainsFieldName(string field_name)
        {
            lock (internal_dict_mutex)
                return internal_dict.ContainsKey(field_name);
        }



        /// <summary>
        /// NameValueCollection's default comparer ignores case, so keys such as "To" and "to" are
        /// merged into one entry in the result.
        /// </summary>
        public System.Collections.Specialized.NameValueCollection ToNameValueCollection()
        {
            lock (internal_dict_mutex)
            {
                System.Collections.Specialized.NameValueCollection ret = new System.Collections.Specialized.NameValueCollection();

                // GetFieldNames takes the same lock again, which is allowed because the lock is
                // reentrant, and its key copy lets the loop read the dictionary while holding the
                // lock.
                foreach (string field_name in GetFieldNames())
                    foreach (string field_value in internal_dict[field_name])
                        ret.Add(field_name, field_value);

                return ret;
            }
        }



        public void Clear()
        {
            lock (internal_dict_mutex)
                internal_dict.Clear();
        }



        public void RemoveField(string field_name)
        {
            lock (internal_dict_mutex)
                internal_dict.Remove(field_name);
        }



        public long GetSizeInBytes()
        {
            lock (internal_dict_mutex)
            {
                long ret = 0;
                foreach (KeyValuePair<string, List<string>> this_kvp in internal_dict)
                {
                    if (this_kvp.Key != null)
                        ret += Encoding.Unicode.GetByteCount(this_kvp.Key);
                    if (this_kvp.Value != null)
                        foreach (string this_value in this_kvp.Value)
                            if (this_value != null)
                                ret += Encoding.Unicode.GetByteCount(this_value);
                }

                return ret;
            }
        }
    }
}
