using System.Diagnostics;
using System.Linq;

namespace EmailParserFrontendApp.InternalServices
{
    public static class WindowsServiceHelper
    {
        /// <summary>
        /// True when the backend runs as a Windows service: services run in session 0, where no
        /// user's embedded copy runs.
        /// </summary>
        public static bool IsRunning()
        {
            try
            {
                return Process.GetProcessesByName("email_parser_api").Any(p => p.SessionId == 0);
            }
            catch
            {
                return false;
            }
        }
    }
}
