/*
 * Appends the current email's field values as columns at the bottom of a worksheet in an Excel
 * file, and creates the file or the sheet when either is absent. RunSpecific resolves the path and
 * sheet name from placeholders and checks them. It pads every configured column to the length of
 * the longest one, loads the whole file into memory, writes the block below the last used row,
 * shows it as a table and writes the package back over the file. All data comes from the shared
 * EmailProcessor.email_being_processed, so the action needs an email in progress. A locked file
 * ends the run with an error message instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;

using EmailParserBackendApi.InternalServices;
using System.Net;

using OfficeOpenXml;
using System.Text.RegularExpressions;
using System.IO;

namespace EmailParserBackendApi.Model.Actions
{
    [DataContract]
    [Serializable]
    public class ActionExcel : Action
    {
        public ActionExcel() : base()
        {
            // Starts with no columns, so a new action fails the "at least one column" check until
            // columns are configured.
            columns = new List<string>();
        }

        [DataMember]
        public string excel_file_path { get; set; }

        [DataMember]
        public string excel_sheet_name { get; set; }

        /// <summary>
        /// Field names, one per spreadsheet column, written left to right from column 1 in this
        /// order; a repeated name writes its values again.
        /// </summary>
        [DataMember]
        public List<string> columns { get; set; }

        /// <summary>
        /// DataContract deserialization does not run the constructor, so members missing from
        /// stored settings arrive as null; resetting them lets RunSpecific call Trim and Count
        /// without null checks.
        /// </summary>
        protected override void OnDeserializedSpecific()
        {
            if (excel_file_path == null) { excel_file_path = ""; }
            if (excel_sheet_name == null) { excel_sheet_name = ""; }
            if (columns == null) { columns = new List<string>(); }
        }

        protected override void RunSpecific()
        {
            //1) compute file path
            string excel_file_path_computed = GetComputedExcelFilePath();
            // Unlike the file path, the sheet name is filled from the raw field values, without
            // the folder-name conversion used in GetComputedExcelFilePath.
            string excel_sheet_name_computed = ReplacePlaceHoldersWithFieldValues(excel_sheet_name, EmailProcessor.email_being_processed.fields, FieldValueEncodeType.None);

            //Check
            if (excel_file_path_computed.Trim().Length == 0) { throw new Exception("Invalid empty excel file path."); }
            //check valid file name
            if (!System.Text.RegularExpressions.Regex.IsMatch(excel_file_path_computed, @"(xlsx|xlsm|xltx|xltm)$", RegexOptions.IgnoreCase)) { throw new Exception("File extension should be either of the following: .xlsx .xlsm .xltx .xltm"); }
            // The path must end in one of the four suffixes, in any letter case, and the sheet
            // name must be non-blank after placeholder replacement.
            if (excel_sheet_name_computed == null || excel_sheet_name_computed.Trim().Length == 0) { throw new Exception("Invalid empty sheet name."); }
            if (columns.Count() == 0) { throw new Exception("You must specify at least one column."); }

            // create list of list of values
            List<List<string>> columns_names_and_values = new List<List<string>>();

            //compute the max available number of values
            int max_visible_number_of_values = 0;
            // The first pass finds the longest column, e.g. fields with 3, 1 and 0 values give 3.
            foreach (string column_name_i in columns)
            {
                int number_of_values_i = EmailProcessor.email_being_processed.fields.GetAvailableNumberOfValues(column_name_i);
                if (number_of_values_i > max_visible_number_of_values) { max_visible_number_of_values = number_of_values_i; }
            }
            //compute the columns
            foreach (string column_name_i in columns)
            {
                int number_of_values_i = EmailProcessor.email_being_processed.fields.GetAvailableNumberOfValues(column_name_i);
                List<string> col_i = new List<string>();
                col_i.AddRange(EmailProcessor.email_being_processed.fields.GetValues(column_name_i));
                // Shorter columns are padded with empty strings to max_visible_number_of_values
                // entries; with lengths 3 and 1, the second column gets two blanks. This keeps the
                // block rectangular, which TransposeRowsAndColumns relies on.
                if (number_of_values_i < max_visible_number_of_values)
                {
                    for(int j = 0; j < (max_visible_number_of_values - number_of_values_i); j++)
                    {
                        col_i.Add("");
                    }
                }
                columns_names_and_values.Add(col_i);
            }

            //echo 
            OutputHandler.SendMessage("Processing <a href='" + WebUtility.UrlEncode(excel_file_path_computed) + "'>" + WebUtility.HtmlEncode(excel_file_path_computed) + "</a>", OutputHandler.MessageType.general, null, null, null, -1, "", true);

            //create a memory stream from the original file, so that other processes do not affect this file
            using (MemoryStream memoryStream = new MemoryStream())
            {
                //Copy file content to memory
                using (FileStream fileStream = new FileStream(excel_file_path_computed, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                {
                    // The whole file is copied into memory and its handle is closed, so the
                    // workbook is edited without holding the file open; a missing file is created
                    // empty here.
                    fileStream.CopyTo(memoryStream);
                    fileStream.Close();
                }

                //create the excel package using the memory stream
                using (ExcelPackage excelPackage = new ExcelPackage(memoryStream))
                {
                    //add new worksheet
                    ExcelWorksheet newSheet = excelPackage.Workbook.Worksheets[excel_sheet_name_computed];
                    // Looking up a worksheet by name gives null when no sheet has that name, and
                    // then the sheet is added.
                    if (newSheet == null)//sheet was not there
                    {
                        newSheet = excelPackage.Workbook.Worksheets.Add(excel_sheet_name_computed);
                    }

                    using (newSheet)
                    {
                        //find initial col
                        int initial_col = 0;

                        //find first non used row
                        int initial_row = 1;
                        // Dimension is null for a sheet with no cells. Otherwise writing starts
                        // one row below the last used row of any column, so each run appends a new
                        // block beneath earlier ones.
                        if (newSheet.Dimension != null)
                        { initial_row = newSheet.Dimension.End.Row + 1; }
                        else
                        { initial_row = 1; }

                        //for each column in the setting
                        foreach (List<string> item_i in columns_names_and_values)
                        {
                            // Columns are 1-based, so the first configured field goes to column 1.
                            // Each column restarts at initial_row because row is reset for every
                            // column.
                            initial_col++;

                            //count iterator
                            int row = 0;

                            //for each value in this column
                            foreach (string value_i in item_i)
                            {
                                //add the value in excel                                                                
                                try
                                { newSheet.Cells[initial_row + row++, initial_col].Value = value_i; }
                                catch
                                { newSheet.Cells[initial_row + row++, initial_col].Value = ""; }
                            }
                        }

                        //Send a table to the front end with the values added
                        try
                        {
                            OutputHandler.SendMessage("Here is the data that was added:", OutputHandler.MessageType.general);
                            // The padded columns are transposed so the front end receives one
                            // array per spreadsheet row.
                            OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, null, TransposeRowsAndColumns(columns_names_and_values));
                        }
                        catch
                        {
                        }

                        //Save the memory file
                        try
                        {
                            // Save writes the package into the memory stream it was opened on; the
                            // file on disk is only changed by the rewrite below.
                            excelPackage.Save();

                            //copy memory steam to original file
                            using (FileStream fileStream = new FileStream(excel_file_path_computed, FileMode.OpenOrCreate, FileAccess.ReadWrite))
                            {
                                long fs_pos = fileStream.Seek(0, SeekOrigin.Begin);
                                // Truncating before SaveAs leaves no trailing bytes when the new
                                // workbook is shorter than the old file.
                                fileStream.SetLength(0);//clear the file
                                excelPackage.SaveAs(fileStream);
                                fileStream.Close();
                            }
                        }
                        catch (Exception exc)
                        {
                            // When another program holds the file, the sharing error appears as
                            // the inner exception. That case is reported and the action returns
                            // normally; any other failure is rethrown with its original stack.
                            if (exc.InnerException != null)
                            {
                                if (exc.InnerException.Message.Contains("The process cannot access the file"))
                                {
                                    OutputHandler.SendMessage("Error: You have a lock in your excel file, please close any application using your excel file before running the ACE again.", OutputHandler.MessageType.error);
                                    return;
                                }
                            }
                            throw;
                        }
                        return;
                    }
                }
            }
        }

        private string GetComputedExcelFilePath()
        {
            // Placeholders are filled with field values passed through
            // ActionAttachmentSaver.get_field_values_as_folder_names. Environment variables such
            // as %TEMP% are then expanded, and the path is made absolute against the current
            // directory.
            string excel_file_path_computed = ReplacePlaceHoldersWithFieldValues(excel_file_path.Trim(), ActionAttachmentSaver.get_field_values_as_folder_names(EmailProcessor.email_being_processed.fields), FieldValueEncodeType.None);
            excel_file_path_computed = Environment.ExpandEnvironmentVariables(excel_file_path_computed);
            try
            {
                excel_file_path_computed = Path.GetFullPath(excel_file_path_computed);
            }
            catch
            {
                // Any GetFullPath failure, such as illegal path characters, is replaced by a
                // message naming the resolved path.
                throw new Exception(excel_file_path_computed + " is not a valid path.");
            }
            return excel_file_path_computed;
        }

        /// <summary>
        /// Turns a list of columns into an array of rows, where result[i][j] is the i-th value of
        /// column j. The row count comes from the first column, so the list must be non-empty and
        /// every column at least that long; RunSpecific's column check and padding ensure both.
        /// Example: columns [a,b,c] and [x,"",""] give rows [a,x], [b,""], [c,""].
        /// </summary>
        public string[][] TransposeRowsAndColumns(List<List<string>> arr)
        {
            int numCols = arr.Count;
            int numRows = arr[0].Count;

            string[][] result = new string[numRows][];

            for (int i = 0; i < numRows; i++)
            {
                result[i] = new string[numCols];
                for (int j = 0; j < numCols; j++)
                {
                    result[i][j] = arr[j][i];
                }
            }
            return result;
        }

        public override List<string> ActionGetAddedFields()
        {
            // The action only writes to the workbook, so it adds no email fields.
            return new List<string>();
        }

        public override void OnFinishedProcessingABatchOfEmailsSpecific()
        {
        }

        public override void OnFinishedProcessingAnEmailSpecific()
        {
        }

        protected override void DisposeSpecific()
        {
        }
    }
}
