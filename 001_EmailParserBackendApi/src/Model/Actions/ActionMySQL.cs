using System;
using System.Collections.Generic;
using System.Linq;
using EmailParserBackendApi.Model.Fields;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using EmailParserBackendApi.InternalServices;
using System.Data.Odbc;
using System.IO;
using System.Text.RegularExpressions;
using MySql.Data.MySqlClient;

namespace EmailParserBackendApi.Model.Actions
{
    /// <summary>This is action for storing the extracted fields into a given MySQL table</summary>
    [Serializable]
    [DataContract]
    public class ActionMySQL : Action
    {
        /// <summary>Address of the server holding the database</summary>
        [DataMember]
        public string server_address { get; set; } = "";
        /// <summary>Port used for connecting to the database or not specified of default is to be used</summary>
        [DataMember]
        public int server_port { get; set; }
        /// <summary>User name to use when connecting</summary>
        [DataMember]
        public string user_name { get; set; } = "";
        /// <summary>Password to use when connecting</summary>
        [DataMember]
        public string password { get; set; } = "";
        /// <summary>Name of the database</summary>
        [DataMember]
        public string database_name { get; set; } = "";
        /// <summary>SQL sentence including possible placeholders with the values of the extracted fields</summary>
        [DataMember]
        public string sql_sentence { get; set; } = "";
        // <summary>If default port should be used</summary>
        [DataMember]        
        public bool use_default_port { get; set; } = true;
        /// <summary>MySQL connection object used during execution</summary>
        [XmlIgnore]
        [IgnoreDataMember]
        private MySqlConnection connection;
        /// <summary>Used during preprocessing of SQL to assign unique variable names to each binding</summary>
        [IgnoreDataMember]
        [XmlIgnore]
        private int sql_param_counter = 0;

        /// <summary>Default constructor</summary>
        public ActionMySQL() { }

        /// <summary>This function is automatically called after the action object has been deserialized</summary>
        protected override void OnDeserializedSpecific()
        {
            // The data contract serializer does not run property initializers, so a string member
            // missing from the stored data arrives as null. Later steps call Length and IndexOf on
            // these strings.
            if (this.server_address == null)
                this.server_address = "";
            if (this.user_name == null)
                this.user_name = "";
            if (this.password == null)
                this.password = "";
            if (this.database_name == null)
                this.database_name = "";
            if (this.sql_sentence == null)
                this.sql_sentence = "";
            if (this.server_address == null)
                this.server_address = "";
        }

