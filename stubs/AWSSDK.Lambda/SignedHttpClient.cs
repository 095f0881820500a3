// Part of the stand-ins for AWSSDK.Lambda and AWSSDK.IdentityManagement (not served by any registry;
// this file is compiled into both): sends AWS Signature Version 4 signed requests over HttpClient,
// using AWSSDK.Core's AWS4Signer for the signing key and signature.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using Amazon.Runtime.Internal.Auth;
using Amazon.Util;

namespace Amazon.Runtime.Internal
{
    internal sealed class SignedHttpResponse
    {
        public HttpStatusCode StatusCode;
        public Dictionary<string, string> Headers = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public byte[] Body;
        public string RequestId;

        public bool IsSuccess { get { return (int)StatusCode >= 200 && (int)StatusCode < 300; } }
    }

    internal sealed class SignedHttpClient : IDisposable
    {
        readonly AWSCredentials credentials;
        readonly string service;
        readonly string signingRegion;
        readonly Uri baseUri;
        readonly HttpClient http;

        public SignedHttpClient(AWSCredentials credentials, string service, string signingRegion, Uri baseUri)
        {
            this.credentials = credentials;
            this.service = service;
            this.signingRegion = signingRegion;
            this.baseUri = baseUri;
            http = new HttpClient();
            http.DefaultRequestHeaders.ExpectContinue = false;
        }

        /// <summary>
        /// The base address for a service: AWS_ENDPOINT_URL_{serviceId} or AWS_ENDPOINT_URL when set
        /// (the SDKs' convention for local or alternative endpoints), else https://{defaultHost}.
        /// </summary>
        public static Uri ResolveEndpoint(string serviceId, string defaultHost)
        {
            string url = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL_" + serviceId);
            if (string.IsNullOrEmpty(url))
                url = Environment.GetEnvironmentVariable("AWS_ENDPOINT_URL");
            if (string.IsNullOrEmpty(url))
                url = "https://" + defaultHost;
            return new Uri(url);
        }

        /// <summary>
        /// Sends one request. path is already URI-encoded and starts with '/'; query is the encoded
        /// query string without '?', or null.
        /// </summary>
        public SignedHttpResponse Send(string method, string path, string query, IDictionary<string, string> headers, byte[] body, string contentType)
        {
            string basePath = baseUri.AbsolutePath.TrimEnd('/');
            string fullPath = basePath + path;
            Uri uri = new Uri(baseUri.GetLeftPart(UriPartial.Authority) + fullPath + (string.IsNullOrEmpty(query) ? "" : "?" + query));
            if (body == null)
                body = new byte[0];

            ImmutableCredentials creds = credentials.GetCredentials();
            Dictionary<string, string> signed = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            DateTime signedAt = AWS4Signer.InitializeHeaders(signed, uri);
            string bodyHash = AWSSDKUtils.ToHex(AWS4Signer.ComputeHash(body), true);
            signed["X-Amz-Content-SHA256"] = bodyHash;
            if (creds.UseToken)
                signed["X-Amz-Security-Token"] = creds.Token;
            if (contentType != null)
                signed["Content-Type"] = contentType;
            if (headers != null)
                foreach (var h in headers)
                    signed[h.Key] = h.Value;

            // Canonical request (SigV4): path segments encoded once more (all services but S3),
            // sorted query, lower-case sorted headers with trimmed values, payload hash.
            var sorted = signed.Select(h => new KeyValuePair<string, string>(h.Key.ToLowerInvariant(), h.Value.Trim()))
                .OrderBy(h => h.Key, StringComparer.Ordinal).ToList();
            string signedHeaders = string.Join(";", sorted.Select(h => h.Key));
            StringBuilder canonical = new StringBuilder();
            canonical.Append(method).Append('\n');
            canonical.Append(fullPath.Length == 0 ? "/" : string.Join("/", fullPath.Split('/').Select(UriEncode))).Append('\n');
            canonical.Append(CanonicalQuery(query)).Append('\n');
            foreach (var h in sorted)
                canonical.Append(h.Key).Append(':').Append(h.Value).Append('\n');
            canonical.Append('\n').Append(signedHeaders).Append('\n').Append(bodyHash);

            AWS4SigningResult signature = AWS4Signer.ComputeSignature(creds.AccessKey, creds.SecretKey, signingRegion, signedAt, service, signedHeaders, canonical.ToString());

            HttpRequestMessage request = new HttpRequestMessage(new HttpMethod(method), uri);
            if (method != "GET")
            {
                request.Content = new ByteArrayContent(body);
                if (contentType != null)
                    request.Content.Headers.ContentType = MediaTypeHeaderValue.Parse(contentType);
            }
            foreach (var h in signed)
            {
                // Host is set by HttpClient from the address; Content-Type goes with the content.
                if (h.Key.Equals("Host", StringComparison.OrdinalIgnoreCase) || h.Key.Equals("Content-Type", StringComparison.OrdinalIgnoreCase))
                    continue;
                request.Headers.TryAddWithoutValidation(h.Key, h.Value);
            }
            request.Headers.TryAddWithoutValidation("Authorization", signature.ForAuthorizationHeader);

            using (HttpResponseMessage response = http.SendAsync(request).ConfigureAwait(false).GetAwaiter().GetResult())
            {
                SignedHttpResponse result = new SignedHttpResponse();
                result.StatusCode = response.StatusCode;
                foreach (var h in response.Headers.Concat(response.Content.Headers))
                    result.Headers[h.Key] = string.Join(",", h.Value);
                result.Body = response.Content.ReadAsByteArrayAsync().ConfigureAwait(false).GetAwaiter().GetResult();
                string requestId;
                if (result.Headers.TryGetValue("x-amzn-RequestId", out requestId) || result.Headers.TryGetValue("x-amz-request-id", out requestId))
                    result.RequestId = requestId;
                return result;
            }
        }

        /// <summary>RFC 3986 percent-encoding of everything but the unreserved characters, as SigV4 requires.</summary>
        public static string UriEncode(string value)
        {
            StringBuilder sb = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value))
            {
                char c = (char)b;
                if ((c >= 'A' && c <= 'Z') || (c >= 'a' && c <= 'z') || (c >= '0' && c <= '9') || c == '-' || c == '_' || c == '.' || c == '~')
                    sb.Append(c);
                else
                    sb.Append('%').Append(b.ToString("X2"));
            }
            return sb.ToString();
        }

        static string CanonicalQuery(string query)
        {
            if (string.IsNullOrEmpty(query))
                return "";
            return string.Join("&", query.Split('&').Select(p =>
            {
                int eq = p.IndexOf('=');
                return eq < 0 ? p + "=" : p;
            }).OrderBy(p => p, StringComparer.Ordinal));
        }

        public void Dispose()
        {
            http.Dispose();
        }
    }
}
