namespace EmailParserBackendApi.InternalServices
{
    /// <summary>
    /// Names of the email's standard fields that the filters read.
    /// </summary>
    public static class EmailFields
    {
        public const string To = "#to";
        public const string Cc = "#cc";
        public const string From = "#from";
        public const string Subject = "#subject";
        public const string Body = "#body_text";
        public const string Date = "#sent_date_time";
    }
}
