// Stand-in for Microsoft.IdentityModel.Protocols.WSTrust.IWSTrustFeb2005Contract: the WCF contract of a
// security token service speaking WS-Trust of February 2005 (asynchronous Issue).
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace Microsoft.IdentityModel.Protocols.WSTrust
{
    [ServiceContract(Name = "IWSTrustFeb2005Contract", Namespace = "http://schemas.xmlsoap.org/ws/2005/02/trust")]
    public interface IWSTrustFeb2005Contract
    {
        [OperationContract(AsyncPattern = true, Action = "http://schemas.xmlsoap.org/ws/2005/02/trust/RST/Issue", ReplyAction = "http://schemas.xmlsoap.org/ws/2005/02/trust/RSTR/Issue")]
        IAsyncResult BeginIssue(Message request, AsyncCallback callback, object state);

        Message EndIssue(IAsyncResult asyncResult);
    }
}
