// Stand-in for AWSSDK.IdentityManagement's Amazon.IdentityManagement namespace (not served by any
// registry): only the members the backend's ActionAwsLambda calls. Each call is a SigV4-signed
// request to the IAM Query API (2010-05-08) over HttpClient; AWSSDK.Core supplies credentials,
// regions and the signer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using Amazon.IdentityManagement.Model;
using Amazon.Runtime;
using Amazon.Runtime.Internal;

namespace Amazon.IdentityManagement
{
    /// <summary>An error answer from the IAM service.</summary>
    [Serializable]
    public class AmazonIdentityManagementServiceException : AmazonServiceException
    {
        public AmazonIdentityManagementServiceException(string message, ErrorType errorType, string errorCode, string requestId, HttpStatusCode statusCode)
            : base(message, errorType, errorCode, requestId, statusCode) { }
    }

    public class AmazonIdentityManagementServiceClient : IDisposable
    {
        readonly SignedHttpClient client;

        /// <summary>
        /// IAM is global: the region only selects the partition (iam.amazonaws.com, signed for
        /// us-east-1, in the aws partition). AWS_ENDPOINT_URL_IAM / AWS_ENDPOINT_URL replace the
        /// address when set.
        /// </summary>
        public AmazonIdentityManagementServiceClient(AWSCredentials credentials, RegionEndpoint region)
        {
#pragma warning disable 618 // the endpoint table of AWSSDK.Core still answers for the service's host name
            var endpoint = region.GetEndpointForService("iam");
#pragma warning restore 618
            string signingRegion = string.IsNullOrEmpty(endpoint.AuthRegion) ? region.SystemName : endpoint.AuthRegion;
            client = new SignedHttpClient(credentials, "iam", signingRegion, SignedHttpClient.ResolveEndpoint("IAM", endpoint.Hostname));
        }

        public ListRolesResponse ListRoles(ListRolesRequest request)
        {
            var parameters = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(request.Marker))
                parameters["Marker"] = request.Marker;
            ListRolesResponse response = new ListRolesResponse();
            XElement result = Send("ListRoles", parameters, response);
            response.IsTruncated = Text(result, "IsTruncated") == "true";
            response.Marker = Text(result, "Marker");
            XElement roles = Child(result, "Roles");
            if (roles != null)
                foreach (XElement member in roles.Elements().Where(e => e.Name.LocalName == "member"))
                    response.Roles.Add(ReadRole(member));
            return response;
        }

        public CreateRoleResponse CreateRole(CreateRoleRequest request)
        {
            var parameters = new Dictionary<string, string>();
            if (request.RoleName != null)
                parameters["RoleName"] = request.RoleName;
            if (request.Description != null)
                parameters["Description"] = request.Description;
            if (request.AssumeRolePolicyDocument != null)
                parameters["AssumeRolePolicyDocument"] = request.AssumeRolePolicyDocument;
            CreateRoleResponse response = new CreateRoleResponse();
            XElement role = Child(Send("CreateRole", parameters, response), "Role");
            response.Role = role == null ? null : ReadRole(role);
            return response;
        }

        public void Dispose()
        {
            client.Dispose();
        }

        static Role ReadRole(XElement e)
        {
            return new Role { RoleName = Text(e, "RoleName"), Arn = Text(e, "Arn") };
        }

        static XElement Child(XElement e, string name)
        {
            return e == null ? null : e.Elements().FirstOrDefault(c => c.Name.LocalName == name);
        }

        static string Text(XElement e, string name)
        {
            XElement c = Child(e, name);
            return c == null ? null : c.Value;
        }

        /// <summary>
        /// POSTs Action, Version and the parameters form-encoded to / and returns the
        /// {Action}Result element; an error answer becomes an AmazonIdentityManagementServiceException.
        /// </summary>
        XElement Send(string action, Dictionary<string, string> parameters, AmazonWebServiceResponse response)
        {
            StringBuilder form = new StringBuilder("Action=" + action + "&Version=2010-05-08");
            foreach (var p in parameters)
                form.Append('&').Append(SignedHttpClient.UriEncode(p.Key)).Append('=').Append(SignedHttpClient.UriEncode(p.Value));
            SignedHttpResponse r = client.Send("POST", "/", null, null, Encoding.UTF8.GetBytes(form.ToString()), "application/x-www-form-urlencoded; charset=utf-8");

            XElement root = null;
            try
            {
                root = XDocument.Load(new MemoryStream(r.Body)).Root;
            }
            catch (XmlException)
            {
            }
            string requestId = r.RequestId;
            XElement metadata = Child(root, "ResponseMetadata");
            if (Child(root, "RequestId") != null)
                requestId = Text(root, "RequestId");
            else if (metadata != null)
                requestId = Text(metadata, "RequestId");

            if (!r.IsSuccess)
            {
                // <ErrorResponse><Error><Type>Sender</Type><Code/><Message/></Error><RequestId/></ErrorResponse>
                XElement error = Child(root, "Error");
                string message = Text(error, "Message");
                if (string.IsNullOrEmpty(message))
                    message = "IAM answered " + (int)r.StatusCode + " " + r.StatusCode;
                string type = Text(error, "Type");
                ErrorType errorType = type == "Sender" ? ErrorType.Sender : type == "Receiver" ? ErrorType.Receiver : (int)r.StatusCode >= 500 ? ErrorType.Receiver : ErrorType.Sender;
                throw new AmazonIdentityManagementServiceException(message, errorType, Text(error, "Code"), requestId, r.StatusCode);
            }
            if (root == null)
                throw new AmazonIdentityManagementServiceException("IAM answered with no XML", ErrorType.Unknown, null, requestId, r.StatusCode);

            response.HttpStatusCode = r.StatusCode;
            response.ContentLength = r.Body.Length;
            response.ResponseMetadata = new ResponseMetadata { RequestId = requestId };
            return Child(root, action + "Result");
        }
    }
}
