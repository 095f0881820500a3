// Stands in for the obfuscator's string table A.R, which the first commit does not have. The strings it
// hid (settings keys, change-notification and dependency property names) are not restored: each call is
// answered with its own key.
namespace A
{
    internal static class R
    {
        /// <summary>
        /// Returns the key itself, as a string.
        /// </summary>
        public static string jr(int key)
        {
            return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
