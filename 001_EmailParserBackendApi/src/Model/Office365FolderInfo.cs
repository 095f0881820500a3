/*
 * Names a folder by its display name and entity id.
 */
namespace EmailParserBackendApi.Model
{
    public class Office365FolderInfo
    {
        public string display_name;
        public string entity_id;
    }
}
