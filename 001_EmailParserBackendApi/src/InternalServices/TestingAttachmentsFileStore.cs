/*
 * Keeps an in-memory index from a checksum to a temp file and fills that file from uploaded
 * chunks, then returns it as a MailBee attachment collection. StoreAttachment must be called with
 * offset 0 first, which replaces any entry with the same checksum, creates the file and sizes it
 * to total_size; later chunks seek to their offset and write. GetAttachment rehashes the file with
 * MD5 and returns it only if the lowercase hex digest matches the stored checksum.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using MailBee.Mime;

namespace EmailParserBackendApi.InternalServices
{
    // DEPRECATED and used only for ad-hoc testing, dont use for production

    public static class TestingAttachmentsFileStore
    {
        /// <summary>
        /// One entry per upload: the checksum it is looked up by, the temp file path, and the
        /// original name used for the attachment.
        /// </summary>
        class StoredTestingAttachmentFile
        {
            public string checksum;
            public string path;
            public string name;
        }
        // attachments hosted here, contains only one file collection, for testing purposes only.
        static List<StoredTestingAttachmentFile> stored_testing_attachment_files = new List<StoredTestingAttachmentFile>();

        public static bool IsFileAvailable(string checksum)
        {
            // The comparison is exact and case-sensitive, so the checksum must be given in the
            // same form the caller stored it with.
            return stored_testing_attachment_files.Exists(L => L.checksum.Equals(checksum));
        }

        public static AttachmentCollection GetAttachment(string checksum)
        {
            var f = stored_testing_attachment_files.FirstOrDefault(L => L.checksum.Equals(checksum));
            if (f == null) {
                throw new Exception("Stored file not found");
            }

            if (!File.Exists(f.path)) {
                throw new Exception("file not found : " + f.path);
            }

            // is the file genuine, or has it been changed in some way?
            if (!GetMD5Hash(f.path).Equals(checksum)) {
                throw new Exception("tampering");
            }

            var m = new MailMessage();
            bool success = m.Attachments.Add(f.path, f.name);
            // The collection belongs to a new, otherwise empty message and holds just this one
            // file under its original name.
            return m.Attachments;
        }

        public static void StoreAttachment(byte[] data, long offset, long size, long total_size,
            string file_checksum, string file_name)
        {
            if (offset == 0) {
                // Starting a new upload drops earlier entries with the same checksum, so lookups
                // find only the newest file.
                int removed = stored_testing_attachment_files.RemoveAll(L => L.checksum.Equals(file_checksum));

                // map and store file checksum and file_path so that it can be accessed again with the checksum given.
                string random_filename = System.IO.Path.GetRandomFileName();
                // The random name keeps the original file's extension.
                random_filename = Path.ChangeExtension(random_filename, Path.GetExtension(file_name));
                var fp = Path.Combine(Path.GetTempPath(), random_filename);
                var fs = new StoredTestingAttachmentFile {
                    checksum = file_checksum,
                    path = fp,
                    name = file_name
                };
                stored_testing_attachment_files.Add(fs);
                FileStream f = new FileStream(fp, FileMode.Create, FileAccess.Write);
                // Presizing to total_size lets later chunks be written at their offsets in any
                // order.
                f.SetLength(total_size);
                // size must fit in an int and not exceed data.Length, or Convert or Write throws.
                f.Write(data, 0, Convert.ToInt32(size));
                f.Close();
            } else {
                if (stored_testing_attachment_files.Exists(L => L.checksum.Equals(file_checksum))) {
                    var f = stored_testing_attachment_files.FirstOrDefault(L => L.checksum.Equals(file_checksum));
                    FileStream fs = new FileStream(f.path, FileMode.Open, FileAccess.Write);
                    long file_size = fs.Seek(offset, SeekOrigin.Begin);
                    fs.Write(data, 0, Convert.ToInt32(size));
                    fs.Close();
                } else {
                    // A chunk with a nonzero offset needs an earlier offset 0 call for the same
                    // checksum.
                    throw new Exception("Stored temporary file holding attachment with checksum " + file_checksum +
                        " not found");
                }
            }
        }

        static string GetMD5Hash(string path)
        {
            using (var md5 = MD5.Create()) {
                using (var stream = File.OpenRead(path)) {
                    // For example, digest bytes 0xAB 0x01 format as "AB-01" and end up as "ab01".
                    return BitConverter.ToString(md5.ComputeHash(stream)).Replace("-", "").ToLowerInvariant();
                }
            }
        }
    }
}
