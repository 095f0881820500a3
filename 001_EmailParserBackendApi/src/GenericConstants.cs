namespace EmailParserBackendApi
{
    /// <summary>
    /// Placeholders of the SQL actions: "[[fn]][[field]]" sends the bytes of the file whose path the
    /// field holds, "[[blob]][[field]]" and "[[sqlp]][[field]]" send the field's value, each as a
    /// query parameter. The group holds the "[[field]]" placeholder itself.
    /// </summary>
    public static class GenericConstants
    {
        public const string binaryfile_field_placeholder_group_name = "binaryfile";
        public const string text_or_file_field_placeholder_group_name = "text_or_file";
        public const string binaryfile_field_placeholder_match_regex = @"\[\[fn\]\](?<binaryfile>\[\[[^\[\]]+\]\])";
        public const string blob_field_placeholder_match_regex = @"\[\[blob\]\](?<text_or_file>\[\[[^\[\]]+\]\])";
        public const string field_placeholder_match_regex = @"\[\[sqlp\]\](?<text_or_file>\[\[[^\[\]]+\]\])";
    }
}
