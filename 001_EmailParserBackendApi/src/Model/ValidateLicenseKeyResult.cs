/*
 * Pairs a license code validation result with the license's date.
 */
using System;

namespace EmailParserBackendApi.Model
{
    public class ValidateLicenseKeyResult
    {
        public LicenseCodeValidationResult validation_result;
        public DateTime license_date;
    }
}
