using System.Net;

namespace CloudStandIn
{
    /// <summary>The Ifttt part of the stand-in server.</summary>
    internal static class Ifttt
    {
        public static bool Handle(HttpListenerContext context)
        {
            return false;
        }
    }
}
