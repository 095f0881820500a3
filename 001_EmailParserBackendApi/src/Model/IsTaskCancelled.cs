namespace EmailParserBackendApi.Model
{
    /// <summary>
    /// Polled by a running task; true once the task has been cancelled.
    /// </summary>
    public delegate bool IsTaskCancelled();
}
