// Stand-in for AWSSDK.Lambda's Amazon.Lambda namespace (not served by any registry): only the members
// the backend's ActionAwsLambda calls. Each call is a SigV4-signed request to the Lambda REST API
// (2015-03-31) over HttpClient; AWSSDK.Core supplies credentials, regions and the signer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Text;
using Amazon.Lambda.Model;
using Amazon.Runtime;
using Amazon.Runtime.Internal;
using Newtonsoft.Json.Linq;

namespace Amazon.Lambda
{
    public class Runtime : ConstantClass
    {
        public static readonly Runtime Nodejs = new Runtime("nodejs");
        public static readonly Runtime Nodejs12X = new Runtime("nodejs12.x");

        public Runtime(string value) : base(value) { }
    }

    public class PackageType : ConstantClass
    {
        public static readonly PackageType Zip = new PackageType("Zip");

        public PackageType(string value) : base(value) { }
    }

    /// <summary>A function's state; Pending right after it is created, until it can be invoked.</summary>
    public class State : ConstantClass
    {
        public static readonly State Pending = new State("Pending");

        public State(string value) : base(value) { }
    }

    /// <summary>How the last update of a function's code or configuration went.</summary>
    public class LastUpdateStatus : ConstantClass
    {
        public static readonly LastUpdateStatus InProgress = new LastUpdateStatus("InProgress");

        public LastUpdateStatus(string value) : base(value) { }
    }

    public class InvocationType : ConstantClass
    {
        public static readonly InvocationType RequestResponse = new InvocationType("RequestResponse");

        public InvocationType(string value) : base(value) { }
    }

    public class LogType : ConstantClass
    {
        public static readonly LogType Tail = new LogType("Tail");

        public LogType(string value) : base(value) { }
    }

    /// <summary>An error answer from the Lambda service.</summary>
    [Serializable]
    public class AmazonLambdaException : AmazonServiceException
    {
        public AmazonLambdaException(string message, ErrorType errorType, string errorCode, string requestId, HttpStatusCode statusCode)
            : base(message, errorType, errorCode, requestId, statusCode) { }
    }

    public class AmazonLambdaClient : IDisposable
    {
        const string ApiPath = "/2015-03-31/functions";
        readonly SignedHttpClient client;

        /// <summary>
        /// Talks to lambda.{region}.{partition suffix}, or to AWS_ENDPOINT_URL_LAMBDA /
        /// AWS_ENDPOINT_URL when set; requests are signed for the given region.
        /// </summary>
        public AmazonLambdaClient(AWSCredentials credentials, RegionEndpoint region)
        {
#pragma warning disable 618 // the endpoint table of AWSSDK.Core still answers for the service's host name
            var endpoint = region.GetEndpointForService("lambda");
#pragma warning restore 618
            string signingRegion = string.IsNullOrEmpty(endpoint.AuthRegion) ? region.SystemName : endpoint.AuthRegion;
            client = new SignedHttpClient(credentials, "lambda", signingRegion, SignedHttpClient.ResolveEndpoint("LAMBDA", endpoint.Hostname));
        }

        public InvokeResponse Invoke(InvokeRequest request)
        {
            var headers = new Dictionary<string, string>();
            if (request.InvocationType != null)
                headers["X-Amz-Invocation-Type"] = request.InvocationType.Value;
            if (request.LogType != null)
                headers["X-Amz-Log-Type"] = request.LogType.Value;
            byte[] body = Encoding.UTF8.GetBytes(request.Payload ?? "");
            SignedHttpResponse r = Send("POST", ApiPath + "/" + SignedHttpClient.UriEncode(request.FunctionName) + "/invocations", null, headers, body);

            InvokeResponse response = new InvokeResponse();
            Fill(response, r);
            response.StatusCode = (int)r.StatusCode;
            string value;
            if (r.Headers.TryGetValue("X-Amz-Function-Error", out value))
                response.FunctionError = value;
            if (r.Headers.TryGetValue("X-Amz-Log-Result", out value))
                response.LogResult = value;
            response.Payload = new MemoryStream(r.Body);
            return response;
        }

        public ListFunctionsResponse ListFunctions(ListFunctionsRequest request)
        {
            string query = string.IsNullOrEmpty(request.Marker) ? null : "Marker=" + SignedHttpClient.UriEncode(request.Marker);
            SignedHttpResponse r = Send("GET", ApiPath + "/", query, null, null);
            ListFunctionsResponse response = new ListFunctionsResponse();
            Fill(response, r);
            JObject page = JObject.Parse(Encoding.UTF8.GetString(r.Body));
            response.NextMarker = (string)page["NextMarker"];
            JArray functions = page["Functions"] as JArray;
            if (functions != null)
            {
                foreach (JObject f in functions)
                {
                    response.Functions.Add(new FunctionConfiguration
                    {
                        FunctionName = (string)f["FunctionName"],
                        FunctionArn = (string)f["FunctionArn"],
                        Description = (string)f["Description"],
                        CodeSha256 = (string)f["CodeSha256"]
                    });
                }
            }
            return response;
        }

