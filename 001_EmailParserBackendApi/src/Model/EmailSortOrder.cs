namespace EmailParserBackendApi.Model
{
    public enum EmailSortOrder
    {
        none,
        by_date_ascending,
        by_date_descending,
        by_sender_address_ascending,
        by_sender_address_descending
    }
}
