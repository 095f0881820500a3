namespace EmailParserBackendApi.Model.Filters
{
    /// <summary>
    /// Messages of the filters, hidden from a reader. Their texts are not part of this code: each
    /// one holds its own name.
    /// </summary>
    public static class Labels
    {
        public static class MessageIdType
        {
            public const string MSG_ID_P_200002 = "MSG_ID_P_200002";
            public const string MSG_ID_P_200038 = "MSG_ID_P_200038";
            public const string MSG_ID_P_200039 = "MSG_ID_P_200039";
            public const string MSG_ID_P_200040 = "MSG_ID_P_200040";
            public const string MSG_ID_P_200041 = "MSG_ID_P_200041";
            public const string MSG_ID_P_200042 = "MSG_ID_P_200042";
            public const string MSG_ID_P_200043 = "MSG_ID_P_200043";
            public const string MSG_ID_P_200044 = "MSG_ID_P_200044";
            public const string MSG_ID_P_200045 = "MSG_ID_P_200045";
            public const string MSG_ID_P_200046 = "MSG_ID_P_200046";
            public const string MSG_ID_P_200047 = "MSG_ID_P_200047";
            public const string MSG_ID_P_200048 = "MSG_ID_P_200048";
            public const string MSG_ID_P_200049 = "MSG_ID_P_200049";
            public const string MSG_ID_P_200050 = "MSG_ID_P_200050";
            public const string MSG_ID_P_200051 = "MSG_ID_P_200051";
            public const string MSG_ID_P_200052 = "MSG_ID_P_200052";
            public const string MSG_ID_P_200053 = "MSG_ID_P_200053";
            public const string MSG_ID_P_200054 = "MSG_ID_P_200054";
            public const string MSG_ID_P_200055 = "MSG_ID_P_200055";
            public const string MSG_ID_P_200056 = "MSG_ID_P_200056";
            public const string MSG_ID_P_200057 = "MSG_ID_P_200057";
            public const string MSG_ID_P_200058 = "MSG_ID_P_200058";
            public const string MSG_ID_P_200060 = "MSG_ID_P_200060";
            public const string MSG_ID_P_200061 = "MSG_ID_P_200061";
            public const string MSG_ID_P_200063 = "MSG_ID_P_200063";
            public const string MSG_ID_P_200065 = "MSG_ID_P_200065";
            public const string MSG_ID_P_200067 = "MSG_ID_P_200067";
            public const string MSG_ID_P_200070 = "MSG_ID_P_200070";
            public const string MSG_ID_P_200073 = "MSG_ID_P_200073";
            public const string MSG_ID_P_200074 = "MSG_ID_P_200074";
            public const string MSG_ID_P_200092 = "MSG_ID_P_200092";
            public const string MSG_ID_P_200104 = "MSG_ID_P_200104";
            public const string MSG_ID_P_200105 = "MSG_ID_P_200105";
            public const string MSG_ID_P_200106 = "MSG_ID_P_200106";
            public const string MSG_ID_P_200109 = "MSG_ID_P_200109";
        }
    }
}
