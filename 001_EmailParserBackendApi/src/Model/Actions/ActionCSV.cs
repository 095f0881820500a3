/*
 * Appends the current email's field values as rows to a CSV file whose path is built from field
 * placeholders and environment variables. RunSpecific validates the path and the column list,
 * opens the file for appending and gathers each configured column's values. It pads shorter
 * columns with empty strings and transposes them into one row per value index. The rows are quoted
 * where needed, shown as a table through OutputHandler and written, and the file is then closed;
 * OnFinishedProcessingABatchOfEmailsSpecific closes it again in case a run left it open.
 */
using EmailParserBackendApi.Model.Items;
using EmailParserBackendApi.Model.Sources;
using EmailParserBackendApi.Model.Sources.Inboxes;
using EmailParserBackendApi.InternalServices;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Serialization;





namespace EmailParserBackendApi.Model.Actions
{

    [Serializable]
    [DataContract]

    public class ActionCSV : Action
    {
        /// <summary>
        /// These hold the open file and its writer between OpenCSVFile and CloseCSVFile; they are
        /// not serialized and are null whenever no file is open.
        /// </summary>
        [NonSerialized]
        [IgnoreDataMember]
        [XmlIgnore]
        private FileStream csvFileStream;

        [NonSerialized]
        [IgnoreDataMember]
        [XmlIgnore]
        private StreamWriter csvFileStreamWrite;

        public ActionCSV() : base()
        {
            // This is the default for a newly created action; deserialization bypasses
            // constructors, so OnDeserializedSpecific makes up for it.
            columns = new List<string>();
        }

        [DataMember]
        public string csv_file_path { get; set; }

        /// <summary>
        /// Each entry is a field name or expression handed to GetAvailableNumberOfValues and
        /// GetValues, and list order gives column order.
        /// </summary>
        [DataMember]
        public List<string> columns { get; set; }

        [DataMember]
        public char separator { get; set; }



        // any code after this point will be executed after the action has been deserialized from XML:
        protected override void OnDeserializedSpecific()
        {
            if (csv_file_path == null)
                csv_file_path = "";
            if (columns == null)
                columns = new List<string>();
            // A char with code 0 means no separator was stored, so the comma becomes the default.
            if (separator == 0)
              separator = ',';

        }

        protected override void RunSpecific()
        {
            string fullPathToFileReplaced = GetFileToUploadNameFromPath();

            if (fullPathToFileReplaced.Trim().Length == 0)
                throw new Exception("The file path to write CSV to is empty.");

            // Requires the path to end in a dot plus 2 to 6 word characters: 'out.csv' passes,
            // while 'out' or 'out.c' is rejected.
            bool r = Regex.IsMatch(fullPathToFileReplaced, @"\.\w{2,6}$", RegexOptions.IgnoreCase);
            if ( r == false)
                throw new Exception("The file path to write does not contain a valid path with a file name.");

            if (columns.Count() == 0)
                throw new Exception("There should be at least one column configured in the action.");


            OutputHandler.SendMessage("Storing the fields in the CSV file <a href=\"" + System.Net.WebUtility.UrlEncode(fullPathToFileReplaced) + "\">" + System.Net.WebUtility.HtmlEncode(fullPathToFileReplaced) + "</a><br>And the fields being stored are the following:", OutputHandler.MessageType.general, null, null, null, -1, "", true);

            // The file is opened before values are gathered, so a file that cannot be opened stops
            // the run before any rows are built.
            OpenCSVFile(fullPathToFileReplaced);

            List<List<string>> field_values_for_each_column = new List<List<string>>();
            // This first pass finds the largest number of values any column has, which the second
            // pass uses for padding.
            int max_number_of_values_found = 0;
            int values_count;
            foreach (string column_name_or_expression in columns)
            {
                values_count = EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields.GetAvailableNumberOfValues(column_name_or_expression);
                if (values_count > max_number_of_values_found)
                    max_number_of_values_found = values_count;
            }


            foreach (string column_name_or_expression in columns)
            {
                values_count = EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields.GetAvailableNumberOfValues(column_name_or_expression);
                List<string> column_values = new List<string>();
                column_values.AddRange(EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields.GetValues(column_name_or_expression));

                // For example, if column A has a1 and a2 and column B has only b1, B gets one
                // empty string, so both lists have two entries and the rows become 'a1,b1' and
                // 'a2,'.
                if(values_count < max_number_of_values_found)
                {
                    for (int i = 0; i < max_number_of_values_found - values_count; i++)
                    {
                        column_values.Add("");
                    }
                }
                field_values_for_each_column.Add(column_values);
            }

            StringBuilder resulting_csv = new StringBuilder();

            // Because every column has the same length, arr2 has one row per value index and one
            // cell per column; if no column has any values, it has no rows and nothing is
            // appended.
            string[][] arr2 = TransposeRowsAndColumns(field_values_for_each_column);
            foreach(string[] line in arr2)
            {
                int number_of_columns = line.Count();
                for (int i = 0; i < number_of_columns; i++)
                {
                    try
                    {
                        string value = line[i];
                        // A cell holding the separator, a double quote, CR or LF is wrapped in
                        // quotes with inner quotes doubled, so a,b becomes "a,b"; null cells
                        // append nothing.
                        if (value != null && (value.IndexOf(separator) >= 0 || value.IndexOfAny(new char[] { '"', '\r', '\n' }) >= 0))
                            value = "\"" + value.Replace("\"", "\"\"") + "\"";
                        // The separator goes only between cells, and no header row is ever
                        // written.
                        if (i != number_of_columns - 1)
                            resulting_csv.Append(value).Append(separator);
                        else
                            resulting_csv.Append(value);
                    } catch
                    {
                        resulting_csv.Append(separator);
                    }    
                }
                // Each row ends with Environment.NewLine, so line endings follow the host
                // platform.
                resulting_csv.Append(Environment.NewLine);
            }

            // output to system
            try
            {

                // Display failures are swallowed so they cannot stop the CSV write below.
                OutputHandler.SendMessage("Parsed fields that have been extracted (in a proper table):", OutputHandler.MessageType.general, field_value_list: null, value_table: null, email_to_show: null, related_item_id: -1, related_item_name: "");


                OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, field_value_list: null, value_table: arr2, email_to_show: null, related_item_id: -1, related_item_name: "");

            }
            catch
            {
            }

