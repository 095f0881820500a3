/*
 * Base for script-supplied email filters: subclasses decide whether each MailMessage passes, and
 * Print writes to general output.
 */
using EmailParserBackendApi.InternalServices;

namespace EmailParserBackendApi.ScriptingInterface
{
    public abstract class ScriptBasedEmailFilter
    {
        public abstract bool FilterEmail(System.Net.Mail.MailMessage msg);

        public void Print(string message)
        {
            OutputHandler.SendMessage(message, OutputHandler.MessageType.general);
        }
    }
}
