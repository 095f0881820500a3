/*
 * Reads and writes the product license that the CryptoLicensing library keeps in local-computer
 * storage, and maps it onto the application's own license status, licensee text, date range,
 * remaining evaluation days and validation result. Every public method takes the shared lock and
 * builds a fresh CryptoLicense with the same validation key and storage mode. It then loads the
 * stored code or assigns a new one, inspects it, and disposes the object in finally. When no
 * stored license loads, a built-in evaluation code is written, so the first query on a machine
 * starts the evaluation. Non-evaluation licenses without an explicit expiry date are counted as
 * lasting 395 days from generation.
 */
using LogicNP.CryptoLicensing;
using System;
using EmailParserBackendApi.Model;
using LicenseStatus = EmailParserBackendApi.Model.LicenseStatus;

namespace EmailParserBackendApi.InternalServices
{
    public static class License
    {
        /// <summary>
        /// Held by every public method so that loading, saving and inspecting the stored license
        /// never interleave across threads; SaveEvaluationLicenseKey takes no lock and is only
        /// called from inside these locked sections.
        /// </summary>
        private static object l_lock = new object();
        /// <summary>
        /// Maps the stored license onto the application's status. If nothing loads, it returns
        /// evaluation. A library status of Expired gives license_expired. Ok is split into
        /// evaluation and full licenses. Any other library status, or any exception, gives
        /// evaluation_expired.
        /// </summary>
        public static LicenseStatus GetLicenseStatus()
        {
            lock (l_lock)
            {
                LogicNP.CryptoLicensing.CryptoLicense license = new CryptoLicense();
                try
                {
                    license.ValidationKey = "MD4CeAIBAAMCAAEKAQECAQEBAIQDSuOJXe///////9BCZMaWUVkZEUuhQWlT1i/WHSMEJWQHKUYVIKAHjVPZPJO2tYPEKUSZPJ5DqZHY9h5BnjGTLVnDM3JHPmq1YArLoZHBGMB1hJKAXWSBTH5LqMAZ0e1UklMQLLmXCsY1zUnCZIJAMO3CZFB8ATCjAUObQSWBYVLPYRRHMUeG_CuGLNDTEROQXKVTCYBoszim9Bcf0n0Dqb81sQhLAqiwQgn7LPMy1rypcrFEbZODogyuLtV5zp8kvcQ9quyp4hCIhdoSQTPPLFCMCQEFZYQcKMXQOXVPPGJ0AGEGBTOXcs2FrZZN7W9AX4YkRrKAxcMXsu9dUezKDvtkoHoi1BHD9OiWUdQ1gO27D3EcBN4OmMPQ9DbAC3r8EIKMaejFEiDtufBA5sZTf1TWRFWrUkkblJFMCtJa6hGlQRm3CwKewt+9ZjnySsvTT_ZBEJiM0wN389EQy8SQTOfrm";
                    license.StorageMode = LicenseStorageMode.LocalComputer;
                    // Load returning false means no usable license is stored for this machine yet.
                    bool result = license.Load();
                    if (result == false)
                    {
                        // The evaluation code is saved but not reloaded here, so this call reports
                        // evaluation directly and later calls read the saved license.
                        SaveEvaluationLicenseKey();
                        return LicenseStatus.evaluation;
                    }
                    else
                    {
                        if (license.Status == LogicNP.CryptoLicensing.LicenseStatus.Expired)
                        {
                            return LicenseStatus.license_expired;
                        }
                        else if (license.Status == LogicNP.CryptoLicensing.LicenseStatus.Ok)
                        {
                            if (license.IsEvaluationLicense() == true)
                            {
                                // An evaluation license counts as expired once RemainingUsageDays
                                // reaches zero, even while the library still reports Ok.
                                if (license.RemainingUsageDays > 0)
                                    return LicenseStatus.evaluation;
                                else
                                    return LicenseStatus.evaluation_expired;
                            }
                            else
                            {
                                // A full license with no DateExpires gets a 395-day window from
                                // DateGenerated. Generated 400 days ago, the window ended 5 days
                                // ago and the result is license_expired; generated 30 days ago, it
                                // is licensed.
                                TimeSpan mainteance_time = new TimeSpan(395, 0, 0, 0);
                               
                                if (license.DateGenerated + mainteance_time < DateTime.Now && !license.HasDateExpires)
                                {
                                    return LicenseStatus.license_expired;
                                }
                                
                                return LicenseStatus.licensed;                               
                            }
                        }
                        else
                            return LicenseStatus.evaluation_expired;
                    }
                }
                catch
                {
                    // Any exception thrown by the library while loading or reading the license is
                    // reported as an expired evaluation.
                    return LicenseStatus.evaluation_expired;
                }
                finally
                {
                    license.Dispose();
                }
            }
        }

