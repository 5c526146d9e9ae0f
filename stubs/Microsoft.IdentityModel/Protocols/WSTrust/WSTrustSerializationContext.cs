// Stand-in for Microsoft.IdentityModel.Protocols.WSTrust.WSTrustSerializationContext: what a WS-Trust
// serializer needs besides the message (nothing the product sets).
namespace Microsoft.IdentityModel.Protocols.WSTrust
{
    public class WSTrustSerializationContext
    {
    }
}
