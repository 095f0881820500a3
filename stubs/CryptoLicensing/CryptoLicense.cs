// Stand-in for LogicNP.CryptoLicensing (not served by any registry): only the members the backend
// calls (InternalServices/License.cs). It keeps the licence code for the local computer in a file of
// its own and can verify no code: without the vendor's verification no code is ever reported as Ok,
// so the product's licence check stays in force.
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace LogicNP.CryptoLicensing
{
    /// <summary>Where a licence code is stored.</summary>
    public enum LicenseStorageMode
    {
        /// <summary>One licence code shared by every user of the machine.</summary>
        LocalComputer
    }

    /// <summary>Result of checking the current licence code.</summary>
    public enum LicenseStatus
    {
        /// <summary>No licence code has been set or loaded.</summary>
        NotValidated,
        /// <summary>A licence code is present but cannot be verified.</summary>
        Invalid,
        Ok,
        Expired
    }

    public class CryptoLicense : IDisposable
    {
        public string ValidationKey { get; set; }

        public LicenseStorageMode StorageMode { get; set; } = LicenseStorageMode.LocalComputer;

        public string LicenseCode { get; set; }

        /// <summary>
        /// NotValidated without a code; any code is Invalid, because this stand-in holds no means
        /// to verify a code's signature.
        /// </summary>
        public LicenseStatus Status
        {
            get { return string.IsNullOrEmpty(LicenseCode) ? LicenseStatus.NotValidated : LicenseStatus.Invalid; }
        }

        // The values below would come from a verified code; none is ever verified.
        public bool IsEvaluationLicense() { return false; }

        public int RemainingUsageDays { get { return 0; } }

        public DateTime DateGenerated { get { return DateTime.MinValue; } }

        public bool HasDateExpires { get { return false; } }

        public DateTime DateExpires { get { return DateTime.MinValue; } }

        public string UserData { get { return ""; } }

        /// <summary>
        /// Loads the code stored for StorageMode. Returns false when no code is stored; a store that
        /// exists but cannot be read throws.
        /// </summary>
        public bool Load()
        {
            string path = GetStoragePath();
            if (!File.Exists(path))
                return false;
            string code = File.ReadAllText(path, Encoding.UTF8).Trim();
            if (code.Length == 0)
                return false;
            LicenseCode = code;
            return true;
        }

        /// <summary>Stores the current code for StorageMode. Returns false if there is none or it cannot be written.</summary>
        public bool Save()
        {
            if (string.IsNullOrEmpty(LicenseCode))
                return false;
            try
            {
                string path = GetStoragePath();
                Directory.CreateDirectory(Path.GetDirectoryName(path));
                File.WriteAllText(path, LicenseCode, new UTF8Encoding(false));
                return true;
            }
            catch (IOException)
            {
                return false;
            }
            catch (UnauthorizedAccessException)
            {
                return false;
            }
        }

        public void Dispose()
        {
        }

        // One file per validation key (so per product), in a folder of its own under the
        // application data folder: %AppData% on Windows, $XDG_CONFIG_HOME or ~/.config under Mono.
        string GetStoragePath()
        {
            string name;
            using (SHA256 sha256 = SHA256.Create())
                name = BitConverter.ToString(sha256.ComputeHash(Encoding.UTF8.GetBytes(ValidationKey ?? ""))).Replace("-", "").Substring(0, 16);
            string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LogicNP.CryptoLicensing", StorageMode.ToString());
            return Path.Combine(folder, name + ".lic");
        }
    }
}
