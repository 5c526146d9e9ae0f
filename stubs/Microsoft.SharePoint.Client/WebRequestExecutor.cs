// Stands in for Microsoft.SharePoint.Client.WebRequestExecutor of the SharePoint client object model.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.SharePoint.Client;

namespace Microsoft.SharePoint.Client
{
    public class WebRequestExecutor
    {
        public WebRequestExecutor(string url)
        {
            WebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url.TrimEnd('/') + "/_vti_bin/client.svc/ProcessQuery");
        }
        public System.Net.HttpWebRequest WebRequest { get; private set; }
        public System.Net.WebHeaderCollection RequestHeaders { get { return WebRequest.Headers; } }
    }
}
