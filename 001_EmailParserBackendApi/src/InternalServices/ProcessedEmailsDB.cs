/*
 * Caches which emails have been processed in a local SQLite file, together with each email's log
 * text, label text, label color and a set of extra name/value fields. Rows are keyed by the email
 * source id and uid joined as "<source>_<uid>". processed_emails holds one row per email, and
 * additional_fields holds any number of rows per email. The static constructor opens or creates
 * the file, then adds any missing columns or recreates the file if that fails. StoreEmailInfo
 * replaces an email's rows and periodically runs TrimDBFileSize; the read methods look rows up by
 * the same key, and brief-email lookups go in batches of 50.
 */
using EmailParserBackendApi.Model;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace EmailParserBackendApi.InternalServices
{
    /// <summary>
    /// ProcessedEmailsDB is a part of EmailParserBackendApi, which is a facade class of different backend classes that is exposed to the client.
    /// This implemented class is responsible for storing processed email info and retrieving it. 
    /// Processed email data is heavily cached to reduce server load due to Drafts folder refreches.
    /// All public methods are thread-safe.
    /// </summary>
    public static class ProcessedEmailsDB
    {
        /// <summary>
        /// Guards db_connection; every public method except CloseConnection and SplitList takes
        /// this lock.
        /// </summary>
        private static readonly object _object_lock;
        private static SQLiteConnection db_connection;

        /// <summary>
        /// 100 * 1024 * 1024 = 104,857,600 bytes of pages in use; TrimDBFileSize removes nothing
        /// below this.
        /// </summary>
        private const long max_db_file_size_bytes = 100 * 1024 * 1024;
        /// <summary>
        /// TrimDBFileSize starts only while processed_emails_old has more rows than this, and stops
        /// once it has this many or fewer.
        /// </summary>
        private const long min_old_rows_to_trim = 100;
        private const int on_bd_update_trim_size = 10;
        /// <summary>
        /// Starts at on_bd_update_trim_size, so the first StoreEmailInfo call goes 10 → 11 &gt; 10,
        /// trims and resets to 0. Calls 2 to 11 then raise it to 10, and the 12th call trims again.
        /// </summary>
        private static int trim_transaction_counter;

        /// <summary>
        /// Runs once before first use: builds the path under the application-data folder, one
        /// subfolder per entry-assembly version, creates the folder and sets up the connection. A
        /// missing file is created with a fresh schema. An existing file is opened and checked; if
        /// CheckDBIntegrity fails, the file is closed, deleted and recreated, which drops all
        /// cached rows.
        /// </summary>
        static ProcessedEmailsDB()
        {

            //Class initializer, the following must be initialized before the class is used for the first time.
            //   Open DB connection.
            //   Create local DB file if it doesn't exist
            //   Check if database fields is formed correctly, if not delete db file and created a new one.

            _object_lock = new object();

            trim_transaction_counter = on_bd_update_trim_size;
            // CheckDBIntegrity takes the same lock again on this thread, which C# lock allows.
            lock (_object_lock)
            {
                string db_file_path = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/" + "Alvavo" + "/" + System.Reflection.Assembly.GetEntryAssembly().GetName().Version?.ToString() +  "/ProcessedEmailsDB.sqlite";
                Directory.CreateDirectory(Path.GetDirectoryName(db_file_path));
                // The connection is not opened here; CreateDBFile or the branch below opens it.
                db_connection = new SQLiteConnection("Data Source=" + db_file_path + ";Version=3;");

                if (!File.Exists(db_file_path))
                {
                    //If DB file dooes not exist, create it and setup its table.
                    CreateDBFile(db_file_path);
                }
                else
                {
                    db_connection.Open();

                    //check if db file is correct, if not delete and create a new one.
                    if (!CheckDBIntegrity())
                    {
                        CloseConnection();
                        File.Delete(db_file_path);


                        //File was bad, create a new file.
                        CreateDBFile(db_file_path);

                        // A new connection object is built for the recreated file and opened.
                        db_connection = new SQLiteConnection("Data Source=" + db_file_path + ";Version=3;");
                        db_connection.Open();
                    }

                }
            }
        }

        /// <summary>
        /// Creates an empty SQLite file, opens db_connection on it and creates the processed_emails
        /// and additional_fields tables. email_id is the unique primary key of processed_emails, so
        /// StoreEmailInfo must delete an email's row before inserting it again.
        /// </summary>
        private static void CreateDBFile(string db_file_path)
        {
            SQLiteConnection.CreateFile(db_file_path);


            db_connection.Open();

            string sql = "CREATE TABLE processed_emails (email_id TEXT NOT NULL UNIQUE, log TEXT NOT NULL, label_text TEXT NOT NULL DEFAULT '', label_color INTEGER DEFAULT 0, PRIMARY KEY(email_id))";
            string sql2 = "CREATE TABLE additional_fields (email_id TEXT NOT NULL, field_name TEXT NOT NULL, field_value TEXT NOT NULL, FOREIGN KEY (email_id) REFERENCES Customers(email_id))";
            SQLiteCommand command = new SQLiteCommand(sql, db_connection);
            SQLiteCommand command2 = new SQLiteCommand(sql2, db_connection);

            command.ExecuteNonQuery();
            int res = command2.ExecuteNonQuery();
        }

        private static bool CheckDBIntegrity()
        {
            //DB file is not considered valid, in this case structure has changed (new fields)
            //This databse file can be deleted as it is a cache of the server, which can fetch current info on next retrieval operation on processed emails.
            lock (_object_lock)
            {
                try
                {
                    String sql = "PRAGMA TABLE_INFO(processed_emails);";
                    bool has_log_field = false;
                    bool has_label_text_field = false;


                    using (SQLiteCommand command = new SQLiteCommand(sql, db_connection))
                    {
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                // Column 1 of each TABLE_INFO row is the column name.
                                string name = reader.GetString(1);
                                if (name == "log")
                                {
                                    has_log_field = true;
                                    continue;
                                }

                                if (name == "label_text")
                                {
                                    has_label_text_field = true;
                                    continue;
                                }

                            }
                        }
                    }

                    if (has_log_field == false)
                    {
                        String create_log_field_query = "ALTER TABLE processed_emails ADD COLUMN log TEXT NOT NULL DEFAULT ''";
                        using (SQLiteCommand command = new SQLiteCommand(create_log_field_query, db_connection))
                        {
                            int res = command.ExecuteNonQuery();
                        }
                    }

                    if(has_label_text_field == false)
                    {
                        String create_label_text_field_query = "ALTER TABLE processed_emails ADD COLUMN label_text TEXT NOT NULL DEFAULT ''";
                        using (SQLiteCommand command = new SQLiteCommand(create_label_text_field_query, db_connection))
                        {
                            int res = command.ExecuteNonQuery();
                        }
                    }
                }
                catch
                {
                    return false;
                }

                return true;
            }
        }

        public static void CloseConnection()
        {
            try
            {
                if(db_connection != null)
                {
                    if(db_connection.State == ConnectionState.Open)
                        db_connection.Close();
                }
            }
            catch
            {
                return;
            }
        }

        /// <summary>
        /// Replaces everything stored for one email. It deletes the email's field rows and main
        /// row, inserts a main row with the given log and the email's label, then inserts one
        /// additional_fields row per value of each field whose name is not Fragment_ followed by
        /// digits. Any exception ends the call silently, so the caller cannot tell whether the
        /// email was stored.
        /// </summary>
        public static void StoreEmailInfo(int email_source_id, Email email, string log)
        {
            lock (_object_lock)
            {
                try
                {
                    // Runs TrimDBFileSize before the write on the first call and on every eleventh
                    // call after it; see trim_transaction_counter.
                    if (++trim_transaction_counter > on_bd_update_trim_size)
                    {
                        trim_transaction_counter = 0;
                        TrimDBFileSize();
                    }

                    string email_uid = email.fields.GetValue(Email.UID_FIELD);
                    // Case-insensitive and anchored, so "fragment_12" is skipped, but
                    // "Fragment_12a" and "Fragment_" are stored.
                    Regex fragmentPrefixRegex = new Regex("^Fragment_[0-9]+$", RegexOptions.IgnoreCase);

                    //Delete all corresponding rows from all tables, every change of email will occupy new space in the DB file in addition to the new data insertion. 
                    //The disadvantage is that StoreEmailInfo behaves as an update operation also. So we first delete all data corresponding to the email, and on every update the email will have new 
                    //data. In this way there is no need in an update + insert operation for stroing email info

                    //Delete from FK table first.

                    SQLiteParameter parameterEmailID = new SQLiteParameter("@emailID", email_source_id.ToString() + "_" + email_uid);
                    // Field rows are removed before the main row they refer to.
                    using (SQLiteCommand deleteCommand = new SQLiteCommand("DELETE FROM additional_fields WHERE email_id=@emailID", db_connection))
                    {
                        deleteCommand.Parameters.Add(parameterEmailID);
                        deleteCommand.ExecuteNonQuery();
                    }
                    using (SQLiteCommand deleteCommand = new SQLiteCommand("DELETE FROM processed_emails WHERE email_id=@emailID", db_connection))
                    {
                        deleteCommand.Parameters.Add(parameterEmailID);
                        deleteCommand.ExecuteNonQuery();
                    }

                    using (SQLiteCommand insertCommand = new SQLiteCommand("INSERT INTO processed_emails(email_id,log,label_text,label_color) VALUES(@emailID,@log,@label_text,@label_color)", db_connection))
                    {
                        SQLiteParameter parameterLog = new SQLiteParameter("@log", log);
                        SQLiteParameter parameterLabelText = new SQLiteParameter("@label_text", email.label_text);
                        SQLiteParameter parameterLabelColor = new SQLiteParameter("@label_color", LabelColorToInt(email.label_color));
                        insertCommand.Parameters.Add(parameterEmailID);
                        insertCommand.Parameters.Add(parameterLog);
                        insertCommand.Parameters.Add(parameterLabelText);
                        insertCommand.Parameters.Add(parameterLabelColor);
                        insertCommand.ExecuteNonQuery();
                    }

                    //Insert cached fields
                    String storeFieldsQuery = "INSERT INTO additional_fields(email_id,field_name,field_value) VALUES(@emailID,@fieldName,@fieldValue)";
                    // These two parameters are reused for every insert below; their values are set
                    // just before each ExecuteNonQuery.
                    SQLiteParameter parameterFieldName = new SQLiteParameter("@fieldName");
                    SQLiteParameter parameterFieldValue = new SQLiteParameter("@fieldValue");
                    using (SQLiteCommand insertCommand = new SQLiteCommand(storeFieldsQuery, db_connection))
                    {
                        //emailParameter must be created at the top
                        insertCommand.Parameters.Add(parameterEmailID);
                        insertCommand.Parameters.Add(parameterFieldName);
                        insertCommand.Parameters.Add(parameterFieldValue);

                        // Clears this email's field rows once more right before the inserts, so
                        // the stored set matches the current fields exactly.
                        using (SQLiteCommand clearCommand = new SQLiteCommand("DELETE FROM additional_fields WHERE email_id= @emailID", db_connection))
                        {
                            clearCommand.Parameters.Add(parameterEmailID);
                            clearCommand.ExecuteNonQuery();

                            //Insert fields, skipping Fragment_ fields

                            foreach (string fieldName in email.fields.GetFieldNames().Where((key) => { return !fragmentPrefixRegex.IsMatch(key); }))
                            {
                                // A multi-valued field gives one row per value: a field with two
                                // values becomes two rows with the same email_id and field_name.
                                foreach(string entryValue in email.fields.GetValues(fieldName))
                                {
                                    parameterFieldName.Value = fieldName;
                                    parameterFieldValue.Value = entryValue;
                                    insertCommand.ExecuteNonQuery();
                                }
                                
                            }
                        }
                    }

                    SQLiteCommand commitCommand = new SQLiteCommand("COMMIT;", db_connection);
                    int commit_result = commitCommand.ExecuteNonQuery();
                }
                catch
                {
                    return;
                }
            }
        }

        /// <summary>
        /// Returns the stored extra fields for one email, or an empty list when there are none. The
        /// join returns field rows only when the email also has a processed_emails row. A row that
        /// fails to read is skipped, and a failing query returns whatever was gathered so far.
        /// </summary>
        public static FieldValueList GetProcessedEmailAdditionalFields(int email_source_id, string email_uid)
        {
            lock (_object_lock)
            {
                FieldValueList return_value = new FieldValueList();
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand("SELECT field_name,field_value from processed_emails fp join additional_fields ff on fp.email_id=ff.email_id where fp.email_id=@emailID", db_connection))
                    {
                        SQLiteParameter parameter = new SQLiteParameter("@emailID", email_source_id.ToString() + "_" + email_uid);
                        command.Parameters.Add(parameter);
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            while (reader.Read())
                            {
                                try
                                {
                                    string key = reader.GetTextReader(0).ReadToEnd();
                                    string value = reader.GetTextReader(1).ReadToEnd();
                                    return_value.AddValue(key, value);
                                }
                                catch { }

                            }

                        }
                    }
                }
                catch { }

                return return_value;
            }

        }

        /// <summary>
        /// Maps label colors to the integers stored in label_color. IntToLabelColor is its inverse,
        /// so the numbers in both methods must stay the same as those in already stored rows. Any
        /// unlisted color is stored as 0.
        /// </summary>
        private static int LabelColorToInt(Email.LabelColor label_color)
        {
            switch (label_color)
            {
                case Email.LabelColor.Default:
                    {
                        return 0;
                    }
                case Email.LabelColor.Green:
                    {
                        return 1;
                    }
                case Email.LabelColor.Yellow:
                    {
                        return 2;
                    }
                case Email.LabelColor.Blue:
                    {
                        return 3;
                    }
                case Email.LabelColor.Red:
                    {
                        return 4;
                    }
                case Email.LabelColor.Orange:
                    {
                        return 5;
                    }
                case Email.LabelColor.Black:
                    {
                        return 6;
                    }
                default:
                    {
                        return 0;
                    }
            }
        }

        /// <summary>
        /// Unknown stored integers read back as Default; for example, 9 → Default.
        /// </summary>
        private static Email.LabelColor IntToLabelColor(int intColor)
        {
            switch (intColor)
            {
                case 0:
                    {
                        return Email.LabelColor.Default;
                    }
                case 1:
                    {
                        return Email.LabelColor.Green;
                    }
                case 2:
                    {
                        return Email.LabelColor.Yellow;
                    }
                case 3:
                    {
                        return Email.LabelColor.Blue;
                    }
                case 4:
                    {
                        return Email.LabelColor.Red;
                    }
                case 5:
                    {
                        return Email.LabelColor.Orange;
                    }
                case 6:
                    {
                        return Email.LabelColor.Black;
                    }

                default:
                    {
                        return Email.LabelColor.Default;
                    }
            }

        }

        /// <summary>
        /// Marks each brief email as processed, with its label text and color, when the cache has a
        /// row for it, and as not processed otherwise. All flags are cleared first, so any failure
        /// leaves the emails not yet handled reported as not processed. Ids are queried in batches
        /// of 50.
        /// </summary>
        public static void UpdateBriefEmailMetaDataFromDatabase(List<BriefEmail> brief_email_list)
        {
            lock (_object_lock)
            {
                try
                {
                    foreach (var email in brief_email_list)
                    {
                        email.is_processed = false;
                    }

                    // Process emails in groups of 50   


                    var temp_email_map = brief_email_list.ToDictionary(p => p.uid);

                    foreach (List<BriefEmail> temp_briefemail_list in SplitList(brief_email_list))
                    {
                        List<SQLiteParameter> results_parameters = new List<SQLiteParameter>();
                        int parameter_name_index = 1;
                        StringBuilder stringbulder_query_sub_string = new StringBuilder();

                        foreach (var temp_email_id in temp_briefemail_list.ConvertAll((email) => { return email.email_source_id.ToString() + "_" + email.uid; }))
                        {
                            // Placeholder numbers restart in each batch, so a batch of 3 ids
                            // builds "IN (@a1,@a2,@a3)" once the trailing comma is trimmed.
                            string parameter_name = "@a" + parameter_name_index++;
                            stringbulder_query_sub_string.Append(parameter_name + ",");
                            results_parameters.Add(new SQLiteParameter(parameter_name, temp_email_id));
                        }

                        // Only ids that have a row come back, so emails without one keep
                        // is_processed false from the reset above.
                        using (SQLiteCommand command = new SQLiteCommand("SELECT email_id,label_text,label_color FROM processed_emails WHERE email_id IN (" + stringbulder_query_sub_string.ToString().Trim(new char[] { ',' }) + ")", db_connection))
                        {

                            command.Parameters.AddRange(results_parameters.ToArray());

                            using (SQLiteDataReader reader = command.ExecuteReader())
                            {

                                while (reader.Read())
                                {
                                    try
                                    {
                                        string uid_with_prefix = reader.GetTextReader(0).ReadToEnd();
                                        // Stored ids use "_" between source id and uid. If the
                                        // result is not a map key, the lookup throws and the inner
                                        // catch skips that row.
                                        string uid = uid_with_prefix.Substring(uid_with_prefix.IndexOf('_') + 1);
                                        // Example: "3_abc_1" gives "abc_1", since only the part up
                                        // to the first underscore is cut off.
                                        temp_email_map[uid].is_processed = true;
                                        temp_email_map[uid].label_text = reader.GetTextReader(1).ReadToEnd();
                                        temp_email_map[uid].label_color = IntToLabelColor(reader.GetInt32(2));
                                    }
                                    catch { }

                                }
                            }
                        }
                    }
                }
                catch { }
            }
        }

        /// <summary>
        /// True when a processed_emails row exists for the key. Unlike most readers here, this
        /// method lets query errors reach the caller.
        /// </summary>
        public static bool IsEmailProcessed(int email_source_id, string email_uid)
        {
            lock (_object_lock)
            {
                using (SQLiteCommand command = new SQLiteCommand("SELECT count(*) from processed_emails WHERE email_id=@uid", db_connection))
                {
                    SQLiteParameter parameter = new SQLiteParameter("@uid", email_source_id.ToString() + "_" + email_uid);
                    command.Parameters.Add(parameter);
                    // count(*) comes back as a 64-bit integer, hence the Int64 cast.
                    var return_value = (Int64)command.ExecuteScalar();

                    return ( return_value > 0);
                }
            }

        }

        /// <summary>
        /// Returns the label text and color for one email. When no row exists, the result carries
        /// only the uid, with its other fields as EmailLabelData constructs them. Read errors are
        /// rethrown.
        /// </summary>
        public static EmailLabelData GetProcessedEmailLabelData(int email_source_id, string email_uid)
        {
            EmailLabelData return_value = new EmailLabelData();
            return_value.uid = email_uid;
            lock (_object_lock)
            {
                using (SQLiteCommand command = new SQLiteCommand("SELECT label_text,label_color from processed_emails where email_id=@uid", db_connection))
                {
                    SQLiteParameter parameter = new SQLiteParameter("@uid", email_source_id.ToString() + "_" + email_uid);
                    command.Parameters.Add(parameter);
                    using (SQLiteDataReader reader = command.ExecuteReader())
                    {
                        while (reader.Read())
                        {

                            try
                            {
                                return_value.uid = email_uid;
                                return_value.label_text = reader.GetTextReader(0).ReadToEnd();
                                return_value.label_color = IntToLabelColor(reader.GetInt32(1));
                            }
                            catch
                            {
                                throw;
                            }

                        }
                    }
                }
            }

            return return_value;
        }

        /// <summary>
        /// Cuts the list into consecutive slices of at most nSize items: 120 emails give slices of
        /// 50, 50 and 20, and an empty list gives none.
        /// </summary>
        public static List<List<BriefEmail>> SplitList(List<BriefEmail> locations, int nSize = 50)
        {
            var list = new List<List<BriefEmail>>();
            for (int i = 0; i < locations.Count; i += nSize)
            {
                list.Add(locations.GetRange(i, Math.Min(nSize, locations.Count - i)));
            }

            return list;
        }

        /// <summary>
        /// Returns the stored log text, or an empty string when there is no row or the query fails.
        /// email_id is unique, so at most one row is read.
        /// </summary>
        public static string GetProcessedEmailLog(int email_source_id, string email_uid)
        {
            lock (_object_lock)
            {
                try
                {
                    using (SQLiteCommand command = new SQLiteCommand("SELECT log from processed_emails WHERE email_id=@uid", db_connection))
                    {
                        SQLiteParameter parameter = new SQLiteParameter("@uid", email_source_id.ToString() + "_" + email_uid);
                        command.Parameters.Add(parameter);
                        using (SQLiteDataReader reader = command.ExecuteReader())
                        {
                            if (reader.HasRows)
                            {
                                bool result = reader.Read();
                                return reader.GetTextReader(0).ReadToEnd();
                            }
                            return "";
                        }
                    }
                }
                catch {
                    return "";
                }
            }
        }

        /// <summary>
        /// Creates processed_emails_old with the processed_emails schema if it is missing. Only
        /// when pages in use exceed 100 MiB and that table holds more than 100 rows, it deletes
        /// rows from it, with their additional_fields rows, 100 at a time, then runs VACUUM.
        /// Deletion stops when the size falls to 75% of the limit (78,643,200 bytes) or the table
        /// has 100 rows or fewer. Rows in processed_emails are not touched. Errors are swallowed.
        /// </summary>
        private static void TrimDBFileSize()
        {
            OutputHandler.SendMessage("Started trimming DB and vacuuming", OutputHandler.MessageType.debug, null, null, null, -1, "", false);
            try
            {
                using (SQLiteCommand materialized_table_create = new SQLiteCommand("CREATE TABLE IF NOT EXISTS processed_emails_old (email_id TEXT NOT NULL UNIQUE, log TEXT NOT NULL, label_text TEXT NOT NULL DEFAULT '', label_color INTEGER DEFAULT 0, PRIMARY KEY(email_id))", db_connection))
                {
                    materialized_table_create.ExecuteNonQuery();
                }

                if (CalculateCurrentDBFileSize() > max_db_file_size_bytes)
                {
                    if (CalculateTotalOldRowsCount() > min_old_rows_to_trim)
                    {
                        OutputHandler.SendMessage("Trimming DB, removing oldest processed emails.", OutputHandler.MessageType.debug, null, null, null, -1, "", false);
                        // Trim DB down to 75% of its maximum size
                        while (CalculateCurrentDBFileSize() > max_db_file_size_bytes * 0.75 && CalculateTotalOldRowsCount() > min_old_rows_to_trim)
                        {
                            // Each pass deletes up to 100 rows and the loop condition measures
                            // size and row count again.
                            DeleteOldestRows(GetOldestEntriesID());
                        }
                        ExecuteVacuum();
                    }
                }

            }
            catch{}
        }
        /// <summary>
        /// Size in use, not file length: (page_count - freelist_count) * page_size. Example: 30,000
        /// pages of 4,096 bytes with 2,000 free give 28,000 * 4,096 = 114,688,000 bytes, above the
        /// 104,857,600 limit. Deleting rows can move pages to the free list, so the trim loop can
        /// see the size fall before VACUUM shrinks the file.
        /// </summary>
        private static long CalculateCurrentDBFileSize()
        {
            using (SQLiteCommand page_size_command = new SQLiteCommand("PRAGMA page_size;", db_connection))
            using (SQLiteCommand page_count_command = new SQLiteCommand("PRAGMA page_count;", db_connection))
            using (SQLiteCommand freelist_count_command = new SQLiteCommand("PRAGMA freelist_count;", db_connection))
            {
                long page_count = (Int64)page_count_command.ExecuteScalar();


                long page_size = (Int64)page_size_command.ExecuteScalar();
                long free_pages = (Int64)freelist_count_command.ExecuteScalar();
                return (page_count - free_pages) * page_size;
            }


        }
        private static long CalculateTotalOldRowsCount()
        {
            using (SQLiteCommand command = new SQLiteCommand("SELECT COUNT(*) from processed_emails_old", db_connection))
            {
                return (Int64)command.ExecuteScalar();
            }
        }
        /// <summary>
        /// For each id, deletes the processed_emails_old row and then the matching
        /// additional_fields rows. Each command's parameters are cleared and added again so it runs
        /// with the current id.
        /// </summary>
        private static void DeleteOldestRows(List<string> row_ids)
        {
            using (SQLiteCommand command = new SQLiteCommand("DELETE FROM processed_emails_old WHERE email_id=@id", db_connection))
            using (SQLiteCommand command_fk = new SQLiteCommand("DELETE FROM additional_fields WHERE email_id=@id", db_connection))
            {
                foreach (var id in row_ids)
                {
                    command.Parameters.Clear();
                    var parameter1 = command.Parameters.Add(new SQLiteParameter("@id", id));
                    var delete_result = command.ExecuteScalar();
                    //Delete value from foreign key table
                    command_fk.Parameters.Clear();
                    var parameter_fk = command_fk.Parameters.Add(new SQLiteParameter("@id", id));
                    var delete_result_fk = command_fk.ExecuteScalar();
                }
            }
        }
        /// <summary>
        /// Takes up to 100 ids from processed_emails_old. There is no ORDER BY, so which rows come
        /// back depends on the order SQLite returns them in.
        /// </summary>
        private static List<String> GetOldestEntriesID()
        {
            List<string> return_value = new List<string>();
            using (SQLiteCommand command = new SQLiteCommand("SELECT email_id from processed_emails_old LIMIT 0,100", db_connection))
            using (SQLiteDataReader reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    return_value.Add(reader[0].ToString());
                }
            }

            return return_value;
        }
        /// <summary>
        /// VACUUM rebuilds the file without its free pages, so the file on disk shrinks; how long
        /// it took is sent as a debug message.
        /// </summary>
        private static void ExecuteVacuum()
        {
            using (SQLiteCommand command = new SQLiteCommand("VACUUM;", db_connection))
            {
                DateTime start = DateTime.Now;
                command.ExecuteNonQuery();
                OutputHandler.SendMessage("Finished trimming DB( " + (DateTime.Now - start).TotalMilliseconds.ToString() + " ms )", OutputHandler.MessageType.debug, null, null, null, -1, "", false);
            }
        }
    }

}
