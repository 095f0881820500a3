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
        /// <summary>Where the previous page ended (its Marker); null for the first page.</summary>
        public string Marker { get; set; }
    }

    public class ListRolesResponse : AmazonWebServiceResponse
    {
        public List<Role> Roles { get; set; } = new List<Role>();
        /// <summary>True when more roles follow; Marker then asks for the next page.</summary>
        public bool IsTruncated { get; set; }
        public string Marker { get; set; }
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
