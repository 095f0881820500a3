namespace EmailParserBackendApi.Model
{
    public enum LicenseStatus
    {
        evaluation,
        evaluation_expired,
        licensed,
        license_expired
    }
}
