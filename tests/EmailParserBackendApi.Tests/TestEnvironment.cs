using System;
using System.Collections.Specialized;
using System.Configuration;
using System.IO;
using System.Reflection;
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
            // Sources the tests start keep timers and waits on pool threads; Mono adds pool threads
            // slowly, so an HTTP call's continuation could wait past its timeout.
            System.Threading.ThreadPool.SetMinThreads(64, 64);
        }

        public static void EnsureInitialized()
        {
        }

        /// <summary>
        /// Sets an appSettings value of the running test process, as the backend's App.config would.
        /// Mono reads the configuration once (RefreshSection does nothing), and System.Web, which the
        /// backend uses, replaces it on first use: so System.Web is used first, and the value is then
        /// set in the one collection ConfigurationManager.AppSettings keeps.
        /// </summary>
        public static void SetAppSetting(string key, string value)
        {
            Type.GetType("System.Web.HttpUtility, System.Web, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b03f5f7f11d50a3a")
                .GetMethod("UrlEncode", new Type[] { typeof(string) }).Invoke(null, new object[] { "a b" });
            NameValueCollection settings = ConfigurationManager.AppSettings;
            typeof(NameObjectCollectionBase).GetProperty("IsReadOnly", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(settings, false);
            settings.Set(key, value);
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
