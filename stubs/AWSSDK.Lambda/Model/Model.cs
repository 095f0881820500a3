// Stand-in for AWSSDK.Lambda's Amazon.Lambda.Model namespace (not served by any registry): only the
// request and response types the backend's ActionAwsLambda uses, in the Lambda API's shapes.
using System.Collections.Generic;
using System.IO;
using Amazon.Runtime;

namespace Amazon.Lambda.Model
{
    public abstract class AmazonLambdaRequest : AmazonWebServiceRequest
    {
    }

    public class InvokeRequest : AmazonLambdaRequest
    {
        public string FunctionName { get; set; }
        public InvocationType InvocationType { get; set; }
        public LogType LogType { get; set; }
        /// <summary>The JSON sent to the function.</summary>
        public string Payload { get; set; }
    }

    public class InvokeResponse : AmazonWebServiceResponse
    {
        /// <summary>The HTTP status code Lambda returned (200 for RequestResponse).</summary>
        public int StatusCode { get; set; }
        /// <summary>Set when the function itself failed; Payload then holds the error.</summary>
        public string FunctionError { get; set; }
        /// <summary>The end of the execution log, base64 encoded, when LogType is Tail.</summary>
        public string LogResult { get; set; }
        /// <summary>What the function returned.</summary>
        public MemoryStream Payload { get; set; }
    }

    public class FunctionConfiguration
    {
        public string FunctionName { get; set; }
        public string FunctionArn { get; set; }
        public string Description { get; set; }
        public string CodeSha256 { get; set; }
    }

    public class ListFunctionsRequest : AmazonLambdaRequest
    {
        /// <summary>Where the previous page ended (its NextMarker); null for the first page.</summary>
        public string Marker { get; set; }
    }

    public class ListFunctionsResponse : AmazonWebServiceResponse
    {
        public List<FunctionConfiguration> Functions { get; set; } = new List<FunctionConfiguration>();
        /// <summary>Set when more functions follow on another page.</summary>
        public string NextMarker { get; set; }
    }

    public class GetFunctionConfigurationRequest : AmazonLambdaRequest
    {
        public string FunctionName { get; set; }
    }

    public class GetFunctionConfigurationResponse : AmazonWebServiceResponse
    {
        public State State { get; set; }
        public LastUpdateStatus LastUpdateStatus { get; set; }
    }

    public class FunctionCode
    {
        /// <summary>The zip package; its whole content is uploaded, whatever its position.</summary>
        public MemoryStream ZipFile { get; set; }
    }

    public class CreateFunctionRequest : AmazonLambdaRequest
    {
        public string FunctionName { get; set; }
        public string Description { get; set; }
        public Runtime Runtime { get; set; }
        public PackageType PackageType { get; set; }
        public FunctionCode Code { get; set; }
        public string Role { get; set; }
        public string Handler { get; set; }
    }

    public class UpdateFunctionCodeRequest : AmazonLambdaRequest
    {
        public string FunctionName { get; set; }
        public MemoryStream ZipFile { get; set; }
    }

    public class UpdateFunctionConfigurationRequest : AmazonLambdaRequest
    {
        public string FunctionName { get; set; }
        public string Description { get; set; }
    }

    // The create and update calls answer with the function's configuration.
    public class CreateFunctionResponse : AmazonWebServiceResponse
    {
        public string FunctionName { get; set; }
        public string FunctionArn { get; set; }
        public string Description { get; set; }
        public string CodeSha256 { get; set; }
    }

    public class UpdateFunctionCodeResponse : CreateFunctionResponse
    {
    }

    public class UpdateFunctionConfigurationResponse : CreateFunctionResponse
    {
    }
}
