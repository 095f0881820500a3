namespace EmailParserBackendApi.Services.Utils
{
    public static class Formats
    {
        public static class EmailProcessor
        {
            /// <summary>
            /// Format of the time at which an email starts and ends being processed ("ReceivedDate").
            /// </summary>
            public const string EmailProcessor_start_end_processing_time_log_format = "yyyy-MM-dd HH:mm:ss";
        }
    }
}
