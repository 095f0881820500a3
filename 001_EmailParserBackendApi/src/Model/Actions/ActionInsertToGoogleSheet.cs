using System;
using System.Collections.Generic;
using System.Configuration;
using System.Linq;
using System.Runtime.Serialization;

using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model.Sources;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Services;
using Google.Apis.Sheets.v4;
using Google.Apis.Sheets.v4.Data;

namespace EmailParserBackendApi.Model.Actions
{
    /// <summary>
    /// Appends a row per email to a sheet of a Google spreadsheet. Each column is a template whose
    /// field placeholders are replaced with the email's field values. The account is authorized
    /// through OAuthHandler (service type GoogleSheets); the spreadsheets are listed, created,
    /// renamed and deleted through Google Drive.
    /// </summary>
    [Serializable()]
    [DataContract]
    public class ActionInsertToGoogleSheet : Action
    {
        private const string spreadsheet_mime_type = "application/vnd.google-apps.spreadsheet";

        public ActionInsertToGoogleSheet()
        {
            columns = new List<string>();
            email_address = "";
            google_drive_file_id = "";
            google_drive_file_name = "";
            sheet_name = "";
        }

        [DataMember]
        public List<string> columns { get; set; }

        [DataMember]
        public string email_address { get; set; }

        [DataMember]
        public string google_drive_file_id { get; set; }

        [DataMember]
        public string google_drive_file_name { get; set; }

        [DataMember]
        public string sheet_name { get; set; }

        protected override void OnDeserializedSpecific()
        {
            if (columns == null) columns = new List<string>();
            if (email_address == null) email_address = "";
            if (google_drive_file_id == null) google_drive_file_id = "";
            if (google_drive_file_name == null) google_drive_file_name = "";
            if (sheet_name == null) sheet_name = "";
        }

        protected override void RunSpecific()
        {
            if (string.IsNullOrWhiteSpace(email_address)) throw new Exception("Please authorize a Google account for the Google Sheets action.");
            if (string.IsNullOrWhiteSpace(google_drive_file_id)) throw new Exception("Please choose the spreadsheet to write to.");
            if (columns == null || columns.Count == 0) throw new Exception("There should be at least one column configured in the action.");

            var row = columns.Select(column => (object)ReplacePlaceHoldersWithFieldValues(column ?? "", EmailProcessor.email_being_processed.fields)).ToList();

            using (var sheets_service = GetSheetsService())
            {
                // Find the sheet: the first one when no name is set, or the named one, which is added when missing.
                var spreadsheet = sheets_service.Spreadsheets.Get(google_drive_file_id).Execute();
                var sheet_titles = (spreadsheet.Sheets ?? new List<Sheet>()).Select(s => s.Properties.Title).ToList();
                string target_sheet = sheet_name.Trim();
                if (target_sheet.Length == 0)
                {
                    if (sheet_titles.Count == 0) throw new Exception("The spreadsheet has no sheets.");
                    target_sheet = sheet_titles[0];
                }
                else if (!sheet_titles.Contains(target_sheet))
                {
                    OutputHandler.SendMessage("Adding the sheet " + target_sheet + " to the spreadsheet.", OutputHandler.MessageType.general);
                    var add_sheet = new BatchUpdateSpreadsheetRequest
                    {
                        Requests = new List<Request> { new Request { AddSheet = new AddSheetRequest { Properties = new SheetProperties { Title = target_sheet } } } }
                    };
                    sheets_service.Spreadsheets.BatchUpdate(add_sheet, google_drive_file_id).Execute();
                }

                OutputHandler.SendMessage("Appending a row to the sheet " + target_sheet + " of the Google spreadsheet " + google_drive_file_name + ":", OutputHandler.MessageType.general);
                OutputHandler.SendMessage("", OutputHandler.MessageType.table_extracted_fields, null, new string[][] { row.Cast<string>().ToArray() });

                var append_request = sheets_service.Spreadsheets.Values.Append(
                    new ValueRange { Values = new List<IList<object>> { row } },
                    google_drive_file_id,
                    "'" + target_sheet.Replace("'", "''") + "'!A1");
                // RAW: values taken from emails are stored as text and never read as formulas.
                append_request.ValueInputOption = SpreadsheetsResource.ValuesResource.AppendRequest.ValueInputOptionEnum.RAW;
                append_request.InsertDataOption = SpreadsheetsResource.ValuesResource.AppendRequest.InsertDataOptionEnum.INSERTROWS;
                var append_response = append_request.Execute();

                OutputHandler.SendMessage("Row appended" + (append_response.Updates != null && append_response.Updates.UpdatedRange != null ? " at " + append_response.Updates.UpdatedRange : "") + ".", OutputHandler.MessageType.general);
            }
        }

