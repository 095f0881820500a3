// Stand-in for Google's generated Google.Apis.Sheets.v4 client (no package restores): the small subset an
// action appending rows to a spreadsheet needs, in the generated-client shape over the served Google.Apis
// library (Sheets REST API v4). The API address comes from the appSetting "SheetsApiBaseUri", defaulting to
// Google's.
using System.Collections.Generic;
using System.Configuration;
using Google.Apis.Discovery;
using Google.Apis.Requests;
using Google.Apis.Services;
using Google.Apis.Util;

namespace Google.Apis.Sheets.v4
{
    /// <summary>The Sheets service.</summary>
    public class SheetsService : BaseClientService
    {
        /// <summary>Constructs a new service.</summary>
        public SheetsService(BaseClientService.Initializer initializer) : base(initializer)
        {
            Spreadsheets = new SpreadsheetsResource(this);
            BaseUri = GetEffectiveUri(BaseUriOverride,
                ConfigurationManager.AppSettings["SheetsApiBaseUri"] ?? "https://sheets.googleapis.com/");
            BatchUri = GetEffectiveUri(null, "https://sheets.googleapis.com/batch");
        }

        public override IList<string> Features => new string[0];

        public override string Name => "sheets";

        public override string BaseUri { get; }

        public override string BasePath => "";

        public override string BatchUri { get; }

        public override string BatchPath => "batch";

        /// <summary>Available OAuth 2.0 scopes for use with the Google Sheets API.</summary>
        public class Scope
        {
            /// <summary>See, edit, create, and delete all your Google Sheets spreadsheets.</summary>
            public static string Spreadsheets = "https://www.googleapis.com/auth/spreadsheets";
        }

        /// <summary>Gets the Spreadsheets resource.</summary>
        public virtual SpreadsheetsResource Spreadsheets { get; }
    }

    /// <summary>A base abstract class for Sheets requests.</summary>
    public abstract class SheetsBaseServiceRequest<TResponse> : ClientServiceRequest<TResponse>
    {
        protected SheetsBaseServiceRequest(IClientService service) : base(service)
        {
        }

        /// <summary>Selector specifying which fields to include in a partial response.</summary>
        [RequestParameter("fields", RequestParameterType.Query)]
        public virtual string Fields { get; set; }

        protected override void InitParameters()
        {
            base.InitParameters();
            RequestParameters.Add("fields", new Parameter
            {
                Name = "fields",
                IsRequired = false,
                ParameterType = "query",
                DefaultValue = null,
                Pattern = null,
            });
        }
    }

    /// <summary>The "spreadsheets" collection of methods.</summary>
    public class SpreadsheetsResource
    {
        private readonly IClientService service;

        public SpreadsheetsResource(IClientService service)
        {
            this.service = service;
            Values = new ValuesResource(service);
        }

        /// <summary>Gets the Values resource.</summary>
        public virtual ValuesResource Values { get; }

        /// <summary>The "values" collection of methods.</summary>
        public class ValuesResource
        {
            private readonly IClientService service;

            public ValuesResource(IClientService service)
            {
                this.service = service;
            }

            /// <summary>Appends values to a spreadsheet, after the last row of the table found in the range.</summary>
            public virtual AppendRequest Append(Google.Apis.Sheets.v4.Data.ValueRange body, string spreadsheetId, string range)
            {
                return new AppendRequest(service, body, spreadsheetId, range);
            }

            /// <summary>Appends values to a spreadsheet, after the last row of the table found in the range.</summary>
            public class AppendRequest : SheetsBaseServiceRequest<Google.Apis.Sheets.v4.Data.AppendValuesResponse>
            {
                public AppendRequest(IClientService service, Google.Apis.Sheets.v4.Data.ValueRange body, string spreadsheetId, string range) : base(service)
                {
                    SpreadsheetId = spreadsheetId;
                    Range = range;
                    Body = body;
                    InitParameters();
                }

                /// <summary>The ID of the spreadsheet to update.</summary>
                [RequestParameter("spreadsheetId", RequestParameterType.Path)]
                public virtual string SpreadsheetId { get; private set; }

                /// <summary>The A1 notation of a range to search for a logical table of data.</summary>
                [RequestParameter("range", RequestParameterType.Path)]
                public virtual string Range { get; private set; }

                /// <summary>How the input data should be inserted.</summary>
                [RequestParameter("insertDataOption", RequestParameterType.Query)]
                public virtual System.Nullable<InsertDataOptionEnum> InsertDataOption { get; set; }

                /// <summary>How the input data should be inserted.</summary>
                public enum InsertDataOptionEnum
                {
                    /// <summary>The new data overwrites existing data in the areas it is written.</summary>
                    [StringValue("OVERWRITE")]
                    OVERWRITE = 0,

                    /// <summary>Rows are inserted for the new data.</summary>
                    [StringValue("INSERT_ROWS")]
                    INSERTROWS = 1,
                }

