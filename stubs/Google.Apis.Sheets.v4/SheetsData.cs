// Stand-in for Google's generated Google.Apis.Sheets.v4.Data namespace (no package restores): the schema
// members an action appending rows to a spreadsheet needs, with the Sheets REST API v4 JSON names.
using System.Collections.Generic;
using Google.Apis.Requests;
using Newtonsoft.Json;

namespace Google.Apis.Sheets.v4.Data
{
    /// <summary>Adds a new sheet.</summary>
    public class AddSheetRequest : IDirectResponseSchema
    {
        /// <summary>The properties the new sheet should have.</summary>
        [JsonProperty("properties")]
        public virtual SheetProperties Properties { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>The result of adding a sheet.</summary>
    public class AddSheetResponse : IDirectResponseSchema
    {
        /// <summary>The properties of the newly added sheet.</summary>
        [JsonProperty("properties")]
        public virtual SheetProperties Properties { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>The response when updating a range of values in a spreadsheet.</summary>
    public class AppendValuesResponse : IDirectResponseSchema
    {
        /// <summary>The spreadsheet the updates were applied to.</summary>
        [JsonProperty("spreadsheetId")]
        public virtual string SpreadsheetId { get; set; }

        /// <summary>The range (in A1 notation) of the table that values are being appended to.</summary>
        [JsonProperty("tableRange")]
        public virtual string TableRange { get; set; }

        /// <summary>Information about the updates that were applied.</summary>
        [JsonProperty("updates")]
        public virtual UpdateValuesResponse Updates { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>The request for updating any aspect of a spreadsheet.</summary>
    public class BatchUpdateSpreadsheetRequest : IDirectResponseSchema
    {
        /// <summary>A list of updates to apply to the spreadsheet.</summary>
        [JsonProperty("requests")]
        public virtual IList<Request> Requests { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>The reply for batch updating a spreadsheet.</summary>
    public class BatchUpdateSpreadsheetResponse : IDirectResponseSchema
    {
        /// <summary>The reply of the updates, in the order of the requests.</summary>
        [JsonProperty("replies")]
        public virtual IList<Response> Replies { get; set; }

        /// <summary>The spreadsheet the updates were applied to.</summary>
        [JsonProperty("spreadsheetId")]
        public virtual string SpreadsheetId { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>A single kind of update to apply to a spreadsheet.</summary>
    public class Request : IDirectResponseSchema
    {
        /// <summary>Adds a sheet.</summary>
        [JsonProperty("addSheet")]
        public virtual AddSheetRequest AddSheet { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>A single response from an update.</summary>
    public class Response : IDirectResponseSchema
    {
        /// <summary>A reply from adding a sheet.</summary>
        [JsonProperty("addSheet")]
        public virtual AddSheetResponse AddSheet { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>A sheet in a spreadsheet.</summary>
    public class Sheet : IDirectResponseSchema
    {
        /// <summary>The properties of the sheet.</summary>
        [JsonProperty("properties")]
        public virtual SheetProperties Properties { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>Properties of a sheet.</summary>
    public class SheetProperties : IDirectResponseSchema
    {
        /// <summary>The ID of the sheet.</summary>
        [JsonProperty("sheetId")]
        public virtual int? SheetId { get; set; }

        /// <summary>The name of the sheet.</summary>
        [JsonProperty("title")]
        public virtual string Title { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>Resource that represents a spreadsheet.</summary>
    public class Spreadsheet : IDirectResponseSchema
    {
        /// <summary>Overall properties of a spreadsheet.</summary>
        [JsonProperty("properties")]
        public virtual SpreadsheetProperties Properties { get; set; }

        /// <summary>The sheets that are part of a spreadsheet.</summary>
        [JsonProperty("sheets")]
        public virtual IList<Sheet> Sheets { get; set; }

        /// <summary>The ID of the spreadsheet.</summary>
        [JsonProperty("spreadsheetId")]
        public virtual string SpreadsheetId { get; set; }

        /// <summary>The url of the spreadsheet.</summary>
        [JsonProperty("spreadsheetUrl")]
        public virtual string SpreadsheetUrl { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>Properties of a spreadsheet.</summary>
    public class SpreadsheetProperties : IDirectResponseSchema
    {
        /// <summary>The title of the spreadsheet.</summary>
        [JsonProperty("title")]
        public virtual string Title { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>The response when updating a range of values in a spreadsheet.</summary>
    public class UpdateValuesResponse : IDirectResponseSchema
    {
        /// <summary>The range (in A1 notation) that updates were applied to.</summary>
        [JsonProperty("updatedRange")]
        public virtual string UpdatedRange { get; set; }

        /// <summary>The number of rows where at least one cell in the row was updated.</summary>
        [JsonProperty("updatedRows")]
        public virtual int? UpdatedRows { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }

    /// <summary>Data within a range of the spreadsheet.</summary>
    public class ValueRange : IDirectResponseSchema
    {
        /// <summary>The major dimension of the values ("ROWS" or "COLUMNS").</summary>
        [JsonProperty("majorDimension")]
        public virtual string MajorDimension { get; set; }

        /// <summary>The range the values cover, in A1 notation.</summary>
        [JsonProperty("range")]
        public virtual string Range { get; set; }

        /// <summary>The data that was read or to be written; an array of arrays, the outer array representing rows.</summary>
        [JsonProperty("values")]
        public virtual IList<IList<object>> Values { get; set; }

        /// <summary>The ETag of the item.</summary>
        public virtual string ETag { get; set; }
    }
}
