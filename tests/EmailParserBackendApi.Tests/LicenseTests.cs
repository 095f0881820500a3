using System;
using System.IO;
using System.Linq;
using System.Threading;
using EmailParserBackendApi.InternalServices;
using EmailParserBackendApi.Model;
using EmailParserBackendApi.Model.Actions;
using EmailParserBackendApi.Model.Sources;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// The licence check (License.cs over the CryptoLicensing stand-in, which stores the code for
    /// the local computer under the application data folder and can verify no code): what the
    /// service reports, which keys it accepts, and the gate in EmailProcessor.ProcessEmail.
    /// </summary>
    public class LicenseTests
    {
        const string EVALUATION_ENDED = "Your evaluation time of EmailParser has ended.";

        public LicenseTests()
        {
            TestEnvironment.EnsureInitialized();
        }

        static Api.Service NewService()
        {
            return new Api.Service { settings_not_saved_flag = new ManualResetEvent(false) };
        }

        static string[] StoredLicenceFiles()
        {
            string store = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "LogicNP.CryptoLicensing");
            return Directory.Exists(store) ? Directory.GetFiles(store, "*", SearchOption.AllDirectories) : new string[0];
        }

        [Fact]
        public void TheFirstCallInstallsTheEvaluationCodeAndNoKeyIsAccepted()
        {
            // A computer on which no licence is stored yet.
            foreach (string file in StoredLicenceFiles())
                File.Delete(file);
            Api.Service service = NewService();

            LicenseInfo first = service.GetLicenseStatus();
            Assert.Equal(LicenseStatus.evaluation, first.license_status);
            Assert.Equal("", first.licensed_to);
            // The other readings already load the evaluation code just installed, which cannot be
            // verified: no days left, and the reversed date pair of an unusable licence.
            Assert.Equal(0, first.trial_days_left);
            Assert.Equal(DateTime.MaxValue, first.license_issued_on);
            Assert.Equal(DateTime.MinValue, first.license_expires_on);
            string[] stored = StoredLicenceFiles();
            Assert.Single(stored);
            string stored_code = File.ReadAllText(stored[0]);

            // From then on the stored code is checked, and the check fails closed.
            Assert.Equal(LicenseStatus.evaluation_expired, service.GetLicenseStatus().license_status);

            // No key passes, not even the evaluation code, and a rejected key replaces nothing.
            foreach (string key in new[] { "ABCDE-FGHIJ-KLMNO-PQRST-UVWXY-Z2345", "KGOXI-2MJUG-7T52M-CBNHN-3QI64-IZSQX", "" })
            {
                ValidateLicenseKeyResult result = service.ValidateLicenseKey(key);
                Assert.Equal(LicenseCodeValidationResult.invalid, result.validation_result);
                Assert.Equal(DateTime.MinValue, result.license_date);
            }
            Assert.Equal(stored_code, File.ReadAllText(stored[0]));
            Assert.Equal(LicenseStatus.evaluation_expired, service.GetLicenseStatus().license_status);
        }

        [Fact]
        public void EveryEmailStopsAtTheLicenceGateWithTheProductsMessageAndIsStillRecorded()
        {
            // The program has run before: the evaluation code is installed.
            License.GetLicenseStatus();

            int id = new Random().Next(300000, 400000);
            SourceEmpty source = new SourceEmpty { id = id, name = "licence gate source" };
            ActionStaticFields action = new ActionStaticFields { id = id + 1, apply_to_output_from_id = id };
            action.fields.Add(new NameValueTuple("$action_ran", "yes"));
            ItemsStore.sources.Add(source);
            ItemsStore.actions.Add(action);
            try
            {
                foreach (string uid in new[] { "uid-1", "uid-2" })
                {
                    Email email = new Email { associated_email_source_id = id };
                    email.fields.SetValue(Email.UID_FIELD, uid);
                    ulong last_output = OutputHandler.GetLastKnownOutputId();

                    EmailProcessor.ProcessEmail(source, email, uid);

                    string output = System.Net.WebUtility.HtmlDecode(string.Join("\n", OutputHandler.GetOutput(last_output).Select(x => x.Item2)));
                    Assert.Contains(EVALUATION_ENDED, output);
                    Assert.False(email.fields.ContainsFieldName("$action_ran"));
                    // The email counts as processed, its log holding the message.
                    Assert.True(ProcessedEmailsDB.IsEmailProcessed(id, uid));
                    Assert.Contains(EVALUATION_ENDED, System.Net.WebUtility.HtmlDecode(ProcessedEmailsDB.GetProcessedEmailLog(id, uid)));

                    // Behind the gate the same email runs its source's action.
                    EmailProcessor.email_being_processed = email;
                    EmailProcessor.RunActionsFeededByEmailSourcesFiltersOrParsers();
                    EmailProcessor.email_being_processed = null;
                    Assert.Equal("yes", email.fields.GetValue("$action_ran"));
                }
            }
            finally
            {
                ItemsStore.actions.Remove(action);
                ItemsStore.sources.Remove(source);
                source.Dispose();
            }
        }
    }
}
