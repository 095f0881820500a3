using System.Collections.Generic;
using System.IO;
using System.Linq;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Actions;
using OfficeOpenXml;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// The Excel action (EPPlus 4.5): each email appends its rows below the last used row of the
    /// sheet, in a new or an existing workbook.
    /// </summary>
    public class ExcelActionTests
    {
        readonly string folder;

        public ExcelActionTests()
        {
            TestEnvironment.EnsureInitialized();
            folder = TestEnvironment.NewFolder("excel");
        }

        static Email NewEmail(string customer, string total, params string[] items)
        {
            Email email = new Email();
            email.fields.SetValue("$customer", customer);
            email.fields.SetValue("$total", total);
            email.fields.SetValues("$items", items.ToList());
            return email;
        }

        // Runs the action on the email as the pipeline does and returns the output it printed, as text.
        static string Run(ActionExcel action, Email email)
        {
            ulong last_output = OutputHandler.GetLastKnownOutputId();
            EmailProcessor.email_being_processed = email;
            try
            {
                action.Run();
            }
            finally
            {
                EmailProcessor.email_being_processed = null;
            }
            return System.Net.WebUtility.HtmlDecode(string.Join("\n", OutputHandler.GetOutput(last_output).Select(x => x.Item2)));
        }

        static ActionExcel NewAction(string path, string sheet)
        {
            return new ActionExcel { excel_file_path = path, excel_sheet_name = sheet, columns = new List<string> { "$customer", "$total", "$items" } };
        }

        static List<string[]> ReadSheet(string path, string sheet)
        {
            using (ExcelPackage package = new ExcelPackage(new FileInfo(path)))
            {
                ExcelWorksheet worksheet = package.Workbook.Worksheets[sheet];
                List<string[]> rows = new List<string[]>();
                if (worksheet.Dimension == null)
                    return rows;
                for (int row = 1; row <= worksheet.Dimension.End.Row; row++)
                    rows.Add(Enumerable.Range(1, worksheet.Dimension.End.Column).Select(col => worksheet.Cells[row, col].Text).ToArray());
                return rows;
            }
        }

        [Fact]
        public void RowsOfSeveralEmailsAreAppendedToANewWorkbook()
        {
            string path = Path.Combine(folder, "orders.xlsx");
            ActionExcel action = NewAction(path, "Orders");

            string output = Run(action, NewEmail("Ann", "12.50", "pen", "ink"));
            Assert.Contains("Here is the data that was added", output);
            Run(action, NewEmail("Bob", "7", "paper"));

            // A field with several values gives several rows; the shorter columns are padded.
            Assert.Equal(new[] { new[] { "Ann", "12.50", "pen" }, new[] { "", "", "ink" }, new[] { "Bob", "7", "paper" } }, ReadSheet(path, "Orders"));
        }

        [Fact]
        public void AnExistingWorkbookKeepsItsRowsAndSheetsAndAMissingSheetIsAdded()
        {
            string path = Path.Combine(folder, "existing.xlsm");
            using (ExcelPackage package = new ExcelPackage(new FileInfo(path)))
            {
                ExcelWorksheet orders = package.Workbook.Worksheets.Add("Orders");
                orders.Cells[1, 1].Value = "Customer";
                orders.Cells[1, 2].Value = "Total";
                orders.Cells[1, 3].Value = "Item";
                package.Workbook.Worksheets.Add("Notes").Cells[1, 1].Value = "kept";
                package.Save();
            }

            Run(NewAction(path, "Orders"), NewEmail("Ann", "12.50", "pen"));
            Run(NewAction(path, "Orders"), NewEmail("Bob", "7", "paper"));
            Run(NewAction(path, "Returns"), NewEmail("Cid", "3", "cap"));

            Assert.Equal(new[] { new[] { "Customer", "Total", "Item" }, new[] { "Ann", "12.50", "pen" }, new[] { "Bob", "7", "paper" } }, ReadSheet(path, "Orders"));
            Assert.Equal(new[] { new[] { "kept" } }, ReadSheet(path, "Notes"));
            Assert.Equal(new[] { new[] { "Cid", "3", "cap" } }, ReadSheet(path, "Returns"));
        }

        [Theory]
        [InlineData("orders.xls", "Orders", true, "File extension should be either of the following")]
        [InlineData("orders.xlsx", " ", true, "Invalid empty sheet name.")]
        [InlineData("orders.xlsx", "Orders", false, "You must specify at least one column.")]
        // An empty path fails in Path.GetFullPath, before the empty-path check.
        [InlineData(" ", "Orders", true, " is not a valid path.")]
        public void AWrongSettingIsReportedAndNoFileIsWritten(string file, string sheet, bool with_columns, string error)
        {
            ActionExcel action = NewAction(file.Trim().Length == 0 ? file : Path.Combine(folder, file), sheet);
            if (!with_columns)
                action.columns.Clear();

            string output = Run(action, NewEmail("Ann", "1", "pen"));

            Assert.Contains("Error: " + error, output);
            Assert.Empty(Directory.GetFiles(folder));
        }
    }
}
