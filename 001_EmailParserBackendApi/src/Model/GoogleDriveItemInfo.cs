/*
 * Three strings for a Google Drive item: file id, file name, extra.
 */
namespace EmailParserBackendApi.Model
{
    public class GoogleDriveItemInfo
    {
        public string file_id, file_name, extra;
    }
}
