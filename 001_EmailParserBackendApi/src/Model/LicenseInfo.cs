/*
 * Reports license status, licensee name, trial days left and the issue and expiry dates.
 */
using System;

namespace EmailParserBackendApi.Model
{
    public class LicenseInfo
    {
        public LicenseStatus license_status;
        public string licensed_to;
        public int trial_days_left;
        public DateTime license_issued_on;
        public DateTime license_expires_on;
    }
}
