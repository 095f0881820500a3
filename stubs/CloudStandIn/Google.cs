using System.Net;

namespace CloudStandIn
{
    /// <summary>The Google part of the stand-in server.</summary>
    internal static class Google
    {
        public static bool Handle(HttpListenerContext context)
        {
            return false;
        }
    }
}
