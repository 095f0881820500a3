namespace EmailParserBackendApi.Model
{
    /// <summary>
    /// Names of the fields that actions add to the email.
    /// </summary>
    public static class ExtractedFields
    {
        public static class FieldName
        {
            public const string ep_saved_attachments = "ep_saved_attachments";
            // The email's sent date and time, one of the standard fields.
            public const string ep_email_datetime = "#sent_date_time";
        }
    }
}
