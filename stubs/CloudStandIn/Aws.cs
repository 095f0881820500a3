using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace CloudStandIn
{
    /// <summary>
    /// AWS Lambda (REST API 2015-03-31: list, create, update code and configuration, invoke) and IAM
    /// (Query API 2010-05-08: ListRoles, CreateRole), for the requests the Lambda and IAM clients send.
    /// Every request must carry a valid Signature Version 4 signature by a key listed in
    /// files/aws/credentials.json ({"access key id": "secret key"}).
    /// A function is files/lambda/&lt;region&gt;/&lt;name&gt;.zip (its code, as uploaded) and
    /// &lt;name&gt;.json (its configuration); an invocation unpacks the zip into a temporary folder and
    /// runs the handler's module with node on the payload. Roles are files/iam/&lt;role name&gt;.json.
    /// </summary>
    internal static class Aws
    {
        const string Account = "123456789012";
        const string LambdaPath = "/2015-03-31/functions";
        const string IamNamespace = "https://iam.amazonaws.com/doc/2010-05-08/";

        public static bool Handle(HttpListenerContext context)
        {
            string path = context.Request.Url.AbsolutePath;
            string authorization = context.Request.Headers["Authorization"] ?? "";
            bool lambda = path == LambdaPath || path.StartsWith(LambdaPath + "/");
            bool iam = path == "/" && context.Request.HttpMethod == "POST" && authorization.Contains("/iam/aws4_request");
            if (!lambda && !iam)
                return false;

            byte[] body = Http.ReadBody(context);
            string region;
            string error = CheckSignature(context, body, out region);
            if (error != null)
            {
                bool unknown_key = error.StartsWith("UnrecognizedClient");
                if (iam)
                    IamError(context, 403, unknown_key ? "InvalidClientTokenId" : "SignatureDoesNotMatch", error.Substring(error.IndexOf(':') + 1));
                else
                    LambdaError(context, 403, unknown_key ? "UnrecognizedClientException" : "InvalidSignatureException", error.Substring(error.IndexOf(':') + 1));
                return true;
            }
            if (iam)
                Iam(context, HttpUtility.ParseQueryString(Encoding.UTF8.GetString(body)));
            else
                Lambda(context, region, path.Substring(LambdaPath.Length), body);
            return true;
        }

        // ---- Signature Version 4 ----

        /// <summary>null when the request is signed by a known key; else "Code:message".</summary>
        static string CheckSignature(HttpListenerContext context, byte[] body, out string region)
        {
            region = null;
            string authorization = context.Request.Headers["Authorization"] ?? "";
            Match m = Regex.Match(authorization, @"^AWS4-HMAC-SHA256 Credential=([^/]+)/(\d{8})/([^/]+)/([^/]+)/aws4_request,\s*SignedHeaders=([^,]+),\s*Signature=([0-9a-f]{64})$");
            if (!m.Success)
                return "IncompleteSignature:Authorization header requires a Signature Version 4 Credential, SignedHeaders and Signature.";
            string key_id = m.Groups[1].Value, date = m.Groups[2].Value, service = m.Groups[4].Value;
            region = m.Groups[3].Value;
            string credentials_path = Path.Combine(Store.FilesFolder("aws"), "credentials.json");
            var keys = File.Exists(credentials_path) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(credentials_path)) : new Dictionary<string, string>();
            string secret;
            if (!keys.TryGetValue(key_id, out secret))
                return "UnrecognizedClient:The security token included in the request is invalid.";

            string amz_date = context.Request.Headers["X-Amz-Date"] ?? "";
            string body_hash = Hex(SHA256.Create().ComputeHash(body));
            string[] signed_headers = m.Groups[5].Value.Split(';');
            string raw_path = context.Request.RawUrl.Split('?')[0];
            string query = context.Request.RawUrl.Contains("?") ? context.Request.RawUrl.Substring(context.Request.RawUrl.IndexOf('?') + 1) : "";
            StringBuilder canonical = new StringBuilder();
            canonical.Append(context.Request.HttpMethod).Append('\n');
            canonical.Append(string.Join("/", raw_path.Split('/').Select(UriEncode))).Append('\n');
            canonical.Append(string.Join("&", query.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Contains("=") ? p : p + "=").OrderBy(p => p, StringComparer.Ordinal))).Append('\n');
            foreach (string name in signed_headers)
                canonical.Append(name).Append(':').Append(Regex.Replace((context.Request.Headers[name] ?? "").Trim(), " +", " ")).Append('\n');
            canonical.Append('\n').Append(m.Groups[5].Value).Append('\n').Append(body_hash);

            string scope = date + "/" + region + "/" + service + "/aws4_request";
            string string_to_sign = "AWS4-HMAC-SHA256\n" + amz_date + "\n" + scope + "\n" + Hex(SHA256.Create().ComputeHash(Encoding.UTF8.GetBytes(canonical.ToString())));
            byte[] signing_key = Encoding.UTF8.GetBytes("AWS4" + secret);
            foreach (string part in new[] { date, region, service, "aws4_request" })
                signing_key = new HMACSHA256(signing_key).ComputeHash(Encoding.UTF8.GetBytes(part));
            string signature = Hex(new HMACSHA256(signing_key).ComputeHash(Encoding.UTF8.GetBytes(string_to_sign)));
            if (signature != m.Groups[6].Value || !signed_headers.Contains("host") || !amz_date.StartsWith(date))
                return "SignatureDoesNotMatch:The request signature we calculated does not match the signature you provided. Check your AWS Secret Access Key and signing method.";
            if (service == "iam" && region != "us-east-1")
                return "SignatureDoesNotMatch:Credential should be scoped to a valid region, not '" + region + "'.";
            return null;
        }

        static string Hex(byte[] bytes)
        {
            return string.Concat(bytes.Select(b => b.ToString("x2")));
        }

        static string UriEncode(string value)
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

        // ---- Lambda ----

        static void LambdaError(HttpListenerContext context, int status, string type, string message)
        {
            context.Response.Headers["X-Amzn-ErrorType"] = type;
            context.Response.Headers["x-amzn-RequestId"] = Guid.NewGuid().ToString();
            Http.WriteJson(context, status, new { Type = status >= 500 ? "Service" : "User", message = message });
        }

        static void Lambda(HttpListenerContext context, string region, string rest, byte[] body)
        {
            string folder = Path.Combine(Store.FilesFolder("lambda"), region);
            Directory.CreateDirectory(folder);
            string method = context.Request.HttpMethod;
            context.Response.Headers["x-amzn-RequestId"] = Guid.NewGuid().ToString();

            if (method == "GET" && (rest == "" || rest == "/"))
            {
                var functions = Directory.GetFiles(folder, "*.json").Select(f => JObject.Parse(File.ReadAllText(f)))
                    .OrderBy(f => (string)f["FunctionName"], StringComparer.Ordinal).ToList();
                Http.WriteJson(context, 200, new { Functions = functions, NextMarker = (string)null });
                return;
            }
            if (method == "POST" && rest == "")
            {
                JObject request = ParseJson(context, body);
                if (request == null)
                    return;
                string name = (string)request["FunctionName"];
                string role = (string)request["Role"];
                string runtime = (string)request["Runtime"] ?? "";
                string zip = (string)request.SelectToken("Code.ZipFile");
                if (string.IsNullOrEmpty(name) || !Regex.IsMatch(name, "^[a-zA-Z0-9_-]{1,64}$"))
                    LambdaError(context, 400, "InvalidParameterValueException", "1 validation error detected: Value '" + name + "' at 'functionName' failed to satisfy constraint: Member must satisfy regular expression pattern: [a-zA-Z0-9-_]+");
                else if (File.Exists(Path.Combine(folder, name + ".json")))
                    LambdaError(context, 409, "ResourceConflictException", "Function already exist: " + name);
                else if (role == null || !File.Exists(Path.Combine(Store.FilesFolder("iam"), role.Substring(role.LastIndexOf('/') + 1) + ".json")) || !role.StartsWith("arn:aws:iam::" + Account + ":role/"))
                    LambdaError(context, 400, "InvalidParameterValueException", "The role defined for the function cannot be assumed by Lambda.");
                else if (!runtime.StartsWith("nodejs"))
                    LambdaError(context, 400, "InvalidParameterValueException", "The runtime parameter of " + runtime + " is not supported by this stand-in (node only).");
                else if (zip == null)
                    LambdaError(context, 400, "InvalidParameterValueException", "Please provide a source for function code.");
                else
                {
                    var configuration = new JObject
                    {
                        ["FunctionName"] = name,
                        ["FunctionArn"] = "arn:aws:lambda:" + region + ":" + Account + ":function:" + name,
                        ["Runtime"] = runtime,
                        ["Role"] = role,
                        ["Handler"] = (string)request["Handler"] ?? "index.handler",
                        ["Description"] = (string)request["Description"] ?? "",
                        ["Timeout"] = (int?)request["Timeout"] ?? 3,
                        ["MemorySize"] = (int?)request["MemorySize"] ?? 128,
                        ["PackageType"] = (string)request["PackageType"] ?? "Zip",
                        ["Version"] = "$LATEST",
                        ["State"] = "Active"
                    };
                    if (SetCode(context, folder, configuration, zip))
                        Http.WriteJson(context, 201, configuration);
                }
                return;
            }

            Match m = Regex.Match(rest, "^/([^/]+)(/code|/configuration|/invocations)?/?$");
            string function_name = m.Success ? HttpUtility.UrlDecode(m.Groups[1].Value) : "";
            string config_path = Path.Combine(folder, function_name + ".json");
            if (!m.Success || function_name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                LambdaError(context, 404, "UnknownOperationException", "Unknown operation " + method + " " + rest);
                return;
            }
            if (!File.Exists(config_path))
            {
                LambdaError(context, 404, "ResourceNotFoundException", "Function not found: arn:aws:lambda:" + region + ":" + Account + ":function:" + function_name);
                return;
            }
            JObject config = JObject.Parse(File.ReadAllText(config_path));
            string operation = m.Groups[2].Value;
            if (method == "GET" && operation == "")
                Http.WriteJson(context, 200, new { Configuration = config });
            else if (method == "GET" && operation == "/configuration")
                Http.WriteJson(context, 200, config);
            else if (method == "PUT" && operation == "/code")
            {
                JObject request = ParseJson(context, body);
                if (request == null)
                    return;
                if ((string)request["ZipFile"] == null)
                    LambdaError(context, 400, "InvalidParameterValueException", "Please provide a source for function code.");
                else if (SetCode(context, folder, config, (string)request["ZipFile"]))
                    Http.WriteJson(context, 200, config);
            }
            else if (method == "PUT" && operation == "/configuration")
            {
                JObject request = ParseJson(context, body);
                if (request == null)
                    return;
                foreach (string field in new[] { "Description", "Handler", "Role", "Runtime", "Timeout", "MemorySize" })
                    if (request[field] != null)
                        config[field] = request[field];
                config["LastModified"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff+0000");
                File.WriteAllText(config_path, config.ToString());
                Http.WriteJson(context, 200, config);
            }
            else if (method == "POST" && operation == "/invocations")
                Invoke(context, folder, config, body);
            else
                LambdaError(context, 404, "UnknownOperationException", "Unknown operation " + method + " " + rest);
        }

        static JObject ParseJson(HttpListenerContext context, byte[] body)
        {
            try
            {
                return JObject.Parse(Encoding.UTF8.GetString(body));
            }
            catch (JsonException)
            {
                LambdaError(context, 400, "InvalidRequestContentException", "Could not parse request body into json");
                return null;
            }
        }

        /// <summary>Stores a base64 zip as the function's code; false (answered) when it is no zip.</summary>
        static bool SetCode(HttpListenerContext context, string folder, JObject configuration, string zip_base64)
        {
            byte[] zip;
            try
            {
                zip = Convert.FromBase64String(zip_base64);
                using (new ZipArchive(new MemoryStream(zip), ZipArchiveMode.Read)) { }
            }
            catch (Exception e) when (e is FormatException || e is InvalidDataException)
            {
                LambdaError(context, 400, "InvalidParameterValueException", "Could not unzip uploaded file. Please check your file, then try to upload again.");
                return false;
            }
            string name = (string)configuration["FunctionName"];
            File.WriteAllBytes(Path.Combine(folder, name + ".zip"), zip);
            configuration["CodeSha256"] = Convert.ToBase64String(SHA256.Create().ComputeHash(zip));
            configuration["CodeSize"] = zip.Length;
            configuration["LastModified"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff+0000");
            File.WriteAllText(Path.Combine(folder, name + ".json"), configuration.ToString());
            return true;
        }

        /// <summary>
        /// Node program that loads the handler's module, calls its handler with the event (a promise,
        /// a value or the callback's answer), and writes {result} or {error} to the result file;
        /// console output goes to stdout/stderr as Lambda's log lines.
        /// argv: module path, handler name, event file, result file, request id.
        /// </summary>
        const string NodeWrapper = @"
const fs = require('fs');
const [modulePath, handlerName, eventFile, resultFile, requestId] = process.argv.slice(2);
for (const [name, level] of [['log', 'INFO'], ['info', 'INFO'], ['warn', 'WARN'], ['error', 'ERROR']]) {
  const write = require('util').format;
  console[name] = (...args) => process.stdout.write(new Date().toISOString() + '\t' + requestId + '\t' + level + '\t' + write(...args) + '\n');
}
let done = false;
function finish(error, result) {
  if (done) return;
  done = true;
  if (error) {
    const e = error instanceof Error ? error : new Error(String(error));
    console.error('Invoke Error', JSON.stringify({ errorType: e.name, errorMessage: e.message }));
    fs.writeFileSync(resultFile, JSON.stringify({ error: { errorType: e.name, errorMessage: e.message, trace: String(e.stack || '').split('\n') } }));
  } else
    fs.writeFileSync(resultFile, JSON.stringify({ result: result === undefined ? null : result }));
}
try {
  const handler = require(modulePath)[handlerName];
  if (typeof handler !== 'function') throw Object.assign(new Error(modulePath.split('/').pop() + '.' + handlerName + ' is undefined or not exported'), { name: 'Runtime.HandlerNotFound' });
  const context = { awsRequestId: requestId, functionName: process.env.AWS_LAMBDA_FUNCTION_NAME, getRemainingTimeInMillis: () => 3000 };
  const answer = handler(JSON.parse(fs.readFileSync(eventFile, 'utf8')), context, finish);
  if (answer && typeof answer.then === 'function') answer.then(r => finish(null, r), finish);
  else if (handler.length < 3) finish(null, answer);
} catch (e) { finish(e); }
";

        static void Invoke(HttpListenerContext context, string folder, JObject config, byte[] body)
        {
            string invocation_type = context.Request.Headers["X-Amz-Invocation-Type"] ?? "RequestResponse";
            if (invocation_type != "RequestResponse")
            {
                LambdaError(context, 400, "InvalidParameterValueException", "This stand-in runs RequestResponse invocations only.");
                return;
            }
            string payload = body.Length == 0 ? "{}" : Encoding.UTF8.GetString(body);
            try
            {
                JToken.Parse(payload);
            }
            catch (JsonException)
            {
                LambdaError(context, 400, "InvalidRequestContentException", "Could not parse request body into json: Could not parse payload into json");
                return;
            }

            string name = (string)config["FunctionName"];
            string handler = (string)config["Handler"] ?? "index.handler";
            string work = Path.Combine(Path.GetTempPath(), "cloudstandin_lambda_" + Guid.NewGuid().ToString("N"));
            string request_id = Guid.NewGuid().ToString();
            StringBuilder log = new StringBuilder("START RequestId: " + request_id + " Version: $LATEST\n");
            string result_json;
            Stopwatch watch = Stopwatch.StartNew();
            try
            {
                Directory.CreateDirectory(Path.Combine(work, "task"));
                using (ZipArchive zip = new ZipArchive(File.OpenRead(Path.Combine(folder, name + ".zip")), ZipArchiveMode.Read))
                    foreach (ZipArchiveEntry entry in zip.Entries.Where(e => e.Name != ""))
                    {
                        string target = Path.Combine(work, "task", entry.FullName);
                        Directory.CreateDirectory(Path.GetDirectoryName(target));
                        using (Stream source = entry.Open(), destination = File.Create(target))
                            source.CopyTo(destination);
                    }
                File.WriteAllText(Path.Combine(work, "wrapper.js"), NodeWrapper);
                File.WriteAllText(Path.Combine(work, "event.json"), payload);
                string module_path = Path.Combine(work, "task", handler.Substring(0, Math.Max(0, handler.LastIndexOf('.'))));
                string handler_name = handler.Substring(handler.LastIndexOf('.') + 1);

                ProcessStartInfo start = new ProcessStartInfo("node")
                {
                    Arguments = string.Join(" ", new[] { Path.Combine(work, "wrapper.js"), module_path, handler_name, Path.Combine(work, "event.json"), Path.Combine(work, "result.json"), request_id }.Select(a => "\"" + a + "\"")),
                    WorkingDirectory = Path.Combine(work, "task"),
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    RedirectStandardError = true
                };
                start.EnvironmentVariables["AWS_LAMBDA_FUNCTION_NAME"] = name;
                int timeout = (int?)config["Timeout"] ?? 3;
                using (Process node = Process.Start(start))
                {
                    var output = node.StandardOutput.ReadToEndAsync();
                    var errors = node.StandardError.ReadToEndAsync();
                    // node's own start-up is not counted by Lambda, hence the extra seconds.
                    bool ended = node.WaitForExit((timeout + 2) * 1000);
                    if (!ended)
                        node.Kill();
                    node.WaitForExit();
                    log.Append(output.Result).Append(errors.Result);
                    string result_path = Path.Combine(work, "result.json");
                    if (!ended)
                    {
                        log.Append(DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss.fff'Z'") + " " + request_id + " Task timed out after " + timeout + ".00 seconds\n");
                        result_json = JsonConvert.SerializeObject(new { error = new { errorType = "Sandbox.Timedout", errorMessage = "Task timed out after " + timeout + ".00 seconds" } });
                    }
                    else if (File.Exists(result_path))
                        result_json = File.ReadAllText(result_path);
                    else
                        result_json = JsonConvert.SerializeObject(new { error = new { errorType = "Runtime.ExitError", errorMessage = "RequestId: " + request_id + " Error: Runtime exited with error: exit status " + node.ExitCode } });
                }
            }
            finally
            {
                try { Directory.Delete(work, true); } catch (IOException) { }
            }
            log.Append("END RequestId: " + request_id + "\n");
            log.Append("REPORT RequestId: " + request_id + "\tDuration: " + watch.ElapsedMilliseconds + " ms\tBilled Duration: " + watch.ElapsedMilliseconds + " ms\tMemory Size: " + ((int?)config["MemorySize"] ?? 128) + " MB\n");

            JObject answer = JObject.Parse(result_json);
            if (answer["error"] != null)
                context.Response.Headers["X-Amz-Function-Error"] = "Unhandled";
            if ((context.Request.Headers["X-Amz-Log-Type"] ?? "") == "Tail")
            {
                // The last 4 KB of the log, as Lambda gives.
                byte[] tail = Encoding.UTF8.GetBytes(log.ToString());
                context.Response.Headers["X-Amz-Log-Result"] = Convert.ToBase64String(tail, Math.Max(0, tail.Length - 4096), Math.Min(4096, tail.Length));
            }
            context.Response.Headers["X-Amz-Executed-Version"] = "$LATEST";
            Http.WriteText(context, 200, "application/json", (answer["error"] ?? answer["result"]).ToString(Formatting.None));
        }

        // ---- IAM ----

        static void IamError(HttpListenerContext context, int status, string code, string message)
        {
            Http.WriteText(context, status, "text/xml", "<ErrorResponse xmlns=\"" + IamNamespace + "\"><Error><Type>Sender</Type><Code>" + code + "</Code><Message>"
                + SecurityElement.Escape(message) + "</Message></Error><RequestId>" + Guid.NewGuid() + "</RequestId></ErrorResponse>");
        }

        static string RoleXml(JObject role)
        {
            return "<Path>/</Path><RoleName>" + SecurityElement.Escape((string)role["RoleName"]) + "</RoleName><RoleId>" + (string)role["RoleId"] + "</RoleId><Arn>"
                + SecurityElement.Escape((string)role["Arn"]) + "</Arn><CreateDate>" + (string)role["CreateDate"] + "</CreateDate><AssumeRolePolicyDocument>"
                + SecurityElement.Escape(Uri.EscapeDataString((string)role["AssumeRolePolicyDocument"])) + "</AssumeRolePolicyDocument><Description>"
                + SecurityElement.Escape((string)role["Description"] ?? "") + "</Description>";
        }

        static void IamAnswer(HttpListenerContext context, string action, string result)
        {
            Http.WriteText(context, 200, "text/xml", "<" + action + "Response xmlns=\"" + IamNamespace + "\"><" + action + "Result>" + result + "</" + action + "Result><ResponseMetadata><RequestId>"
                + Guid.NewGuid() + "</RequestId></ResponseMetadata></" + action + "Response>");
        }

        static void Iam(HttpListenerContext context, System.Collections.Specialized.NameValueCollection form)
        {
            string folder = Store.FilesFolder("iam");
            string action = form["Action"];
            if (form["Version"] != "2010-05-08")
                IamError(context, 400, "InvalidAction", "Could not find operation " + action + " for version " + form["Version"]);
            else if (action == "ListRoles")
            {
                var roles = Directory.GetFiles(folder, "*.json").Select(f => JObject.Parse(File.ReadAllText(f))).OrderBy(r => (string)r["RoleName"], StringComparer.Ordinal);
                IamAnswer(context, action, "<IsTruncated>false</IsTruncated><Roles>" + string.Concat(roles.Select(r => "<member>" + RoleXml(r) + "</member>")) + "</Roles>");
            }
            else if (action == "CreateRole")
            {
                string name = form["RoleName"] ?? "";
                string document = form["AssumeRolePolicyDocument"];
                bool document_ok = true;
                try
                {
                    JObject.Parse(document ?? "");
                }
                catch (JsonException)
                {
                    document_ok = false;
                }
                if (!Regex.IsMatch(name, @"^[\w+=,.@-]{1,64}$"))
                    IamError(context, 400, "ValidationError", "1 validation error detected: Value '" + name + "' at 'roleName' failed to satisfy constraint: Member must satisfy regular expression pattern: [\\w+=,.@-]+");
                else if (!document_ok)
                    IamError(context, 400, "MalformedPolicyDocument", "This policy contains invalid Json");
                else if (File.Exists(Path.Combine(folder, name + ".json")))
                    IamError(context, 409, "EntityAlreadyExists", "Role with name " + name + " already exists.");
                else
                {
                    var role = new JObject
                    {
                        ["RoleName"] = name,
                        ["RoleId"] = "AROA" + Guid.NewGuid().ToString("N").Substring(0, 17).ToUpperInvariant(),
                        ["Arn"] = "arn:aws:iam::" + Account + ":role/" + name,
                        ["CreateDate"] = DateTime.UtcNow.ToString("yyyy-MM-dd'T'HH:mm:ss'Z'"),
                        ["AssumeRolePolicyDocument"] = document,
                        ["Description"] = form["Description"] ?? ""
                    };
                    File.WriteAllText(Path.Combine(folder, name + ".json"), role.ToString());
                    IamAnswer(context, action, "<Role>" + RoleXml(role) + "</Role>");
                }
            }
            else
                IamError(context, 400, "InvalidAction", "Could not find operation " + action + " for version 2010-05-08");
        }
    }
}
