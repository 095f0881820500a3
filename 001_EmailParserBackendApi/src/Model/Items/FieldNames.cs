namespace EmailParserBackendApi.Model.Items
{
    /// <summary>
    /// Names of the email's standard fields that the actions read, and of the fields they add.
    /// </summary>
    public static class FieldNames
    {
        public const string EMAIL_SUBJECT = "#subject";
        public const string EMAIL_BODY_HTML = "#body_html";
        public const string EMAIL_BODY_PLAIN = "#body_text";
        public const string EMAIL_EXTRACTED_FILES = "ep_extracted_files";
        public const string EMAIL_EXTRACTED_FILES_FULLPATH = "ep_extracted_files_fullpath";
    }
}