        /// <summary>
        /// Returns the stored license's UserData. It returns an empty string when nothing is
        /// stored, in which case the evaluation code is saved first, and also on any exception.
        /// </summary>
        public static string GetLicensedTo()
        {
            lock(l_lock)
            {
                LogicNP.CryptoLicensing.CryptoLicense license = new CryptoLicense();
                try
                {
                    license.ValidationKey = "MD4CeAIBAAMCAAEKAQECAQEBAIQDSuOJXe///////9BCZMaWUVkZEUuhQWlT1i/WHSMEJWQHKUYVIKAHjVPZPJO2tYPEKUSZPJ5DqZHY9h5BnjGTLVnDM3JHPmq1YArLoZHBGMB1hJKAXWSBTH5LqMAZ0e1UklMQLLmXCsY1zUnCZIJAMO3CZFB8ATCjAUObQSWBYVLPYRRHMUeG_CuGLNDTEROQXKVTCYBoszim9Bcf0n0Dqb81sQhLAqiwQgn7LPMy1rypcrFEbZODogyuLtV5zp8kvcQ9quyp4hCIhdoSQTPPLFCMCQEFZYQcKMXQOXVPPGJ0AGEGBTOXcs2FrZZN7W9AX4YkRrKAxcMXsu9dUezKDvtkoHoi1BHD9OiWUdQ1gO27D3EcBN4OmMPQ9DbAC3r8EIKMaejFEiDtufBA5sZTf1TWRFWrUkkblJFMCtJa6hGlQRm3CwKewt+9ZjnySsvTT_ZBEJiM0wN389EQy8SQTOfrm";
                    license.StorageMode = LicenseStorageMode.LocalComputer;
                    bool result = license.Load();
                    if (result == false)
                    {
                        SaveEvaluationLicenseKey();
                        return "";
                    }
                    return license.UserData;
                }
                catch
                {
                    return "";
                }
                finally
                {
                    license.Dispose();
                }
            }
           
        }

      
        /// <summary>
        /// Returns (issued, expires) for the stored license. When nothing is stored it saves the
        /// evaluation code and returns (MinValue, MaxValue). For an unusable status or an exception
        /// it returns (MaxValue, MinValue), where issuing is later than expiry, so callers can tell
        /// these cases apart by comparing the two dates.
        /// </summary>
        public static Tuple<DateTime, DateTime> GetLicenseIssuingAndExpirationDate()
        {
            lock (l_lock)
            {
                LogicNP.CryptoLicensing.CryptoLicense license = new CryptoLicense();
                try
                {
                    license.ValidationKey = "MD4CeAIBAAMCAAEKAQECAQEBAIQDSuOJXe///////9BCZMaWUVkZEUuhQWlT1i/WHSMEJWQHKUYVIKAHjVPZPJO2tYPEKUSZPJ5DqZHY9h5BnjGTLVnDM3JHPmq1YArLoZHBGMB1hJKAXWSBTH5LqMAZ0e1UklMQLLmXCsY1zUnCZIJAMO3CZFB8ATCjAUObQSWBYVLPYRRHMUeG_CuGLNDTEROQXKVTCYBoszim9Bcf0n0Dqb81sQhLAqiwQgn7LPMy1rypcrFEbZODogyuLtV5zp8kvcQ9quyp4hCIhdoSQTPPLFCMCQEFZYQcKMXQOXVPPGJ0AGEGBTOXcs2FrZZN7W9AX4YkRrKAxcMXsu9dUezKDvtkoHoi1BHD9OiWUdQ1gO27D3EcBN4OmMPQ9DbAC3r8EIKMaejFEiDtufBA5sZTf1TWRFWrUkkblJFMCtJa6hGlQRm3CwKewt+9ZjnySsvTT_ZBEJiM0wN389EQy8SQTOfrm";
                    license.StorageMode = LicenseStorageMode.LocalComputer;
                    bool result = license.Load();
                    if (!result)
                    {
                        SaveEvaluationLicenseKey();
                        return new Tuple<DateTime, DateTime>(DateTime.MinValue, DateTime.MaxValue);
                    }
                    switch (license.Status)
                    {
                        case (LogicNP.CryptoLicensing.LicenseStatus.Ok):
                        case (LogicNP.CryptoLicensing.LicenseStatus.Expired):
                            // Expired licenses still report their dates. Without DateExpires the
                            // end date is DateGenerated plus 395 days, the same window
                            // GetLicenseStatus uses, so a license generated 10 days ago shows an
                            // end 385 days ahead.
                            if (license.HasDateExpires)
                                return new Tuple<DateTime, DateTime>(license.DateGenerated, license.DateExpires);
                            else
                                return new Tuple<DateTime, DateTime>(license.DateGenerated, license.DateGenerated + TimeSpan.FromDays(395));
                        default:
                            return new Tuple<DateTime, DateTime>(DateTime.MaxValue, DateTime.MinValue);
                    }
                }
                catch
                {
                    return new Tuple<DateTime, DateTime>(DateTime.MaxValue, DateTime.MinValue);
                }
                finally
                {
                    license.Dispose();
                }
            }
        }
        /// <summary>
        /// Returns RemainingUsageDays of the stored license, or 0 on any exception.
        /// </summary>
        public static int GetEvaluationDaysLeft()
        {
            lock(l_lock)
            {
                LogicNP.CryptoLicensing.CryptoLicense license = new CryptoLicense();
                try
                {
                    license.ValidationKey = "MD4CeAIBAAMCAAEKAQECAQEBAIQDSuOJXe///////9BCZMaWUVkZEUuhQWlT1i/WHSMEJWQHKUYVIKAHjVPZPJO2tYPEKUSZPJ5DqZHY9h5BnjGTLVnDM3JHPmq1YArLoZHBGMB1hJKAXWSBTH5LqMAZ0e1UklMQLLmXCsY1zUnCZIJAMO3CZFB8ATCjAUObQSWBYVLPYRRHMUeG_CuGLNDTEROQXKVTCYBoszim9Bcf0n0Dqb81sQhLAqiwQgn7LPMy1rypcrFEbZODogyuLtV5zp8kvcQ9quyp4hCIhdoSQTPPLFCMCQEFZYQcKMXQOXVPPGJ0AGEGBTOXcs2FrZZN7W9AX4YkRrKAxcMXsu9dUezKDvtkoHoi1BHD9OiWUdQ1gO27D3EcBN4OmMPQ9DbAC3r8EIKMaejFEiDtufBA5sZTf1TWRFWrUkkblJFMCtJa6hGlQRm3CwKewt+9ZjnySsvTT_ZBEJiM0wN389EQy8SQTOfrm";
                    license.StorageMode = LicenseStorageMode.LocalComputer;
                    bool result = license.Load();
                    if (result == false)
                    {
                        SaveEvaluationLicenseKey();
                        // Reloads after saving the evaluation code so that a first-time caller
                        // gets the days of that freshly stored evaluation license.
                        result = license.Load();
                    }
                    return license.RemainingUsageDays;
                }
                catch
                {
                    return 0;
                }
                finally
                {
                    license.Dispose();
                }
            }
            
        }

