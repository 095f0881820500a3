namespace EmailParserBackendApi.Support
{
    /// <summary>
    /// Lookup of strings the code hides from a reader. Their texts are not part of this code: each
    /// call answers with its own key.
    /// </summary>
    public static class L
    {
        public static string Get(string key)
        {
            return key;
        }
    }
}
