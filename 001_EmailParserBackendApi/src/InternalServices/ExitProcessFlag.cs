/*
 * Exposes one process-wide ManualResetEvent, created unsignaled, for any code to signal or await.
 */
using System.Threading;

namespace EmailParserBackendApi.InternalServices
{
    public static class ExitProcessFlag
    {
        public static ManualResetEvent exit_process_flag = new ManualResetEvent(false);
    }
}
