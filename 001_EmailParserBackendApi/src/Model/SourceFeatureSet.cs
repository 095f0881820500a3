/*
 * Four bool flags: searching, sorting, listing and deleting.
 */
namespace EmailParserBackendApi.Model
{
    public class SourceFeatureSet
    {
        public bool searching;
        public bool sorting;
        public bool listing;
        public bool deleting;
    }
}
