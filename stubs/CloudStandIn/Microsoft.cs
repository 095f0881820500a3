using System.Net;

namespace CloudStandIn
{
    /// <summary>The Microsoft part of the stand-in server.</summary>
    internal static class Microsoft
    {
        public static bool Handle(HttpListenerContext context)
        {
            return false;
        }
    }
}