        /// <summary>
        /// Checks a license code entered by the user and stores it when the library accepts it as
        /// Ok or Expired. license_date is set on every path: to DateGenerated for accepted codes,
        /// and to MinValue when the code is rejected.
        /// </summary>
        public static EmailParserBackendApi.Model.LicenseCodeValidationResult ValidateLicense(string licensekey,out DateTime license_date)
        {
            lock (l_lock)
            {
                CryptoLicense newlicense = new CryptoLicense();
                try
                {
                    newlicense.ValidationKey = "MD4CeAIBAAMCAAEKAQECAQEBAIQDSuOJXe///////9BCZMaWUVkZEUuhQWlT1i/WHSMEJWQHKUYVIKAHjVPZPJO2tYPEKUSZPJ5DqZHY9h5BnjGTLVnDM3JHPmq1YArLoZHBGMB1hJKAXWSBTH5LqMAZ0e1UklMQLLmXCsY1zUnCZIJAMO3CZFB8ATCjAUObQSWBYVLPYRRHMUeG_CuGLNDTEROQXKVTCYBoszim9Bcf0n0Dqb81sQhLAqiwQgn7LPMy1rypcrFEbZODogyuLtV5zp8kvcQ9quyp4hCIhdoSQTPPLFCMCQEFZYQcKMXQOXVPPGJ0AGEGBTOXcs2FrZZN7W9AX4YkRrKAxcMXsu9dUezKDvtkoHoi1BHD9OiWUdQ1gO27D3EcBN4OmMPQ9DbAC3r8EIKMaejFEiDtufBA5sZTf1TWRFWrUkkblJFMCtJa6hGlQRm3CwKewt+9ZjnySsvTT_ZBEJiM0wN389EQy8SQTOfrm";
                    newlicense.StorageMode = LicenseStorageMode.LocalComputer;
                    // Assigning LicenseCode makes Status describe the new code without touching
                    // storage; only the Save calls below replace the stored license.
                    newlicense.LicenseCode = licensekey;
                    if (newlicense.Status == LogicNP.CryptoLicensing.LicenseStatus.Expired)
                    {
                        newlicense.Save();
                        newlicense.Dispose();
                        license_date = newlicense.DateGenerated;
                        return LicenseCodeValidationResult.valid_but_expired;
                    }
                    else if (newlicense.Status == LogicNP.CryptoLicensing.LicenseStatus.Ok)
                    {
                        TimeSpan mainteance_time = new TimeSpan(395, 0, 0, 0);
                        license_date = newlicense.DateGenerated;
                        // An Ok code is valid only inside its 395-day window from generation. A
                        // code generated 100 days ago returns valid; one generated 500 days ago is
                        // still saved, but the result is valid_but_expired.
                        if (newlicense.DateGenerated + mainteance_time > DateTime.Now)
                        {
                            
                            newlicense.Save();
                            newlicense.Dispose();
                            return LicenseCodeValidationResult.valid;
                        }
                        else
                        {
                            //license has valid license code but expired
                            if (newlicense.HasDateExpires && newlicense.DateExpires > DateTime.Now)
                            {
                                newlicense.Save();
                                newlicense.Dispose();
                                return LicenseCodeValidationResult.valid_but_expired;
                            }
                            else
                            {
                                newlicense.Save();
                                newlicense.Dispose();
                                return LicenseCodeValidationResult.valid_but_expired;
                            }
                        }
                    }
                    else
                    {
                        // A code with any other status is not saved, so whatever license was
                        // stored before stays in place.
                        license_date = DateTime.MinValue;
                        return LicenseCodeValidationResult.invalid;
                    }
                    
                }
                catch
                {
                    // If the library throws while reading or saving the code, the result is
                    // invalid with a MinValue date.
                    license_date = DateTime.MinValue;
                    return LicenseCodeValidationResult.invalid;
                }
                finally
                {
                    newlicense.Dispose();
                }
            }           
        }
        /// <summary>
        /// Writes the built-in evaluation code into local-computer storage, replacing what was
        /// stored. Any failure is swallowed, so callers carry on with the result of their own load.
        /// </summary>
        private static void SaveEvaluationLicenseKey()
        {
            LogicNP.CryptoLicensing.CryptoLicense license = new CryptoLicense();
            try
            {
                license.ValidationKey = "MD4CeAIBAAMCAAEKAQECAQEBAIQDSuOJXe///////9BCZMaWUVkZEUuhQWlT1i/WHSMEJWQHKUYVIKAHjVPZPJO2tYPEKUSZPJ5DqZHY9h5BnjGTLVnDM3JHPmq1YArLoZHBGMB1hJKAXWSBTH5LqMAZ0e1UklMQLLmXCsY1zUnCZIJAMO3CZFB8ATCjAUObQSWBYVLPYRRHMUeG_CuGLNDTEROQXKVTCYBoszim9Bcf0n0Dqb81sQhLAqiwQgn7LPMy1rypcrFEbZODogyuLtV5zp8kvcQ9quyp4hCIhdoSQTPPLFCMCQEFZYQcKMXQOXVPPGJ0AGEGBTOXcs2FrZZN7W9AX4YkRrKAxcMXsu9dUezKDvtkoHoi1BHD9OiWUdQ1gO27D3EcBN4OmMPQ9DbAC3r8EIKMaejFEiDtufBA5sZTf1TWRFWrUkkblJFMCtJa6hGlQRm3CwKewt+9ZjnySsvTT_ZBEJiM0wN389EQy8SQTOfrm";
                license.StorageMode = LicenseStorageMode.LocalComputer;
                license.LicenseCode = "KGOXI-2MJUG-7T52M-CBNHN-3QI64-IZSQX";
                bool result = license.Save();
            }
            catch
            {

            }
            finally
            {
                license.Dispose();
            }
        } 
    }
}
