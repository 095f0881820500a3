// Stand-in for AWSSDK.IdentityManagement's Amazon.IdentityManagement.Model namespace (not served by
// any registry): only the request and response types the backend's ActionAwsLambda uses.
using System.Collections.Generic;
using Amazon.Runtime;

namespace Amazon.IdentityManagement.Model
{
    public abstract class AmazonIdentityManagementServiceRequest : AmazonWebServiceRequest
    {
    }

    public class Role
    {
        public string RoleName { get; set; }
        public string Arn { get; set; }
    }

    public class ListRolesRequest : AmazonIdentityManagementServiceRequest
    {
    }

    public class ListRolesResponse : AmazonWebServiceResponse
    {
        public List<Role> Roles { get; set; } = new List<Role>();
    }

    public class CreateRoleRequest : AmazonIdentityManagementServiceRequest
    {
        public string RoleName { get; set; }
        public string Description { get; set; }
        /// <summary>The trust policy, as JSON.</summary>
        public string AssumeRolePolicyDocument { get; set; }
    }

    public class CreateRoleResponse : AmazonWebServiceResponse
    {
        public Role Role { get; set; }
    }
}
