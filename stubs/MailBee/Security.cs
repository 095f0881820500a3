// Stand-in for MailBee.NET's MailBee.Security namespace (not served by any registry): only the
// members the backend calls. Mapped onto MailKit's SecureSocketOptions and SslProtocols.
using System;
using System.Security.Authentication;
using MailKit.Security;

namespace MailBee.Security
{
    /// <summary>
    /// When TLS starts. OnConnect: TLS right after the socket opens (ports 993/995/465).
    /// Manual: no TLS unless asked for. UseStartTls: STARTTLS right after the greeting.
    /// </summary>
    public enum SslStartupMode
    {
        OnConnect,
        Manual,
        UseStartTls
    }

    [Flags]
    public enum SecurityProtocol
    {
        Auto = 0,
        Tls1 = 4,
        Tls11 = 8,
        Tls12 = 16
    }

    internal static class SecurityMapping
    {
        public static SecureSocketOptions ToSocketOptions(SslStartupMode mode)
        {
            return mode == SslStartupMode.OnConnect ? SecureSocketOptions.SslOnConnect : mode == SslStartupMode.UseStartTls ? SecureSocketOptions.StartTls : SecureSocketOptions.None;
        }

        public static SslProtocols ToSslProtocols(SecurityProtocol protocol)
        {
            SslProtocols result = SslProtocols.None;
            if ((protocol & SecurityProtocol.Tls1) != 0)
                result |= SslProtocols.Tls;
            if ((protocol & SecurityProtocol.Tls11) != 0)
                result |= SslProtocols.Tls11;
            if ((protocol & SecurityProtocol.Tls12) != 0)
                result |= SslProtocols.Tls12;
            return result;
        }
    }
}
