namespace EmailParserBackendApi.Model
{
    /// <summary>
    /// Called by a running task to report how far it has got.
    /// </summary>
    public delegate void ReportProgressFunc(int percent, string message);
}
