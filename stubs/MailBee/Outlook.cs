// Stand-in for MailBee.NET's MailBee.Outlook namespace (not served by any registry): only the
// members the backend calls, over MsgKit (Outlook .msg to and from MIME).
using System.IO;
using MailBee.Mime;

namespace MailBee.Outlook
{
    public class MsgConvert
    {
        /// <summary>
        /// Reads an Outlook .msg file as a MIME message.
        /// </summary>
        public MailMessage MsgToMailMessage(string msgFilename)
        {
            using (FileStream input = File.OpenRead(msgFilename))
            using (MemoryStream output = new MemoryStream())
            {
                MsgKit.Converter.ConvertMsgToEml(input, output);
                return MailMessage.FromBytes(output.ToArray());
            }
        }

        /// <summary>
        /// Writes the .eml file as an Outlook .msg file.
        /// </summary>
        public void EmlToMsg(string emlFilename, string msgFilename)
        {
            MsgKit.Converter.ConvertEmlToMsg(emlFilename, msgFilename);
        }
    }
}