        /// <summary>This function is ran when the action should be executed</summary>
        protected override void RunSpecific()
        {
            //Replace placeholders in parameters
            string server_address_processed = this.ReplacePlaceHoldersWithFieldValues(this.server_address, EmailProcessor.email_being_processed.fields);
            // Connection settings may hold field placeholders, so they are resolved for each email
            // before the connection string is built. The checks below look at the substituted
            // results.
            string username_processed = this.ReplacePlaceHoldersWithFieldValues(this.user_name, EmailProcessor.email_being_processed.fields);
            string password_processed = this.ReplacePlaceHoldersWithFieldValues(this.password, EmailProcessor.email_being_processed.fields);
            string database_processed = this.ReplacePlaceHoldersWithFieldValues(this.database_name, EmailProcessor.email_being_processed.fields);
            //Check validity of some parameters
            if (server_address_processed.Length == 0)
                OutputHandler.SendMessage("No server address was given for connecting to MySQL", 
                    OutputHandler.MessageType.error);
            if (database_processed.Length == 0)
                OutputHandler.SendMessage("No database was given for setting the MySQL connection",
                    OutputHandler.MessageType.error);
            if (username_processed.Length == 0)
                OutputHandler.SendMessage("No username was given for connecting with MySQL",
                    OutputHandler.MessageType.error);
            OutputHandler.SendMessage("Attempting to connect to MySQL server " + server_address_processed);
            //Connect to server
            MySqlConnectionStringBuilder connection_string_builder = new MySqlConnectionStringBuilder();
            connection_string_builder.Server = server_address_processed;
            // When use_default_port is true no Port is set and the builder keeps its default.
            // server_port is read only otherwise.
            if (!use_default_port)
                connection_string_builder.Port = (uint)server_port;
            connection_string_builder.UserID = username_processed;
            connection_string_builder.Database = database_processed;
            connection_string_builder.Password = password_processed;
            // The builder quotes values that contain separators such as ';'. A password or name
            // taken from a field therefore cannot add extra connection string keys.
            String connectionString = connection_string_builder.ConnectionString;
            // The connection field is replaced on each run and disposed when this block ends, so
            // it is usable only inside the block.
            using (connection = new MySqlConnection())
            using (MySqlCommand command = connection.CreateCommand())
            {
                try
                {
                    connection.ConnectionString = connectionString;
                    connection.Open();
                    OutputHandler.SendMessage("Established connection...");
                    //Preprocess SQL: Create parameters for placeholders, and update SQL to insert references to them
                    // by replacing the placeholders
                    string sql_preprocessed = sql_sentence;
                    //Binary file placeholders
                    Regex regex_binaryfile = new Regex(GenericConstants.binaryfile_field_placeholder_match_regex);
                    // Each matched placeholder becomes a new command parameter, and the SQL gets
                    // that parameter's name in its place, so the value is sent apart from the
                    // statement text. Binary file and blob placeholders are handled before regular
                    // field placeholders. The plain text pass runs last, on whatever the three
                    // patterns left.
                    sql_preprocessed = regex_binaryfile.Replace(sql_preprocessed, m => this.PreprocessMySQL_AddBinarySqlParameter(command,
                        m.Groups[GenericConstants.binaryfile_field_placeholder_group_name].Value, EmailProcessor.email_being_processed.fields));
                    //Blob field placeholders
                    Regex regex_blob = new Regex(GenericConstants.blob_field_placeholder_match_regex);
                    // Blob placeholders read the same group as regular fields and are bound as
                    // text, not as file bytes.
                    sql_preprocessed = regex_blob.Replace(sql_preprocessed, m => this.PreprocessMySQL_AddSqlParameter(command,
                        m.Groups[GenericConstants.text_or_file_field_placeholder_group_name].Value, EmailProcessor.email_being_processed.fields));
                    //Regular field placeholders
                    Regex regex_field = new Regex(GenericConstants.field_placeholder_match_regex);
                    sql_preprocessed = regex_field.Replace(sql_preprocessed, m => this.PreprocessMySQL_AddSqlParameter(command,
                        m.Groups[GenericConstants.text_or_file_field_placeholder_group_name].Value, EmailProcessor.email_being_processed.fields));
                    //Replace other occurrences of placeholders
                    sql_preprocessed = ReplacePlaceHoldersWithFieldValues(sql_preprocessed, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);
                    //Actually set the assemblage SQL
                    command.CommandText = sql_preprocessed;
                    OutputHandler.SendMessage("Ready to execute query...");
                    // The log shows the original sentence with values written inline, not the
                    // parameterised text that is executed. Texts up to 2000 characters are logged
                    // whole; a 2500 character text shows its first 2000 followed by " [...]".
                    string sql_output = ReplacePlaceHoldersWithFieldValues(this.sql_sentence, EmailProcessor.email_being_processed.fields);
                    if (sql_output.Length < 2001)
                        OutputHandler.SendMessage(sql_output);
                    else
                        OutputHandler.SendMessage(sql_output.Substring(0, 2000) + " [...]");
                    //Other differences from ODBC: Requires more specific handling of select commands
                    if (this.ContainIgnoringCase(command.CommandText, "SELECT", StringComparison.OrdinalIgnoreCase))
                    {
                        // Any statement containing SELECT anywhere, in any case, takes the reader
                        // path. That includes INSERT ... SELECT and a name such as selected_id.
                        MySqlDataReader rdr = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                        if (rdr.HasRows == false)
                        {
                            OutputHandler.SendMessage("");
                            OutputHandler.SendMessage("Query did not get any rows, nothing was extracted from server");
                        }
                        else
                        {
                            uint number_extracted_rows = 0;
                            FieldValueList extracted_fields = new FieldValueList();
                            // Values from every row are appended under their column name, in row
                            // order. Three rows with columns id and name give id and name three
                            // values each. DBNull becomes an empty string through ToString.
                            while (rdr.Read())
                            {
                                number_extracted_rows++;
                                for (int n = 0; n < rdr.FieldCount; n++)
                                {
                                    String field_name = rdr.GetName(n);
                                    String field_value = rdr.GetValue(n).ToString();
                                    extracted_fields.AddValue(field_name, field_value);
                                }
                            }
                            // Fields are written back only after all rows are read, so the email's
                            // fields are untouched if reading throws midway.
                            foreach (string field_name in extracted_fields.GetFieldNames())
                                EmailProcessor.email_being_processed.fields.SetValues(field_name, extracted_fields.GetValues(field_name));
                            OutputHandler.SendMessage("");
                            if (number_extracted_rows == 1)
                                OutputHandler.SendMessage("Query returned 1 row:");
                            else
                                OutputHandler.SendMessage("Query returned " + number_extracted_rows.ToString() + " rows:");
                            OutputHandler.SendMessage("OK, extracted the fields:");
                            OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, extracted_fields, null, EmailProcessor.email_being_processed);
                        }
                    }
                    else
                    {
                        //Execute the sql in the command
                        int rows_affected = command.ExecuteNonQuery();
                        FieldValueList extracted_fields = new FieldValueList();
                        extracted_fields.AddValue("affected_rows", rows_affected.ToString());
                        OutputHandler.SendMessage("");
                        OutputHandler.SendMessage("OK, affected records in server:");
                        OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields,
                            extracted_fields, null, EmailProcessor.email_being_processed);
                        // Removed first so that AddValue leaves exactly one count from this run
                        // instead of adding to an earlier value.
                        if (EmailProcessor.email_being_processed.fields.ContainsFieldName("affected_rows"))
                            EmailProcessor.email_being_processed.fields.RemoveField("affected_rows");
                        EmailProcessor.email_being_processed.fields.AddValue("affected_rows", rows_affected.ToString());
                    }
                }
                catch (Exception e)
                {
                    throw new Exception(e.Message);
                }
                finally
                {
                    // Close failures are swallowed so they cannot replace an exception already
                    // thrown from the try block.
                    try
                    {
                        connection.Close();
                    }
                    catch
                    {
                        // ignore if we were not able to close.
                    }
                }
            }
        }

        /// <summary> Determines whether a String contains the specified text </summary>
        /// <param name="source_string"> String that may contain the text. </param>
        /// <param name="suffix_to_find"> String containing the text to look for in source_string </param>
        /// <param name="sc"> StringComparison type to use </param>
        /// <returns>
        ///     true if source_string contains the text, and false otherwise.
        /// </returns>
        private bool ContainIgnoringCase(String source_string, String suffix_to_find, StringComparison sc ) 
        {
            // An empty suffix_to_find makes IndexOf return 0, so it counts as contained.
            return source_string.IndexOf(suffix_to_find, sc) >= 0;
        }

        /// <summary>
        /// This function needs to return a list that contains all the fields that are added
        /// by the action.
        /// </summary>
        public override List<string> ActionGetAddedFields()
        {
            List<string> return_list = new List<string>();
            // Candidate field names are the text between the first SELECT and the first FROM; 6 is
            // the length of "SELECT". With no FROM, FROM before SELECT, or nothing between them,
            // the list is empty.
            int sql_start_i_index = this.sql_sentence.IndexOf("SELECT", StringComparison.OrdinalIgnoreCase);
            int sql_end_i_index = this.sql_sentence.IndexOf("FROM", StringComparison.OrdinalIgnoreCase);
            if (sql_end_i_index < 0 || sql_start_i_index < 0 || sql_end_i_index <= sql_start_i_index + 6 )
                return return_list;
            string sql_query = this.sql_sentence.Substring(sql_start_i_index + 6, sql_end_i_index - sql_start_i_index - 6);
            string[] sql_types_separators = { " ", ",", "(", ")", " ", "´", "`" };
            // Example: "SELECT id, name AS n FROM t" splits into id, name, AS and n. AS is
            // dropped, giving id, name, n. Empty pieces from adjacent separators are skipped
            // below.
            string[] field_candidates_got = sql_query.Split(sql_types_separators, StringSplitOptions.None);
            string[] sql_reserved_words = { "AS", "TOP", "DISTINCT", "UNIQUE", "NVARCHAR", "NVARCHAR2", "VARCHAR", "VARCHAR2",
                "STRING", "INT", "INTEGER" };
            foreach (string got_field_candidate in field_candidates_got)
            {
                string trimmer = got_field_candidate.Trim();
                if (trimmer.Length == 0)
                    continue;
                bool found_reserved_word = false;
                foreach( string reserverd_word in sql_reserved_words)
                {
                    if( trimmer.Equals(reserverd_word, System.StringComparison.OrdinalIgnoreCase))
                    {
                        found_reserved_word = true;
                        break;
                    }
                }
                if (found_reserved_word == false)
                    return_list.Add(trimmer);
            }
            // Distinct uses the default string comparer, so "Id" and "id" both stay.
            List<string> output_after_nouplicate_removal = return_list.Distinct().ToList();
            return output_after_nouplicate_removal;
        }

        /// <summary>Converts a (possibly) tagged parameter to an SQP paramter accepted by MySQL connector, if needed</summary>
        private String PreprocessMySQL_AddBinarySqlParameter(MySqlCommand command, string parameter, FieldValueList field_values)
        {
            // The counter only increases on this object, so every match gets a fresh name, even a
            // repeat of the same field: @sqlp0, @sqlp1 and so on.
            string name = "@sqlp" + this.sql_param_counter++;
            // The placeholder content is resolved to a file path and the whole file is bound as
            // bytes. A missing or unreadable file throws, and RunSpecific catches and rethrows it.
            string parameter_file_location = ReplacePlaceHoldersWithFieldValues(parameter, field_values, FieldValueEncodeType.None);
            MySqlParameter param = command.Parameters.AddWithValue(name, File.ReadAllBytes(parameter_file_location));
            return name;
        }

        /// <summary>Converts a (possibly) tagged parameter to an SQP paramter accepted by MySQL connector, if needed</summary>
        private String PreprocessMySQL_AddSqlParameter(MySqlCommand command, string parameter, FieldValueList field_values)
        {
            string name = "@sqlp" + this.sql_param_counter++;
            // No encoding is applied here, as the value is bound as a parameter rather than placed
            // in the SQL text.
            string parameter_processed = ReplacePlaceHoldersWithFieldValues(parameter, field_values, FieldValueEncodeType.None);
            MySqlParameter param = command.Parameters.AddWithValue(name, parameter_processed);
            return name;
        }

        /// <summary>This function is called when the action has finished being used as part of all currently found emails in an mailbox folder</summary>
        public override void OnFinishedProcessingABatchOfEmailsSpecific() { }

        /// <summary>This function is called when the action has finished being used as part of the processing of an entire email</summary>
        public override void OnFinishedProcessingAnEmailSpecific() { }


        /// <summary>This function is called by the .Dispose() function dependent on which type the object has.
        /// This Specific type handles any cleanup needed for a specific type</summary>
        protected override void DisposeSpecific() { }
    }
}
