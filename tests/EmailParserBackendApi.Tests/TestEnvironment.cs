using System;
using System.Configuration;
using System.IO;
using Xunit;

// The backend keeps its state in statics (items, output, the processed-emails database), so the
// tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EmailParserBackendApi.Tests
{
    /// <summary>
    /// Gives the test run an application data folder of its own (Mono reads it from
    /// XDG_CONFIG_HOME), before any backend class builds a path from it.
    /// </summary>
    public static class TestEnvironment
    {
        public static readonly string app_data_folder;

        static TestEnvironment()
        {
            app_data_folder = Path.Combine(Path.GetTempPath(), "ep_tests_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(app_data_folder);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", app_data_folder);
        }

        public static void EnsureInitialized()
        {
        }

        /// <summary>Sets an appSettings value of the running test process, as the backend's App.config would.</summary>
        public static void SetAppSetting(string key, string value)
        {
            Configuration configuration = ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None);
            configuration.AppSettings.Settings.Remove(key);
            configuration.AppSettings.Settings.Add(key, value);
            configuration.Save(ConfigurationSaveMode.Modified);
            ConfigurationManager.RefreshSection("appSettings");
        }

        /// <summary>A new empty folder under the test run's temporary folder.</summary>
        public static string NewFolder(string name)
        {
            string folder = Path.Combine(app_data_folder, name + "_" + Guid.NewGuid().ToString("N").Substring(0, 8));
            Directory.CreateDirectory(folder);
            return folder;
        }
    }
}
