/*
 * Defines the shared base for sources, filters, fields, parsers and actions: a serializable id,
 * enabled flag, group number and name, together with hooks that subclasses implement for disposal,
 * deserialization and the end of each email or batch. KnownType attributes let the DataContract
 * serializer restore these subclasses where an Item is declared. After deserialization the base
 * callback runs the subclass's OnDeserialized and swallows any error it throws.
 */
using EmailParserBackendApi.Model.Actions;
using EmailParserBackendApi.Model.Fields;
using EmailParserBackendApi.Model.Filters;
using EmailParserBackendApi.Model.Parsers;
using EmailParserBackendApi.Model.Sources;
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace EmailParserBackendApi.Model
{
    [DataContract]
    [KnownType(typeof(Source))]
    [KnownType(typeof(Filter))]
    [KnownType(typeof(Field))]
    [KnownType(typeof(Parser))]
    [KnownType(typeof(Actions.Action))]
    public abstract class Item
    {
        public abstract void Dispose();
        protected abstract void OnDeserialized();
        public abstract void OnFinishedProcessingABatchOfEmails();
        public abstract void OnFinishedProcessingAnEmail();

        [DataMember]
        public int id { get; set; }

        /// <summary>
        /// New items are enabled unless set otherwise.
        /// </summary>
        bool _enabled = true;
        [DataMember]
        public bool enabled { get { return _enabled; } set { _enabled = value; } }

        int _group_number;
        [DataMember]
        public int group_number { get { return _group_number; } set { _group_number = value; } }

        string _name = "";
        [DataMember]
        public string name { get { return _name; } set { _name = value; } }

        /// <summary>
        /// Only a SourceWebAppMailbox instance is refused; every other item passes without an
        /// exception.
        /// </summary>
        protected void ThrowExceptionIfThisItemIsNotAuthorizedToRun()
        {
            string exception_reason;
            bool authorized;
            if (this is Sources.SourceWebAppMailbox)
            {
                exception_reason = "UNAUTHORIZED: Web App Mailbox pullers can be executed only via the web interface";
                authorized = false;
            }
            else
            {
                exception_reason = "";
                authorized = true;
            }

            if (!authorized)
                throw new Exception(exception_reason);
        }



        public string GetItemName()
        {
            try
            {
                // A name that is empty or only whitespace falls through to a label chosen by type,
                // checked in the order below, with the first match winning.
                if (name.Trim().Length > 0)
                    return name;

                else
                    switch (this)
                    {
                        case Source _:
                            return "Unnamed source";
                        case Filter _:
                            return "Unnamed filter";
                        case Parser _:
                            return "Unnamed parser";
                        case Field _:
                            return "Unnamed field";
                        case Actions.Action _:
                            return "Unnamed action";
                        default:
                            return "Unnamed item";
                    }
            }

            catch
            {
                // Reached when name is null, because Trim then throws NullReferenceException.
                return "Unnamed item";
            }
        }


        /// <summary>
        /// Any exception from the subclass hook is discarded, so a failing hook does not stop
        /// deserialization of the rest of the object graph.
        /// </summary>
        [OnDeserialized]
        protected void OnDeserializedBase(StreamingContext streaming_context)
        {
            try { OnDeserialized(); }
            catch { }
        }

        public abstract List<Item> GetDirectDescendants();
        public abstract List<Item> GetDirectAscendants();

    }
}