        public OAuthState GetSheetsApiAuthorizationState()
        {
            try
            {
                var credential = GetStoredCredential();
                if (credential == null) return OAuthState.not_authorized;
                if (string.IsNullOrEmpty(credential.refresh_token)) return OAuthState.no_refresh_token;

                // Listing one file tests that the token works.
                using (var drive_service = GetDriveService())
                {
                    var list_request = drive_service.Files.List();
                    list_request.PageSize = 1;
                    list_request.Q = "mimeType='" + spreadsheet_mime_type + "' and trashed=false";
                    list_request.Execute();
                }
                return OAuthState.authorized;
            }
            catch
            {
                return OAuthState.not_authorized;
            }
        }

        public List<GoogleDriveItemInfo> GetDriveItems()
        {
            var items = new List<GoogleDriveItemInfo>();
            using (var drive_service = GetDriveService())
            {
                string page_token = null;
                do
                {
                    var list_request = drive_service.Files.List();
                    list_request.Q = "mimeType='" + spreadsheet_mime_type + "' and trashed=false";
                    list_request.Fields = "nextPageToken, files(id, name, mimeType)";
                    list_request.PageSize = 100;
                    list_request.PageToken = page_token;
                    var file_list = list_request.Execute();
                    foreach (var file in file_list.Files ?? new List<Google.Apis.Drive.v3.Data.File>())
                    {
                        items.Add(new GoogleDriveItemInfo { file_id = file.Id, file_name = file.Name, extra = file.MimeType });
                    }
                    page_token = file_list.NextPageToken;
                } while (!string.IsNullOrEmpty(page_token));
            }
            return items;
        }

        public void CreateNewSpreadSheet()
        {
            using (var drive_service = GetDriveService())
            {
                var new_file = new Google.Apis.Drive.v3.Data.File { Name = "New spreadsheet", MimeType = spreadsheet_mime_type };
                var created = drive_service.Files.Create(new_file).Execute();
                OutputHandler.SendMessage("Spreadsheet created: " + created.Id, OutputHandler.MessageType.debug);
            }
        }

        public void RenameSpreadSheet(string drive_file_id, string new_name)
        {
            if (string.IsNullOrWhiteSpace(new_name)) throw new Exception("The new name of the spreadsheet must not be empty.");
            using (var drive_service = GetDriveService())
            {
                drive_service.Files.Update(new Google.Apis.Drive.v3.Data.File { Name = new_name }, drive_file_id).Execute();
            }
        }

        public void DeleteSepreadSheet(string drive_file_id)
        {
            using (var drive_service = GetDriveService())
            {
                drive_service.Files.Delete(drive_file_id).Execute();
            }
        }

        private OAuthStoreElement GetStoredCredential()
        {
            return ItemsStore.oauth_credentials.FirstOrDefault(c => c.email_address != null && c.email_address.Equals(email_address) && c.service_type == OAuthServiceType.GoogleSheets);
        }

        // Returns a valid access token, renewing it first when it has expired.
        private string GetAccessToken()
        {
            if (GetStoredCredential() == null)
            {
                throw new Exception("The Google account " + email_address + " is not authorized for Google Sheets. Please authorize it.");
            }
            if (OAuthHandler.IsAccessTokenExpired(email_address, OAuthServiceType.GoogleSheets))
            {
                OAuthHandler.RenewAccessToken(email_address, OAuthServiceType.GoogleSheets);
            }
            return GetStoredCredential().access_token;
        }

        private DriveService GetDriveService()
        {
            string base_uri = ConfigurationManager.AppSettings["DriveApiBaseUri"];
            return new DriveService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = GoogleCredential.FromAccessToken(GetAccessToken()),
                ApplicationName = Strings.Pe,
                BaseUri = string.IsNullOrWhiteSpace(base_uri) ? "https://www.googleapis.com/drive/v3/" : base_uri,
            });
        }

        // The Sheets client reads its own address from the SheetsApiBaseUri setting.
        private SheetsService GetSheetsService()
        {
            return new SheetsService(new BaseClientService.Initializer()
            {
                HttpClientInitializer = GoogleCredential.FromAccessToken(GetAccessToken()),
                ApplicationName = Strings.Pe,
            });
        }

        public override List<string> ActionGetAddedFields()
        {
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