                /// <summary>How the input data should be interpreted.</summary>
                [RequestParameter("valueInputOption", RequestParameterType.Query)]
                public virtual System.Nullable<ValueInputOptionEnum> ValueInputOption { get; set; }

                /// <summary>How the input data should be interpreted.</summary>
                public enum ValueInputOptionEnum
                {
                    /// <summary>Default input value. This value must not be used.</summary>
                    [StringValue("INPUT_VALUE_OPTION_UNSPECIFIED")]
                    INPUTVALUEOPTIONUNSPECIFIED = 0,

                    /// <summary>The values the user has entered will not be parsed and will be stored as-is.</summary>
                    [StringValue("RAW")]
                    RAW = 1,

                    /// <summary>The values will be parsed as if the user typed them into the UI.</summary>
                    [StringValue("USER_ENTERED")]
                    USERENTERED = 2,
                }

                Google.Apis.Sheets.v4.Data.ValueRange Body { get; set; }

                protected override object GetBody() => Body;

                public override string MethodName => "append";

                public override string HttpMethod => "POST";

                public override string RestPath => "v4/spreadsheets/{spreadsheetId}/values/{range}:append";

                protected override void InitParameters()
                {
                    base.InitParameters();
                    RequestParameters.Add("spreadsheetId", new Parameter
                    {
                        Name = "spreadsheetId",
                        IsRequired = true,
                        ParameterType = "path",
                        DefaultValue = null,
                        Pattern = null,
                    });
                    RequestParameters.Add("range", new Parameter
                    {
                        Name = "range",
                        IsRequired = true,
                        ParameterType = "path",
                        DefaultValue = null,
                        Pattern = null,
                    });
                    RequestParameters.Add("insertDataOption", new Parameter
                    {
                        Name = "insertDataOption",
                        IsRequired = false,
                        ParameterType = "query",
                        DefaultValue = null,
                        Pattern = null,
                    });
                    RequestParameters.Add("valueInputOption", new Parameter
                    {
                        Name = "valueInputOption",
                        IsRequired = false,
                        ParameterType = "query",
                        DefaultValue = null,
                        Pattern = null,
                    });
                }
            }
        }

        /// <summary>Applies one or more updates to the spreadsheet.</summary>
        public virtual BatchUpdateRequest BatchUpdate(Google.Apis.Sheets.v4.Data.BatchUpdateSpreadsheetRequest body, string spreadsheetId)
        {
            return new BatchUpdateRequest(service, body, spreadsheetId);
        }

        /// <summary>Applies one or more updates to the spreadsheet.</summary>
        public class BatchUpdateRequest : SheetsBaseServiceRequest<Google.Apis.Sheets.v4.Data.BatchUpdateSpreadsheetResponse>
        {
            public BatchUpdateRequest(IClientService service, Google.Apis.Sheets.v4.Data.BatchUpdateSpreadsheetRequest body, string spreadsheetId) : base(service)
            {
                SpreadsheetId = spreadsheetId;
                Body = body;
                InitParameters();
            }

            /// <summary>The spreadsheet to apply the updates to.</summary>
            [RequestParameter("spreadsheetId", RequestParameterType.Path)]
            public virtual string SpreadsheetId { get; private set; }

            Google.Apis.Sheets.v4.Data.BatchUpdateSpreadsheetRequest Body { get; set; }

            protected override object GetBody() => Body;

            public override string MethodName => "batchUpdate";

            public override string HttpMethod => "POST";

            public override string RestPath => "v4/spreadsheets/{spreadsheetId}:batchUpdate";

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("spreadsheetId", new Parameter
                {
                    Name = "spreadsheetId",
                    IsRequired = true,
                    ParameterType = "path",
                    DefaultValue = null,
                    Pattern = null,
                });
            }
        }

        /// <summary>Returns the spreadsheet at the given ID.</summary>
        public virtual GetRequest Get(string spreadsheetId)
        {
            return new GetRequest(service, spreadsheetId);
        }

        /// <summary>Returns the spreadsheet at the given ID.</summary>
        public class GetRequest : SheetsBaseServiceRequest<Google.Apis.Sheets.v4.Data.Spreadsheet>
        {
            public GetRequest(IClientService service, string spreadsheetId) : base(service)
            {
                SpreadsheetId = spreadsheetId;
                InitParameters();
            }

            /// <summary>The spreadsheet to request.</summary>
            [RequestParameter("spreadsheetId", RequestParameterType.Path)]
            public virtual string SpreadsheetId { get; private set; }

            public override string MethodName => "get";

            public override string HttpMethod => "GET";

            public override string RestPath => "v4/spreadsheets/{spreadsheetId}";

            protected override void InitParameters()
            {
                base.InitParameters();
                RequestParameters.Add("spreadsheetId", new Parameter
                {
                    Name = "spreadsheetId",
                    IsRequired = true,
                    ParameterType = "path",
                    DefaultValue = null,
                    Pattern = null,
                });
            }
        }
    }
}
