using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Runtime.Serialization;
using EmailParserBackendApi.InternalServices;
using System.Data.SqlClient;
using System.IO;
using System.Text.RegularExpressions;

namespace EmailParserBackendApi.Model.Actions
{
    /// <summary>This is action for running an SQL sentence against a Microsoft SQL Server database</summary>
    [Serializable]
    [DataContract]
    public class ActionMsSQL : Action
    {
        /// <summary>Connection string of the database, that can contain placeholders for extracted fields</summary>
        [DataMember]
        public string connection_string { get; set; } = "";
        /// <summary>SQL sentence including possible placeholders with the values of the extracted fields</summary>
        [DataMember]
        public string sql_sentence { get; set; } = "";
        /// <summary>Used during preprocessing of SQL to assign unique variable names to each binding</summary>
        [IgnoreDataMember]
        [XmlIgnore]
        private int sql_param_counter = 0;

        /// <summary>Default constructor</summary>
        public ActionMsSQL() { }

        /// <summary>This function is automatically called after the action object has been deserialized</summary>
        protected override void OnDeserializedSpecific()
        {
            if (this.connection_string == null)
                this.connection_string = "";
            if (this.sql_sentence == null)
                this.sql_sentence = "";
        }

        /// <summary>This function is ran when the action should be executed</summary>
        protected override void RunSpecific()
        {
            string connection_string_processed = this.ReplacePlaceHoldersWithFieldValues(this.connection_string, EmailProcessor.email_being_processed.fields);
            if (connection_string_processed.Length == 0)
                throw new Exception("Must supply a connection string to connect to the SQL Server database");
            using (SqlConnection connection = new SqlConnection())
            using (SqlCommand command = BuildCommand(connection))
            {
                connection.ConnectionString = connection_string_processed;
                OutputHandler.SendMessage("Ready to execute query...");
                string sql_output = ReplacePlaceHoldersWithFieldValues(this.sql_sentence, EmailProcessor.email_being_processed.fields);
                if (sql_output.Length < 2001)
                    OutputHandler.SendMessage(sql_output);
                else
                    OutputHandler.SendMessage(sql_output.Substring(0, 2000) + " [...]");
                OutputHandler.SendMessage("Attempting to connect to SQL Server...");
                connection.Open();
                OutputHandler.SendMessage("Established connection...");
                if (command.CommandText.IndexOf("SELECT", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    SqlDataReader rdr = command.ExecuteReader(System.Data.CommandBehavior.CloseConnection);
                    if (rdr.HasRows == false)
                    {
                        OutputHandler.SendMessage("Query did not get any rows, nothing was extracted from server");
                    }
                    else
                    {
                        FieldValueList extracted_fields = new FieldValueList();
                        while (rdr.Read())
                        {
                            for (int n = 0; n < rdr.FieldCount; n++)
                                extracted_fields.AddValue(rdr.GetName(n), rdr.GetValue(n).ToString());
                        }
                        foreach (string field_name in extracted_fields.GetFieldNames())
                            EmailProcessor.email_being_processed.fields.SetValues(field_name, extracted_fields.GetValues(field_name));
                        OutputHandler.SendMessage("OK, extracted the fields:");
                        OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, extracted_fields, null, EmailProcessor.email_being_processed);
                    }
                }
                else
                {
                    int rows_affected = command.ExecuteNonQuery();
                    FieldValueList extracted_fields = new FieldValueList();
                    extracted_fields.AddValue("affected_rows", rows_affected.ToString());
                    OutputHandler.SendMessage("OK, affected records in server:");
                    OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, extracted_fields, null, EmailProcessor.email_being_processed);
                    EmailProcessor.email_being_processed.fields.SetValue("affected_rows", rows_affected.ToString());
                }
            }
        }

        /// <summary>Builds the command of the SQL sentence, with a query parameter for each file, blob and
        /// parameter placeholder and the other placeholders replaced by the field values</summary>
        public SqlCommand BuildCommand(SqlConnection connection)
        {
            SqlCommand command = connection.CreateCommand();
            FieldValueList field_values = EmailProcessor.email_being_processed.fields;
            string sql_preprocessed = new Regex(GenericConstants.binaryfile_field_placeholder_match_regex).Replace(this.sql_sentence, m => AddSqlParameter(command,
                File.ReadAllBytes(ReplacePlaceHoldersWithFieldValues(m.Groups[GenericConstants.binaryfile_field_placeholder_group_name].Value, field_values))));
            sql_preprocessed = new Regex(GenericConstants.blob_field_placeholder_match_regex).Replace(sql_preprocessed, m => AddSqlParameter(command,
                ReplacePlaceHoldersWithFieldValues(m.Groups[GenericConstants.text_or_file_field_placeholder_group_name].Value, field_values)));
            sql_preprocessed = new Regex(GenericConstants.field_placeholder_match_regex).Replace(sql_preprocessed, m => AddSqlParameter(command,
                ReplacePlaceHoldersWithFieldValues(m.Groups[GenericConstants.text_or_file_field_placeholder_group_name].Value, field_values)));
            command.CommandText = ReplacePlaceHoldersWithFieldValues(sql_preprocessed, field_values);
            return command;
        }

        /// <summary>Adds a query parameter with the given value and returns its name</summary>
        private string AddSqlParameter(SqlCommand command, object value)
        {
            string name = "@sqlp" + this.sql_param_counter++;
            command.Parameters.AddWithValue(name, value);
            return name;
        }

        /// <summary>
        /// This function needs to return a list that contains all the fields that are added
        /// by the action.
        /// </summary>
        public override List<string> ActionGetAddedFields()
        {
            return new List<string>() { "affected_rows" };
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
