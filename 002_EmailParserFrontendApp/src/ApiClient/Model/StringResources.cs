// Stands in for the string table behind StringResources.Get, which the first commit does not have. The
// strings it hid (change-notification names of the field and parser contracts) are not restored: each call
// is answered with its own key.
namespace EmailParserFrontendApp.ApiClient.Model
{
    internal static class StringResources
    {
        /// <summary>
        /// Returns the key itself, as a string.
        /// </summary>
        public static string Get(int key)
        {
            return key.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
