namespace EmailParserBackendApi.Model
{
    public enum EventType
    {
        email_source_queue_changed,
        item_is_running,
        panel_list_changed,
        item_added,
        item_removed,
        item_updated,
        item_moved,
        lists_reset,
        item_status_changed,
        email_processing,
        email_processed,
        no_running_items,
        inbox_email_list_changed
    }
}