        public GetFunctionConfigurationResponse GetFunctionConfiguration(GetFunctionConfigurationRequest request)
        {
            SignedHttpResponse r = Send("GET", ApiPath + "/" + SignedHttpClient.UriEncode(request.FunctionName) + "/configuration", null, null, null);
            GetFunctionConfigurationResponse response = new GetFunctionConfigurationResponse();
            Fill(response, r);
            JObject f = JObject.Parse(Encoding.UTF8.GetString(r.Body));
            if (f["State"] != null)
                response.State = new State((string)f["State"]);
            if (f["LastUpdateStatus"] != null)
                response.LastUpdateStatus = new LastUpdateStatus((string)f["LastUpdateStatus"]);
            return response;
        }

        public CreateFunctionResponse CreateFunction(CreateFunctionRequest request)
        {
            JObject body = new JObject();
            Add(body, "FunctionName", request.FunctionName);
            Add(body, "Description", request.Description);
            Add(body, "Runtime", request.Runtime);
            Add(body, "PackageType", request.PackageType);
            Add(body, "Role", request.Role);
            Add(body, "Handler", request.Handler);
            if (request.Code != null)
            {
                JObject code = new JObject();
                if (request.Code.ZipFile != null)
                    code["ZipFile"] = Convert.ToBase64String(request.Code.ZipFile.ToArray());
                body["Code"] = code;
            }
            return ReadConfiguration(new CreateFunctionResponse(), SendJson("POST", ApiPath, body));
        }

        public UpdateFunctionCodeResponse UpdateFunctionCode(UpdateFunctionCodeRequest request)
        {
            JObject body = new JObject();
            if (request.ZipFile != null)
                body["ZipFile"] = Convert.ToBase64String(request.ZipFile.ToArray());
            return ReadConfiguration(new UpdateFunctionCodeResponse(), SendJson("PUT", ApiPath + "/" + SignedHttpClient.UriEncode(request.FunctionName) + "/code", body));
        }

        public UpdateFunctionConfigurationResponse UpdateFunctionConfiguration(UpdateFunctionConfigurationRequest request)
        {
            JObject body = new JObject();
            Add(body, "Description", request.Description);
            return ReadConfiguration(new UpdateFunctionConfigurationResponse(), SendJson("PUT", ApiPath + "/" + SignedHttpClient.UriEncode(request.FunctionName) + "/configuration", body));
        }

        public void Dispose()
        {
            client.Dispose();
        }

        static void Add(JObject body, string name, string value)
        {
            if (value != null)
                body[name] = value;
        }

        SignedHttpResponse SendJson(string method, string path, JObject body)
        {
            return Send(method, path, null, null, Encoding.UTF8.GetBytes(Newtonsoft.Json.JsonConvert.SerializeObject(body)));
        }

        /// <summary>Sends a request; an error answer becomes an AmazonLambdaException.</summary>
        SignedHttpResponse Send(string method, string path, string query, IDictionary<string, string> headers, byte[] body)
        {
            SignedHttpResponse r = client.Send(method, path, query, headers, body, body == null ? null : "application/json");
            if (r.IsSuccess)
                return r;

            // Lambda names the error in X-Amzn-ErrorType (or __type / code in the body) and puts
            // the text in message; Type is User for the caller's errors, Service for its own.
            string code = null, message = null, type = null;
            r.Headers.TryGetValue("X-Amzn-ErrorType", out code);
            try
            {
                JObject error = JObject.Parse(Encoding.UTF8.GetString(r.Body));
                if (string.IsNullOrEmpty(code))
                    code = (string)error["__type"] ?? (string)error["code"];
                message = (string)error["message"] ?? (string)error["Message"];
                type = (string)error["Type"];
            }
            catch (Newtonsoft.Json.JsonException)
            {
            }
            if (!string.IsNullOrEmpty(code))
            {
                code = code.Split(':')[0];
                code = code.Substring(code.LastIndexOf('#') + 1);
            }
            if (string.IsNullOrEmpty(message))
                message = "Lambda answered " + (int)r.StatusCode + " " + r.StatusCode;
            ErrorType errorType = type == "User" ? ErrorType.Sender : type == "Service" ? ErrorType.Receiver : (int)r.StatusCode >= 500 ? ErrorType.Receiver : ErrorType.Sender;
            throw new AmazonLambdaException(message, errorType, code, r.RequestId, r.StatusCode);
        }

        static void Fill(AmazonWebServiceResponse response, SignedHttpResponse r)
        {
            response.HttpStatusCode = r.StatusCode;
            response.ContentLength = r.Body.Length;
            response.ResponseMetadata = new ResponseMetadata { RequestId = r.RequestId };
        }

        static T ReadConfiguration<T>(T response, SignedHttpResponse r) where T : CreateFunctionResponse
        {
            Fill(response, r);
            JObject f = JObject.Parse(Encoding.UTF8.GetString(r.Body));
            response.FunctionName = (string)f["FunctionName"];
            response.FunctionArn = (string)f["FunctionArn"];
            response.Description = (string)f["Description"];
            response.CodeSha256 = (string)f["CodeSha256"];
            return response;
        }
    }
}
