/*
 * Defines a WCF client for the WS-Trust Feb 2005 Issue operation and a message body writer for a
 * security token request. The client forwards the asynchronous Begin and End calls to its channel.
 * RequestBodyWriter serializes a RequestSecurityToken into a message body through the given
 * WSTrustRequestSerializer, so a caller can build the request message that BeginIssue sends.
 */
using System;
using System.ServiceModel;
using System.ServiceModel.Channels;
using Microsoft.IdentityModel.Protocols.WSTrust;
using System.Xml;

namespace Belvovan.SPAccessCore.ClientOM
{
    public class WSTrustFeb2005ContractClient : ClientBase<IWSTrustFeb2005Contract>, IWSTrustFeb2005Contract
    {
        public WSTrustFeb2005ContractClient(System.ServiceModel.Channels.Binding binding, System.ServiceModel.EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {
        }

        #region IWSTrustFeb2005Contract Members

        public IAsyncResult BeginIssue(System.ServiceModel.Channels.Message request, AsyncCallback callback, object state)
        {
            // Forwards to the channel opened from the binding and address given at construction;
            // the result must be passed to EndIssue to get the reply.
            return Channel.BeginIssue(request, callback, state);
        }

        public System.ServiceModel.Channels.Message EndIssue(IAsyncResult asyncResult)
        {
            // Blocks until the call started by BeginIssue completes, then returns the reply
            // message.
            return Channel.EndIssue(asyncResult);
        }

        #endregion
    }

    internal class RequestBodyWriter : BodyWriter
    {
        private WSTrustRequestSerializer _serializer;
        private RequestSecurityToken _rst;

        /// <summary>
        /// Passing false to the base makes the body unbuffered, so the token request is serialized
        /// only when the message body is written. The serializer is checked for null at
        /// construction so that OnWriteBodyContents can call it without a check.
        /// </summary>
        public RequestBodyWriter(WSTrustRequestSerializer serializer, RequestSecurityToken rst)
            : base(false)
        {
            if (serializer == null)
            {
                throw new ArgumentNullException("serializer");
            }
            this._serializer = serializer;
            this._rst = rst;

        }

        protected override void OnWriteBodyContents(XmlDictionaryWriter writer)
        {
            // Uses a new serialization context each time the body is written, writing the stored
            // request straight into the message writer.
            this._serializer.WriteXml(this._rst, writer, new WSTrustSerializationContext());
        }
    }
}
