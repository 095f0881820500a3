// Stand-in for MailBee.NET's MailBee namespace (not served by any registry): only the members the
// backend calls. The protocol events are raised from a MailKit protocol logger.
using System;
using MailKit;

namespace MailBee
{
    /// <summary>
    /// Library-wide settings. The licence key is kept but not checked: this stand-in needs none.
    /// </summary>
    public static class Global
    {
        public static string LicenseKey { get; set; }
    }

    /// <summary>
    /// Login methods a client may use. Auto lets the client pick; Regular is the plain
    /// LOGIN / USER-PASS command.
    /// </summary>
    [Flags]
    public enum AuthenticationMethods
    {
        None = 0,
        Regular = 1,
        SaslPlain = 4,
        SaslOAuth2 = 32,
        Auto = 0x10000
    }

    public delegate void DataTransferEventHandler(object sender, DataTransferEventArgs e);

    /// <summary>
    /// Raw bytes sent to or received from the server.
    /// </summary>
    public class DataTransferEventArgs : EventArgs
    {
        public DataTransferEventArgs(byte[] data)
        {
            Data = data;
        }

        public byte[] Data { get; private set; }
    }

    /// <summary>
    /// Hands MailKit's protocol log on to the DataSent / DataReceived events of its owner.
    /// </summary>
    internal class DataTransferLogger : IProtocolLogger
    {
        readonly object sender;
        readonly Func<DataTransferEventHandler> sent;
        readonly Func<DataTransferEventHandler> received;

        public DataTransferLogger(object sender, Func<DataTransferEventHandler> sent, Func<DataTransferEventHandler> received)
        {
            this.sender = sender;
            this.sent = sent;
            this.received = received;
        }

        public IAuthenticationSecretDetector AuthenticationSecretDetector { get; set; }

        public void LogConnect(Uri uri)
        {
        }

        /// <summary>
        /// Client data; passwords and tokens MailKit marks as secrets are replaced by '*'.
        /// </summary>
        public void LogClient(byte[] buffer, int offset, int count)
        {
            DataTransferEventHandler handler = sent();
            if (handler == null)
                return;
            byte[] data = new byte[count];
            Buffer.BlockCopy(buffer, offset, data, 0, count);
            if (AuthenticationSecretDetector != null)
            {
                foreach (AuthenticationSecret secret in AuthenticationSecretDetector.DetectSecrets(buffer, offset, count))
                {
                    for (int i = secret.StartIndex; i < secret.StartIndex + secret.Length; i++)
                        data[i - offset] = (byte)'*';
                }
            }
            handler(sender, new DataTransferEventArgs(data));
        }

        public void LogServer(byte[] buffer, int offset, int count)
        {
            DataTransferEventHandler handler = received();
            if (handler == null)
                return;
            byte[] data = new byte[count];
            Buffer.BlockCopy(buffer, offset, data, 0, count);
            handler(sender, new DataTransferEventArgs(data));
        }

        public void Dispose()
        {
        }
    }
}
