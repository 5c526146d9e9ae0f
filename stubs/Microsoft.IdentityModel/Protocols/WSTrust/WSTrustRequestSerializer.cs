// Stand-in for Microsoft.IdentityModel.Protocols.WSTrust.WSTrustRequestSerializer: writes a token request
// as the body of a WS-Trust message.
using System.Xml;

namespace Microsoft.IdentityModel.Protocols.WSTrust
{
    public abstract class WSTrustRequestSerializer
    {
        public abstract void WriteXml(RequestSecurityToken request, XmlWriter writer, WSTrustSerializationContext context);
    }
}
