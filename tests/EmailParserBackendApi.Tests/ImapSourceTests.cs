using System;
using Xunit;

namespace EmailParserBackendApi.Tests
{
    public class ImapSourceTests : IClassFixture<DovecotServer>
    {
        readonly DovecotServer dovecot;

        public ImapSourceTests(DovecotServer dovecot)
        {
            TestEnvironment.EnsureInitialized();
            this.dovecot = dovecot;
        }

        [Fact]
        public void Smoke()
        {
            dovecot.Append("INBOX", DovecotServer.Message("a@example.com", "test@localhost", "One", "x"));
            dovecot.Append("Sub", DovecotServer.Message("a@example.com", "test@localhost", "Two", "x"));
            Assert.Single(dovecot.Messages("INBOX"));
            Assert.Single(dovecot.Messages("Sub"));
        }
    }
}
