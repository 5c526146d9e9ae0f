// Stand-in for Microsoft.SharePoint.Deployment.SPDeploymentEventArgs: raised when an import starts,
// with the package's top-level objects.
using System;
using System.Collections.Generic;

namespace Microsoft.SharePoint.Deployment
{
    public class SPDeploymentEventArgs : EventArgs
    {
        internal SPDeploymentEventArgs(List<SPImportObject> rootObjects)
        {
            RootObjects = rootObjects;
        }

        public List<SPImportObject> RootObjects { get; private set; }
    }
}
