// Data contract of the backend's EmailParserBackendApi.Model.EventType (enum), as the service sends and receives it.
namespace EmailParserFrontendApp.ApiClient.Model {

    [System.CodeDom.Compiler.GeneratedCodeAttribute("System.Runtime.Serialization", "4.0.0.0")]
    [System.Runtime.Serialization.DataContractAttribute(Namespace="http://schemas.datacontract.org/2004/07/EmailParserBackendApi.Model", Name="EventType")]
    public enum EventType : int {

        [System.Runtime.Serialization.EnumMemberAttribute()]
        email_source_queue_changed = 0,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        item_is_running = 1,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        panel_list_changed = 2,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        item_added = 3,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        item_removed = 4,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        item_updated = 5,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        item_moved = 6,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        lists_reset = 7,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        item_status_changed = 8,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        email_processing = 9,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        email_processed = 10,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        no_running_items = 11,

        [System.Runtime.Serialization.EnumMemberAttribute()]
        inbox_email_list_changed = 12,
    }
}
