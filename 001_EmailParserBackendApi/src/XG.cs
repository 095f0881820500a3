namespace A
{
    /// <summary>
    /// Lookup of strings the code hides from a reader. Their texts are not part of this code: each
    /// call answers with its own key.
    /// </summary>
    public static class XG
    {
        public static string A(int key)
        {
            return key.ToString();
        }
    }
}
