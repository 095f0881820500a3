namespace EmailParserBackendApi.Model
{
    public enum LicenseCodeValidationResult
    {
        valid,
        valid_but_expired,
        invalid
    }
}
