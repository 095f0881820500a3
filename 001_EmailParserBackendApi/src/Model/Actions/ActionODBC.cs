using System;
using System.Collections.Generic;
using System.Linq;
using EmailParserBackendApi.Model.Fields;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using EmailParserBackendApi.InternalServices;
using System.Data.Odbc;

namespace EmailParserBackendApi.Model.Actions
{
    /// <summary>This is action for querying a ODBC connection</summary>
    [Serializable]
    [DataContract]
    public class ActionODBC : Action
    {
        /// <summary>Tells the name of the ODBC DSN to use in the connetion</summary>
        [DataMember]
        public string odbc_dsn { get; set; } = "";
        /// <summary>An SQL query that can contain placehodlers for extracted fields</summary>
        [DataMember]
        public string sql_statement { get; set; } = "";

        /// <summary> Default constructor </summary>
        public ActionODBC() { }

        /// <summary>This function is automatically called after the action object has been deserialized</summary>
        protected override void OnDeserializedSpecific()
        {
            // The serializer skips initializers, and RunSpecific reads Length on both strings.
            if (this.odbc_dsn == null)
                this.odbc_dsn = "";
            if (this.sql_statement == null)
                this.sql_statement = "";
        }

        /// <summary>This function is ran when the action should be executed</summary>
        protected override void RunSpecific()
        {
            // An empty DSN stops the run before any connection is attempted.
            if (this.odbc_dsn.Length == 0)
                throw new Exception("Must supply an ODBC DSN to connect to");
            OutputHandler.SendMessage("Attempting to connect using ODBC using DSN...");
            // Only the DSN name is given. User, password and driver settings come from the DSN
            // itself.
            this.current_odbc_connection = new OdbcConnection("dsn=" + this.odbc_dsn);
            try
            {
                this.current_odbc_connection.Open();
            }
            catch (Exception e)
            {
                //This message can indicate the target ODBC connection is 32 bit. If so guide the user 
                if (e.Message.Contains("Specified driver could not be loaded"))
                    throw new Exception("ODBC connection used is 32 bit, most likely a workinstance of email parser was active when " +
                        "ODBC connection configuration was last time done. Close all instances of email parser, then configure again");
                else
                    throw;
            }
            //Clone the field variables so we can automatically escape single quotes in them
            FieldValueList value_copies_with_apostrophe_sql_conform = new FieldValueList();
            // Values go straight into the SQL text, so each single quote is doubled to keep string
            // literals closed: O'Brien becomes O''Brien. The [[fn]], [[blob]] and [[sqlp]] tags
            // are rewritten into plain labels, so the resulting SQL carries none of them.
            foreach( string field_name in EmailProcessor.email_being_processed.fields.GetFieldNames() )
            {
                List<string> field_values = new List<string>();
                foreach (string got_value in EmailProcessor.email_being_processed.fields.GetValues(field_name))
                {
                    string value_to_add = got_value;
                    value_to_add = value_to_add.Replace("'", "''");
                    value_to_add = value_to_add.Replace("[[fn]]", "Fileatach: ");
                    value_to_add = value_to_add.Replace("[[blob]]", "BASE64: ");
                    value_to_add = value_to_add.Replace("[[sqlp]]", "Replace_parameter_");
                    field_values.Add(value_to_add);
                }
                // The work is done on copies, so the email's own field values keep their original
                // quotes.
                value_copies_with_apostrophe_sql_conform.SetValues(field_name, field_values);
            }
            string sql_statement_processed = this.ReplacePlaceHoldersWithFieldValues(this.sql_statement, value_copies_with_apostrophe_sql_conform);
            OutputHandler.SendMessage("Ready to execute query...");
            //Create command
            OdbcCommand cmd = new OdbcCommand();
            cmd.CommandText = sql_statement_processed;
            cmd.Connection = this.current_odbc_connection;
            // Statements under 1000 characters are logged whole. Longer ones show the first 999
            // characters and " [...]".
            if (sql_statement_processed.Length < 1000)
                OutputHandler.SendMessage(sql_statement_processed);
            else
                OutputHandler.SendMessage(sql_statement_processed.Substring(0, 999) + " [...]");
            // Any statement containing SELECT anywhere, in any case, takes the reader path.
            if (this.ContainIgnoringCase(cmd.CommandText, "SELECT", StringComparison.OrdinalIgnoreCase))
            {
                // CloseConnection closes the connection when the reader closes. The explicit Close
                // below covers the case where the reader is left open.
                OdbcDataReader rdr = cmd.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                if (rdr.HasRows == false)
                {
                    OutputHandler.SendMessage("Query did not get any rows, nothing was extracted from server");
                }
                else
                {
                    FieldValueList extracted_fields = new FieldValueList();
                    // Every row's values are appended under their column name, so a column in five
                    // rows gives that field five values in row order.
                    while (rdr.Read())
                    {
                        for (int n = 0; n < rdr.FieldCount; n++)
                        {
                            String field_name = rdr.GetName(n);
                            String field_value = rdr.GetValue(n).ToString();
                            extracted_fields.AddValue(field_name, field_value);
                        }
                    }
                    // Fields are written back only after the last row is read.
                    foreach( string field_name in extracted_fields.GetFieldNames() )
                        EmailProcessor.email_being_processed.fields.SetValues(field_name, extracted_fields.GetValues(field_name));
                    OutputHandler.SendMessage("OK, extracted the fields:");
                    OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, extracted_fields, null, EmailProcessor.email_being_processed);
                }
                this.current_odbc_connection.Close();
            }
            else
            {
                //Execute the sql in the command
                int rows_affected = cmd.ExecuteNonQuery();
                OutputHandler.SendMessage("OK, affected records in server:");
                this.current_odbc_connection.Close();
            }
        }

