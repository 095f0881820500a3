using System;
using System.Net;
using System.Text;
using System.Web;

namespace CloudStandIn
{
    /// <summary>
    /// Google's and Microsoft's sign-in, as a plain stand-in: the authorize address redirects at once
    /// with a code for the account named in login_hint; the token address exchanges the code, or a
    /// refresh token, for tokens. Any client id is accepted.
    /// </summary>
    internal static class SignIn
    {
        public static bool Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            if (path == "/o/oauth2/v2/auth" || path == "/common/oauth2/v2.0/authorize")
            {
                var query = context.Request.QueryString;
                string account = query["login_hint"];
                if (string.IsNullOrEmpty(account) || string.IsNullOrEmpty(query["redirect_uri"]))
                {
                    Http.WriteText(context, 400, "text/plain", "login_hint and redirect_uri are required");
                    return true;
                }
                string code = "code_" + Convert.ToBase64String(Encoding.UTF8.GetBytes(account));
                string redirect = query["redirect_uri"] + (query["redirect_uri"].Contains("?") ? "&" : "?") + "code=" + HttpUtility.UrlEncode(code)
                    + (query["state"] != null ? "&state=" + HttpUtility.UrlEncode(query["state"]) : "");
                Http.Redirect(context, redirect);
                return true;
            }
            if ((path == "/token" || path == "/common/oauth2/v2.0/token") && context.Request.HttpMethod == "POST")
            {
                var form = HttpUtility.ParseQueryString(Http.ReadBodyText(context));
                Store.Token token = null;
                if (form["grant_type"] == "authorization_code" && (form["code"] ?? "").StartsWith("code_"))
                    token = Store.IssueToken(Encoding.UTF8.GetString(Convert.FromBase64String(form["code"].Substring(5))));
                else if (form["grant_type"] == "refresh_token")
                    token = Store.RefreshToken(form["refresh_token"]);
                if (token == null)
                {
                    Http.WriteJson(context, 400, new { error = "invalid_grant", error_description = "Unknown code or refresh token" });
                    return true;
                }
                Http.WriteJson(context, 200, new
                {
                    access_token = token.access_token,
                    refresh_token = token.refresh_token,
                    expires_in = (int)(token.expires - DateTime.UtcNow).TotalSeconds,
                    token_type = "Bearer",
                    scope = form["scope"] ?? ""
                });
                return true;
            }
            return false;
        }
    }
}
