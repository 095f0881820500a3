namespace EmailParserBackendApi.Model.Sources
{
    /// <summary>
    /// Strings of the Gmail source. Pq, Po and Pe are hidden from a reader; their texts are not
    /// part of this code: each one holds its own name.
    /// </summary>
    public static class Strings
    {
        public const string ME = "me";
        public const string UID = Email.UID_FIELD;
        public const string TESTING = "labels(id,name)";
        public const string TESTING4 = "id,internalDate,payload/headers";
        public const string LABEL_TO_KEEP_WHEN_MOVING = "UNREAD";
        public const string VALIDATING_EMAIL_ADDRESS_REGEX = @"^[^@\s]+@[^@\s]+\.[^@\s]+$";
        public const string Pq = "Pq";
        public const string Po = "Po";
        public const string Pe = "Pe";
        public const string FETCHING_LIST_OF_EMAILS = "Fetching the list of emails...";
        public const string LIST_OF_EMAILS_FETCHED = "List of emails fetched";
        public const string USER_DEAUTHORIZED_THE_ACCESS_TOKEN_THAT_IT_ONCE_HAD = "The user has withdrawn the authorization that this source once had. Please authorize it again.";
        public const string PLEASE_CONFIGURE_EMAIL_ADDRESS_MUST_CONFIGURE_BEING_VALID_EMAIL = "Please configure the email address: it must be a valid email address";
        public const string PLEASE_AUTHORIZE_THE_APPLICATION_TO_ACCESS = "Please authorize the application to access this Gmail account";
        public const string CANNOT_CREATE_GMAIL_CLIENT_NOT_AUTHORIZED = "Cannot create the Gmail client: the account is not authorized";
        public const string UNABLE_TO_GET_A_LIST_OF_ALL_THE_LABELS = "Unable to get the list of labels";
        public const string RESULT_CREATING_NEW_LABEL = "Creating a new label";
        public const string MESSAGE_NOT_FOUND = "Message not found";
        public const string ERROR_FETCHING_MESSAGE_DETAILS = "Error fetching the message details";
        public const string ALREADY_IN_THIS_LABEL = "The email is already in the label ";
        public const string ERROR_MOVING_EMAIL_TO_THE_LABEL_INTERNAL_ERROR = "Error moving the email to the label (internal error)";
        public const string MOVE_TO_LABEL_COMPLETE = "Email moved to the label ";
    }
}
