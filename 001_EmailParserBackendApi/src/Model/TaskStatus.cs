namespace EmailParserBackendApi.Model
{
    public enum TaskStatus
    {
        Running,
        Finished,
        Errored
    }
}
