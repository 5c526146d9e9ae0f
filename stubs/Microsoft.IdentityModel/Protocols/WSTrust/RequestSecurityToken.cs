// Stand-in for Microsoft.IdentityModel.Protocols.WSTrust.RequestSecurityToken: a WS-Trust token request
// (request type, the relying party it applies to, key type).
namespace Microsoft.IdentityModel.Protocols.WSTrust
{
    public class RequestSecurityToken
    {
        public RequestSecurityToken()
        {
        }

        public RequestSecurityToken(string requestType)
        {
            RequestType = requestType;
        }

        public string RequestType { get; set; }
        public string AppliesTo { get; set; }
        public string KeyType { get; set; }
    }
}