            // output to csv
            try
            {
                // Text may stay buffered in the writer until CloseCSVFile closes it.
                csvFileStreamWrite.Write(resulting_csv.ToString());
            }
            catch(Exception e)
            {
                // Only a failure whose inner exception mentions 'Stream was not readable' is
                // reported as a message, after which the run returns with the file still open for
                // the batch-finished hook to close. Any other failure is rethrown with its stack
                // intact.
                if (e.InnerException != null)
                {
                    if (e.InnerException.Message.Contains("Stream was not readable"))
                    {
                        OutputHandler.SendMessage("The file appears to have the wrong format or the file is empty. Please check that the path is correct and points to a CSV file that can be loaded by Excel.", OutputHandler.MessageType.error, field_value_list: null, value_table: null, email_to_show: null, related_item_id: -1, related_item_name: "");
                        return;
                    }
                }
                throw;
            }

            
                CloseCSVFile();


        }

        private string GetFileToUploadNameFromPath()
        {
            // Placeholders are filled with field values as returned by
            // ActionAttachmentSaver.get_field_values_as_folder_names, %VAR% environment variables
            // are expanded next, and the result is finally made absolute against the current
            // directory.
            string fullPathToFileReplaced = System.Environment.ExpandEnvironmentVariables(ReplacePlaceHoldersWithFieldValues(csv_file_path.Trim(),
                                                                                                                                                    ActionAttachmentSaver.get_field_values_as_folder_names(EmailParserBackendApi.InternalServices.EmailProcessor.email_being_processed.fields),
                                                                                                                                                    Action.FieldValueEncodeType.None));
            try
            {
                fullPathToFileReplaced = Path.GetFullPath(fullPathToFileReplaced);
            }
            catch
            {
                // Any exception from GetFullPath, such as for an empty path, becomes a single
                // message naming the expanded path.
                throw new Exception(fullPathToFileReplaced + " is not a valid path with a file name.");
            }

            return fullPathToFileReplaced;
        }


        private void OpenCSVFile(string path)
        {

            // The stream is reused only when both objects exist and it is already on this exact
            // path. Because RunSpecific closes the file at its end, reuse happens only after a run
            // left it open.
            if (csvFileStream == null || csvFileStreamWrite == null || csvFileStream.Name.Equals(path) == false)
            {
                CloseCSVFile();

                // OpenOrCreate keeps existing content and creates a missing file; the directory
                // must already exist.
                this.csvFileStream = new FileStream(path, FileMode.OpenOrCreate, FileAccess.ReadWrite);

                // we will always append the data, so we must seek to the end of the file
                long position = csvFileStream.Seek(0, SeekOrigin.End);

                // The stream is already past any existing content, so the UTF-8 writer emits a
                // byte-order mark only into an empty file.
                this.csvFileStreamWrite = new StreamWriter(csvFileStream, Encoding.UTF8);
            }
        }


        // Method to transpose rows and columns
        public string[][] TransposeRowsAndColumns(List<List<string>> arr)
        {
            // Expects a non-empty list whose inner lists are all at least as long as the first;
            // RunSpecific ensures this through its column check and padding.
            int num_rows = arr.Count;
            int num_columns = arr[0].Count;
            string[][] transposedArray = new string[num_columns][];
            for (int i = 0; i < num_columns; ++i)
            {
                transposedArray[i] = new string[num_rows];
                for (int j = 0; j < num_rows; ++j)
                {
                    // Row i takes the i-th value of each column j.
                    transposedArray[i][j] = arr[j][i];
                }
            }
            return transposedArray;
        }



        public override List<string> ActionGetAddedFields()
        {
            return new List<string>();
        }

        public override void OnFinishedProcessingABatchOfEmailsSpecific()
        {
            try
            {
                // Errors are swallowed so that closing at the end of a batch never fails the
                // batch.
                CloseCSVFile();
            }
            catch
            {
            }
        }

        private void CloseCSVFile()
        {
            try
            {
                // The writer is closed first so its buffered text reaches the file. Each step has
                // its own try, so a failure in one does not skip the other, and nulling the fields
                // makes OpenCSVFile open the file anew.
                if (this.csvFileStreamWrite != null)
                {
                    this.csvFileStreamWrite.Close();
                    this.csvFileStreamWrite.Dispose();
                    this.csvFileStreamWrite = null;
                }
            }
            catch
            {
            }

            try
            {
                if (this.csvFileStream != null)
                {
                    this.csvFileStream.Close();
                    this.csvFileStream.Dispose();
                    this.csvFileStream = null;
                }
            }
            catch
            {
            }
        }
        
        public override void OnFinishedProcessingAnEmailSpecific()
        {
        }


    

        override protected void DisposeSpecific()
        {
        }
    }

}
