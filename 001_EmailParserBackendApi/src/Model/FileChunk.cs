/*
 * Carries one chunk's bytes together with the whole file's total size.
 */
using EmailParserBackendApi.InternalServices;

namespace EmailParserBackendApi.Model
{
    public class FileChunk
    {
        public byte[] chunk_byte_array;
        public long total_file_size;
    }
}
