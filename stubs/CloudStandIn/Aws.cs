using System.Net;

namespace CloudStandIn
{
    /// <summary>The Aws part of the stand-in server.</summary>
    internal static class Aws
    {
        public static bool Handle(HttpListenerContext context)
        {
            return false;
        }
    }
}