        /// <summary> Determines whether a String contains the specified text </summary>
        /// <param name="source_string"> String that may contain the text. </param>
        /// <param name="suffix_to_find"> String containing the text to look for in source_string </param>
        /// <param name="sc"> StringComparison type to use </param>
        /// <returns>
        ///     true if source_string contains the text, and false otherwise.
        /// </returns>
        private bool ContainIgnoringCase(String source_string, String suffix_to_find, StringComparison sc) 
        {
            return source_string.IndexOf(suffix_to_find, sc) >= 0;
        }

        /// <summary>
        /// This function needs to return a list that contains all the fields that are added
        /// by the action.
        /// </summary>
        public override List<string> ActionGetAddedFields()
        {
            List<string> return_list = new List<string>();
            // This derives column names the same way as the MySQL action. It takes the text
            // between the first SELECT and the first FROM and splits it on spaces, commas,
            // brackets and backticks. Type words and AS are removed and duplicates dropped.
            int sql_start_i_index = this.sql_statement.IndexOf("SELECT", StringComparison.OrdinalIgnoreCase);
            int sql_end_i_index = this.sql_statement.IndexOf("FROM", StringComparison.OrdinalIgnoreCase);
            if (sql_end_i_index < 0 || sql_start_i_index < 0 || sql_end_i_index <= sql_start_i_index + 6 )
                return return_list;
            string sql_query = this.sql_statement.Substring(sql_start_i_index + 6, sql_end_i_index - sql_start_i_index - 6);
            string[] sql_types_separators = { " ", ",", "(", ")", " ", "´", "`" };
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
            List<string> output_after_nouplicate_removal = return_list.Distinct().ToList();
            return output_after_nouplicate_removal;
        }

        /// <summary>This function is called when the action has finished being used as part of all currently found emails in an mailbox folder</summary>
        public override void OnFinishedProcessingABatchOfEmailsSpecific() { }

        /// <summary>This function is called when the action has finished being used as part of the processing of an entire email</summary>
        public override void OnFinishedProcessingAnEmailSpecific() { }

        /// <summary>This function is called by the .Dispose() function dependent on which type the object has.
        /// This Specific type handles any cleanup needed for a specific type</summary>
        protected override void DisposeSpecific() { }

        /// <summary>Odbc connection objecct used during execution</summary>
        [XmlIgnore]
        [IgnoreDataMember]
        private System.Data.Odbc.OdbcConnection current_odbc_connection;
    }
}
