using System;
using System.Configuration;
using Xunit;
namespace EmailParserBackendApi.Tests
{
    public class ZzDiag
    {
        [Fact]
        public void Diag()
        {
            TestEnvironment.SetAppSetting("GoogleTokenUri", "http://x/token");
            throw new Exception("cfgfile=" + AppDomain.CurrentDomain.SetupInformation.ConfigurationFile + " exe=" + ConfigurationManager.OpenExeConfiguration(ConfigurationUserLevel.None).FilePath + " val=" + ConfigurationManager.AppSettings["GoogleTokenUri"] + " keys=" + string.Join(",", ConfigurationManager.AppSettings.AllKeys));
        }
    }
}
