// Stands in for Microsoft.SharePoint.Client.ServerException of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class ServerException : Exception
    {
        public ServerException(string message) : base(message) { }
        public string ServerErrorTypeName { get { return "Microsoft.SharePoint.Client.ServerException"; } }
    }
}
